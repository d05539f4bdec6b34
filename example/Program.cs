// The start: does the host's part and no more. It opens a project folder in the host stand-in,
// loads the business logic by its full type name and, through the host's command processor, puts
// the project under version control on the PLM server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.ModelBasic;

// Exactly two arguments are accepted. The exit codes are 2 for bad usage, 1 for a failed connect
// and 0 for success.
if (args.Length != 2)
{
    Console.WriteLine("usage: <project folder inside a folder named TC> <password of engineer1>");
    return 2;
}
var projectFolder = Path.GetFullPath(args[0]);
var root = WorkingContext.OpenProject(projectFolder);
var context = ((IWorkingContextProvider)root.GetService(typeof(IWorkingContextProvider))).WorkingContext;
// The local cache is the folder TC under the cache location: the one the project lies in.
var settings = (ISettingsService)context.GetService("Siemens.Automation.CommonServices.SettingsService");
// The two GetDirectoryName calls strip the project folder and then TC. For C:\work\TC\Plant1 the
// setting becomes C:\work, and TcCachePathConstructor appends TC again.
settings.SetSetting("TcGateway.CacheLocation", Path.GetDirectoryName(Path.GetDirectoryName(projectFolder)));
// Loaded only by its type name; the returned object is not kept.
context.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.TcGatewayBusinessLogicDlc");
var processor = (ICommandProcessor)context.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor");

// Arguments alternate name and value. An odd count makes arguments[i + 1] throw, and a name that
// is not a string fails the cast.
CommandResult Send(string commandId, object commandObject, params object[] arguments)
{
    var command = processor.CreateCommand(commandId);
    for (var i = 0; i < arguments.Length; i += 2)
    {
        command.Arguments.Add((string)arguments[i], arguments[i + 1]);
    }
    if (commandObject != null)
    {
        command.CommandObjects.Add(commandObject);
    }
    var result = processor.Execute(command);
    // IVersionInformation and string dictionaries are flattened for printing; any other return
    // value prints as it is.
    var value = result.ReturnValue switch
    {
        IVersionInformation version => $"item {version.ItemId}, revision {version.RevisionId}, version {version.DatasetVersionId}",
        Dictionary<string, string> values => string.Join(", ", values.Select(pair => pair.Key + " " + pair.Value)),
        _ => result.ReturnValue,
    };
    Console.WriteLine($"{commandId}: {result.ReturnCode} {value} {result.Exception?.Message}");
    return result;
}

var password = new SecureString();
args[1].ToList().ForEach(password.AppendChar);
var connectionString = new Dictionary<string, string> { { "DataFile", "PlmServerData.xml" }, { "User", "engineer1" } };
// true.Equals is false for a null or non-bool return value, so any connect that does not return
// true ends the run with 1.
if (!true.Equals(Send("TcGateway.BL.Connect", null, "ConnectionString", connectionString, "SecurePassword", password).ReturnValue))
{
    return 1;
}
var ids = (Dictionary<string, string>)Send("TcGateway.BL.BlAssignItemAndRevision", null, "TeamcenterType", "T4TiaProject").ReturnValue;
// The starter file is the first file in the folder whose extension starts with .ap or .al.
var starterFile = new TcGatewayCommonUtils().GetStarterFileInfo(projectFolder).StarterFilePath;
// The cache path is cachelocation\TC\ItemId\RevisionId\Plant1\starterfile. The check's result is
// only printed, and creation follows either way.
Send("TcGateway.BL.PreCreateItemCheck", null, "ItemId", ids["ItemId"], "RevisionId", ids["RevisionId"], "SourceObjectPath", starterFile,
    "TcCacheCompletePath", new TcCachePathConstructor(context).GetStarterFileCachePath(starterFile, ids["ItemId"], ids["RevisionId"]));
var item = new TcGatewayObject { ItemId = ids["ItemId"], RevisionId = ids["RevisionId"], Name = root.Name, Type = VersionedObjectType.Project, TeamcenterType = "T4TiaProject" };
// The root goes along as the command object. The IVersionInformation that is returned is then
// passed to SetExpando for the same root.
var created = Send("TcGateway.BL.CreateItem", root, "TcGatewayObject", item);
Send("TcGateway.BL.SetExpando", root, "VersionInformation", created.ReturnValue);
Send("TcGateway.BL.Disconnect", null);

// The provider reads the values that SetExpando wrote onto the root.
var provider = (IGenericPropertyAdapterProvider)context.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.VersioningStateProviderDlc");
Console.WriteLine("VersioningState: " + provider.GetPropertyAdapter("VersioningState", root).PropertyValue);
Console.WriteLine("Display-name extension: " + provider.GetPropertyAdapter("TcGateway.ExternalIdentificationData.DisplayNameExtension", root).PropertyValue);
return 0;
