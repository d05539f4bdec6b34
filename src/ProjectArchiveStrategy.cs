/*
 * Project variant of the archive strategy, parallel to the library one. It splits the archive path
 * into project folder and name for a silent "Common.ArchiveProject" command. It checks extensions
 * against the project manager's project zip extensions and unpacks with a silent
 * "Common.RetrieveProject" command whose target is the parent folder of the requested path. Each
 * command's CommandResult is returned as the processor leaves it.
 */
using System;
using System.IO;
using System.Linq;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ProjectManagement;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class ProjectArchiveStrategy : IVersionedObjectArchiveStratergy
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

            // For example, an ArchivePath of "D:\TC\417\Proj" gives ProjectPath "D:\TC\417" and
            // ProjectName "Proj". OldStarterFileName from the parameters is not passed on here.
            var archiveParam = new ArchiveParam
            {
                ProjectPath = Path.GetDirectoryName(cmdParams.ArchivePath),
                ProjectName = Path.GetFileName(cmdParams.ArchivePath),
                ArchivationMode = cmdParams.ArchivationMode
            };

            ICommand archiveCmd = cmdProcessor.CreateCommand("Common.ArchiveProject");
            archiveCmd.Arguments.Add("Params", archiveParam);
            archiveCmd.Arguments.Add("Silent", true);

            cmdProcessor.Execute(archiveCmd);
            return archiveCmd.CommandResult;
        }

        public void ValidateArchivedFileExtension(string archiveFilename, IProjectManager projectManager)
        {
            if (projectManager == null)
            {
                throw new ArgumentNullException(nameof(projectManager));
            }

            var supportedExtensions = projectManager.GetSupportedZipExtensions();
            if (!supportedExtensions.Contains(Path.GetExtension(archiveFilename)))
            {
                // The feedback ID carried by this exception is what VersioningArchiveManager.Unzip
                // turns into a feedback message cell.
                throw new TcGatewayRecoverableException("UnsupportedArchivedFileExtension");
            }
        }

        public CommandResult CreateAndExecuteRetrieveCommand(ICommandProcessor cmdProcessor, string archivedFilePath, string targetPath)
        {
            string commandId = "Common.RetrieveProject";
            // This is a non-recursive delete, so a non-empty target throws IOException; Unzip maps
            // that to a Failure result.
            if (Directory.Exists(targetPath))
            {
                Directory.Delete(targetPath);
            }

            if (cmdProcessor == null)
            {
                throw new ArgumentNullException(nameof(cmdProcessor));
            }

            var newCommand = cmdProcessor.CreateCommand(commandId);

            // TargetProjectPath is the parent of targetPath, so the project is retrieved into the
            // folder that contains the requested path.
            var retrieveParam = new RetrieveParam
            {
                FilePath = archivedFilePath,
                TargetProjectPath = Directory.GetParent(targetPath).ToString()
            };

            newCommand.Arguments.Add("Params", retrieveParam);
            newCommand.Arguments.Add("Silent", true);

            cmdProcessor.Execute(newCommand);
            return newCommand.CommandResult;
        }
    }
}
