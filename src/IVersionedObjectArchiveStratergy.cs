/*
 * Declares archive handling that differs per versioned object kind. It builds and runs an archive
 * command, checks an archive file's extension against a project manager, and runs a retrieve
 * command.
 */
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    public interface IVersionedObjectArchiveStratergy
    {
        CommandResult CreateAndExecuteArchiveCommand(ICommandProcessor cmdProcessor, IVersioningArchiveCmdParams cmdParams);

        void ValidateArchivedFileExtension(string archiveFilename, IProjectManager projectManager);

        CommandResult CreateAndExecuteRetrieveCommand(ICommandProcessor cmdProcessor, string archivedFilePath, string targetPath);
    }
}
