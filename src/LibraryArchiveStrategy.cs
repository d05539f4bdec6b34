/*
 * Library variant of the archive strategy. It splits the archive path into folder and name for a
 * silent "Common.ArchiveLibrary" command that also carries the old starter file name. It checks
 * file extensions against the project manager's library zip extensions and unpacks archives with a
 * silent "Common.RetrieveGlobalLibrary" command. Both commands run through the caller's command
 * processor, and their CommandResult is returned unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ProjectManagement;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class LibraryArchiveStrategy : IVersionedObjectArchiveStratergy
    {
        public CommandResult CreateAndExecuteArchiveCommand(ICommandProcessor cmdProcessor, IVersioningArchiveCmdParams cmdParams)
        {
            if (cmdProcessor == null)
            {
                throw new ArgumentNullException(nameof(cmdProcessor));
            }

            if (cmdParams == null)
            {
                throw new ArgumentNullException(nameof(cmdParams));
            }

            // For example, an ArchivePath of "D:\TC\417\Lib" becomes NewLibraryPath "D:\TC\417"
            // and NewLibraryName "Lib".
            var archiveLibraryParam = new ArchiveLibraryParam
            {
                OldLibraryStarterFileName = cmdParams.OldStarterFileName,
                NewLibraryPath = Path.GetDirectoryName(cmdParams.ArchivePath),
                NewLibraryName = Path.GetFileName(cmdParams.ArchivePath),
                ArchivationMode = cmdParams.ArchivationMode
            };

            ICommand archiveLibrarycmd = cmdProcessor.CreateCommand("Common.ArchiveLibrary");
            archiveLibrarycmd.Arguments.Add("Params", archiveLibraryParam);
            archiveLibrarycmd.Arguments.Add("Silent", true);

            cmdProcessor.Execute(archiveLibrarycmd);
            return archiveLibrarycmd.CommandResult;
        }

        public void ValidateArchivedFileExtension(string archiveFilename, IProjectManager projectManager)
        {
            if (projectManager == null)
            {
                throw new ArgumentNullException(nameof(projectManager));
            }

            var supportedExtensions = projectManager.GetSupportedLibraryZipExtensions();
            // Path.GetExtension returns the final extension with its leading dot, so a name with
            // no extension yields an empty string, which matches only if the supported list
            // contains one.
            if (!supportedExtensions.Contains(Path.GetExtension(archiveFilename)))
            {
                throw new TcGatewayRecoverableException("UnsupportedArchivedFileExtension");
            }
        }

        public CommandResult CreateAndExecuteRetrieveCommand(ICommandProcessor cmdProcessor, string archivedFilePath, string targetPath)
        {
            string commandId = "Common.RetrieveGlobalLibrary";
            // The target directory is deleted before the null check, and without the recursive
            // flag, so a non-empty directory makes Directory.Delete throw IOException.
            if (Directory.Exists(targetPath))
            {
                Directory.Delete(targetPath);
            }

            if (cmdProcessor == null)
            {
                throw new ArgumentNullException(nameof(cmdProcessor));
            }

            ICommand newCommand = cmdProcessor.CreateCommand(commandId);
            newCommand.Arguments.Add("LibraryFilePath", archivedFilePath);
            // The command receives the parent of targetPath, not targetPath itself; for example,
            // "C:\t\Lib" is passed as "C:\t".
            newCommand.Arguments.Add("TargetLibraryFileName", Directory.GetParent(targetPath).FullName);
            newCommand.Arguments.Add("Silent", true);

            cmdProcessor.Execute(newCommand);
            return newCommand.CommandResult;
        }
    }
}
