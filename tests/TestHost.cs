using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.ModelBasic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    /// <summary>
    /// Does the host's part for a test: a fresh cache location, project and library folders opened
    /// in the host stand-in, the business logic loaded by name and commands sent to it.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public const string BusinessLogicDlc = "Siemens.Automation.TcGateway.BusinessLogic.TcGatewayBusinessLogicDlc";

        // The properties cache keeps the first server data provider it is given, so the first
        // connect of the run is one that stays connected.
        private static readonly Lazy<ICommandTarget> s_FirstConnection = new Lazy<ICommandTarget>(() =>
        {
            var businessLogic = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(BusinessLogicDlc);
            Assert.Equal(true, Execute(businessLogic, "TcGateway.BL.Connect", ConnectArguments("engineer1", "secret1")).ReturnValue);
            return businessLogic;
        });

        public TestHost()
        {
            CacheLocation = Directory.CreateTempSubdirectory("tcgateway").FullName;
            var settings = (ISettingsService)new WorkingContext("Project").GetService("Siemens.Automation.CommonServices.SettingsService");
            settings.SetSetting("TcGateway.CacheLocation", CacheLocation);
        }

        public string CacheLocation { get; }

        public string TcFolder => Path.Combine(CacheLocation, "TC");

        /// <summary>
        /// A project folder with its starter file and one file of content, in the cache's TC folder.
        /// </summary>
        public ICoreObject OpenProject(string name)
        {
            return WorkingContext.OpenProject(MakeFolder(name, ".ap1"));
        }

        public ICoreObject OpenLibrary(string name)
        {
            return WorkingContext.OpenGlobalLibrary(MakeFolder(name, ".al1"));
        }

        public static IWorkingContext ContextOf(ICoreObject coreObject)
        {
            return ((IWorkingContextProvider)coreObject.GetService(typeof(IWorkingContextProvider))).WorkingContext;
        }

        public static ICommandTarget LoadBusinessLogic(ICoreObject coreObject)
        {
            return (ICommandTarget)ContextOf(coreObject).DlcManager.Load(BusinessLogicDlc);
        }

        /// <summary>
        /// Connects the business logic as the given user, after the run's first connection.
        /// </summary>
        public static CommandResult Connect(ICommandTarget businessLogic, string user = "engineer1", string password = "secret1")
        {
            _ = s_FirstConnection.Value;
            return Execute(businessLogic, "TcGateway.BL.Connect", ConnectArguments(user, password));
        }

        public static object[] ConnectArguments(string user, string password)
        {
            var securePassword = new SecureString();
            foreach (var character in password)
            {
                securePassword.AppendChar(character);
            }
            var connectionString = new Dictionary<string, string> { { "DataFile", "PlmServerData.xml" }, { "User", user } };
            return new object[] { "ConnectionString", connectionString, "SecurePassword", securePassword };
        }

        /// <summary>
        /// Sends a command with name-value argument pairs; a browsable goes in as first command object.
        /// </summary>
        public static CommandResult Execute(ICommandTarget target, string commandId, object[] arguments = null, object commandObject = null)
        {
            var command = new Command(commandId);
            for (var i = 0; arguments != null && i < arguments.Length; i += 2)
            {
                command.Arguments.Add((string)arguments[i], arguments[i + 1]);
            }
            if (commandObject != null)
            {
                command.CommandObjects.Add(commandObject);
            }
            return target.Execute(command);
        }

        public static TcGatewayObject GatewayObject(string itemId, string revisionId = null, VersionedObjectType type = VersionedObjectType.Project)
        {
            return new TcGatewayObject { ItemId = itemId, RevisionId = revisionId, Type = type, TeamcenterType = type == VersionedObjectType.Project ? "T4TiaProject" : "T4TiaLibrary" };
        }

        public static string StarterFilePath(ICoreObject root)
        {
            return Directory.GetFiles(root.Persistence.ProjectPath, root.Name + ".a*")[0];
        }

        /// <summary>
        /// Puts a project or library under version control as the host's dialogs do: item id from
        /// the server, pre-check, pre-operation, creation, then the version information written onto it.
        /// </summary>
        public static IVersionInformation CreateItem(ICommandTarget businessLogic, ICoreObject root, VersionedObjectType type = VersionedObjectType.Project, List<ITcAdditionalProperties> properties = null)
        {
            var gatewayObject = GatewayObject(null, null, type);
            gatewayObject.Name = root.Name;
            gatewayObject.AdditionalProperties = properties;
            var ids = (Dictionary<string, string>)Execute(businessLogic, "TcGateway.BL.BlAssignItemAndRevision", new object[] { "TeamcenterType", gatewayObject.TeamcenterType }).ReturnValue;
            gatewayObject.ItemId = ids["ItemId"];
            gatewayObject.RevisionId = ids["RevisionId"];
            var check = Execute(businessLogic, "TcGateway.BL.PreCreateItemCheck", new object[] { "ItemId", gatewayObject.ItemId, "RevisionId", gatewayObject.RevisionId,
                "SourceObjectPath", StarterFilePath(root), "TcCacheCompletePath", Path.Combine(root.Persistence.ProjectPath, gatewayObject.ItemId) });
            Assert.Equal(CommandReturnCodes.OK, check.ReturnCode);
            Assert.Equal(CommandReturnCodes.OK, Execute(businessLogic, "TcGateway.BL.PreCreateItemOperation", new object[] { "SourceObject", root }).ReturnCode);
            var created = Execute(businessLogic, "TcGateway.BL.CreateItem", new object[] { "TcGatewayObject", gatewayObject }, root);
            Assert.Equal(CommandReturnCodes.OK, created.ReturnCode);
            var versionInformation = (IVersionInformation)created.ReturnValue;
            Assert.Equal(true, Execute(businessLogic, "TcGateway.BL.SetExpando", new object[] { "VersionInformation", versionInformation }, root).ReturnValue);
            return versionInformation;
        }

        public void Dispose()
        {
            Directory.Delete(CacheLocation, true);
        }

        private string MakeFolder(string name, string starterExtension)
        {
            var folder = Directory.CreateDirectory(Path.Combine(TcFolder, name)).FullName;
            File.WriteAllText(Path.Combine(folder, name + starterExtension), "starter of " + name);
            File.WriteAllText(Path.Combine(folder, "Content.txt"), "content of " + name);
            return folder;
        }
    }
}
