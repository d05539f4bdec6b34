/*
 * Declares archiving a browsable object, which returns a string, and unzipping an archive file
 * into a destination path; both take a versioned object type.
 */
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    public interface IArchiveManager
    {
        string Archive(IBrowsable browsable, VersionedObjectType itemObjectType);

        CommandResult Unzip(string archiveFilename, string destinationPath, CommandResult commandResult, VersionedObjectType versionObjecttype);
    }
}
