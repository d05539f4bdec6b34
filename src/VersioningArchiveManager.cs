/*
 * Exports a project or library item as a zip file in the system temp folder, and unpacks such
 * archives, choosing the library or project strategy from VersionedObjectType. Archive creates a
 * randomly numbered folder under the TC directory of the item's project path and lets the strategy
 * write the archive there. It then moves the first file found into Path.GetTempPath, and the
 * finally block deletes the numbered folder. Unzip validates the extension, runs the strategy's
 * retrieve command and records any access, IO or recoverable failure in the CommandResult supplied
 * by the caller. ExtractArchive and CopyStream copy a filtered IDirectory tree onto disk.
 */
using System;
using System.IO;
using Siemens.Automation.Archiving;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.Extensions;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ProjectManagement;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    public class VersioningArchiveManager : AbstractDlc, IArchiveManager
    {
        #region field
        /// <summary>
        /// Created on the first Archive call; Unzip does not use it.
        /// </summary>
        private ITcGatewayCommonUtils m_GatewayCommonUtils;
        private IFeedbackService m_FeedbackService;

        #endregion

        #region properties

        private IFeedbackService FeedbackService
        {
            // Looked up and cached on first use; it is needed only when Unzip handles a
            // TcGatewayRecoverableException.
            get { return m_FeedbackService = m_FeedbackService ?? WorkingContext.GetService("Siemens.Automation.CommonServices.FeedbackService") as IFeedbackService; }
        }

        #endregion

        #region methods
        /// <summary>
        /// Returns the temp zip path, or null when browsable is null, when the archive command
        /// reports Failure or Cancelled, or when no file was written.
        /// </summary>
        public string Archive(IBrowsable browsable, VersionedObjectType itemObjectType)
        {
            if (m_GatewayCommonUtils == null)
            {
                m_GatewayCommonUtils = new TcGatewayCommonUtils();
            }

            if (browsable == null)
            {
                return null;
            }
            
            // This starts empty so the finally block always has a value. If an exception occurs
            // before it is assigned, the finally block has no folder to delete.
            string destinationPath=string.Empty;

            try
            {                
                var item = browsable.GetService<ICoreObject>();
                var commandProcessor = this.WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor") as ICommandProcessor;
                var libraryName = m_GatewayCommonUtils.GetExportFileName(item);

                string tempProjectPath = item.Persistence.ProjectPath;
                string tempZipFileExportPath = CreateTemporaryExportPath(tempProjectPath, libraryName);
                // destinationPath is the numbered folder, assigned only after it exists, so the
                // finally block removes it together with everything the archive command wrote.
                destinationPath = Directory.GetParent(tempZipFileExportPath).FullName;

                // The starter file path comes from the item's context project path; only the
                // library strategy passes it on.
                string oldStarterFileName = m_GatewayCommonUtils.GetStarterFileInfo(item.Context.Persistence.ProjectPath).StarterFilePath;

                IVersioningArchiveCmdParams param = new ArchiveCmdParams
                {
                    ArchivePath = tempZipFileExportPath,
                    ArchivationMode = ArchivationModes.OnlyOperativeWorkfiles,
                    OldStarterFileName = oldStarterFileName
                };

                var commandResult = GetArchiveStratergy(itemObjectType).CreateAndExecuteArchiveCommand(commandProcessor, param);

                // Any code other than Failure or Cancelled, including the enum default, goes on to
                // look for the output file.
                if (commandResult.ReturnCode == CommandReturnCodes.Failure || commandResult.ReturnCode == CommandReturnCodes.Cancelled)
                {
                    return null;
                }

                string fileName = null;
                // Only files directly inside the numbered folder are considered, not those in its
                // libraryName subfolder, and the first entry returned by GetFiles is taken.
                if (Directory.GetFiles(destinationPath).Length != 0)
                {
                    fileName = Path.GetFileName(Directory.GetFiles(destinationPath)[0]);
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                string zipFile = Path.Combine(Path.GetTempPath(), fileName);

                // Delete if any existing zip file in system temp 
                m_GatewayCommonUtils.DeleteFile(zipFile);
                string tempDirectoryPath = Path.GetDirectoryName(zipFile);
                m_GatewayCommonUtils.DeleteLibraryDirectory(Path.Combine(tempDirectoryPath, libraryName));

                // The file must be moved out before the finally block recursively deletes the
                // numbered folder, or the archive would be lost with it.
                MoveArchivedFile(destinationPath, zipFile);
                return zipFile;
            }
            finally
            {
                // Delete the random number folder under the TC folder
                if (!string.IsNullOrEmpty(destinationPath))
                {
                    // The recursive delete also removes the libraryName subfolder created by
                    // CreateTemporaryExportPath.
                    DirectoryInfo directoryInfo = new DirectoryInfo(destinationPath);
                    directoryInfo.Delete(true);
                }
            }
        }

        /// <summary>
        /// Unzips the archived library into provided unzip path.
        /// </summary>
        /// <param name="archiveFilename">The archived file name with complete path.</param>
        /// <param name="destinationPath">The location where the archived files are unzipped</param>
        /// <param name="commandResult">The commandresult object.</param>
        /// <param name="versionObjecttype">The versionobject type.</param>
        public CommandResult Unzip(string archiveFilename, string destinationPath, CommandResult commandResult, VersionedObjectType versionObjecttype)
        {
            try
            {
                // A direct cast is used, so a wrong type throws InvalidCastException, which none
                // of the handlers below catch.
                IProjectManager projectManager = (IProjectManager)this.WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.ProjectManager");
                // Validation runs first, so an unsupported extension goes to the
                // recoverable-exception handler without any retrieve command being created.
                GetArchiveStratergy(versionObjecttype).ValidateArchivedFileExtension(archiveFilename, projectManager);
                var commandProcessor = this.WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor") as ICommandProcessor;

                GetArchiveStratergy(versionObjecttype).CreateAndExecuteRetrieveCommand( commandProcessor, archiveFilename, destinationPath);
                // Success is recorded once the retrieve command runs without throwing; the
                // CommandResult it returns is not read.
                commandResult.ReturnValue = true;
                commandResult.ReturnCode = CommandReturnCodes.Success;
            }
            catch (UnauthorizedAccessException)
            {
                //Something went wrong.
                commandResult.ReturnValue = false;
                commandResult.ReturnCode = CommandReturnCodes.Failure;
            }
            catch (IOException)
            {
                //Something went wrong.
                commandResult.ReturnValue = false;
                commandResult.ReturnCode = CommandReturnCodes.Failure;
            }
            catch (TcGatewayRecoverableException tcEx)
            {
                // This path sets Failure but leaves ReturnValue as the caller passed it, and
                // builds the feedback message from the exception's feedback ID and parameters.
                commandResult.ReturnCode = CommandReturnCodes.Failure;
                commandResult.Exception = tcEx;
                commandResult.ReturnFeedback = this.FeedbackService.CreateMessageCell(
                    "Siemens.Automation.TcGateway",
                    tcEx.FeedBackId,
                    MultiLanguageString.Empty,
                    tcEx.FeedbackMessageCellParameters);
            }

            return commandResult;
        }

        /// <summary>
        /// Library selects the library strategy; every other value selects the project strategy. A
        /// new instance is made on each call.
        /// </summary>
        private IVersionedObjectArchiveStratergy GetArchiveStratergy(VersionedObjectType itemObjectType)
        {
            IVersionedObjectArchiveStratergy archiveStrategy;
            if (itemObjectType.Equals(VersionedObjectType.Library))
            {
                archiveStrategy = new LibraryArchiveStrategy();
            }
            else
            {
                archiveStrategy = new ProjectArchiveStrategy();
            }

            return archiveStrategy;
        }
        /// <summary>
        /// Moves only the first file in the folder, and does nothing when the folder has no files.
        /// </summary>
        private void MoveArchivedFile(string numberFolderPath, string tempZipFileExportPath)
        {
            if (Directory.GetFiles(numberFolderPath).Length != 0)
            {
                File.Move(Directory.GetFiles(numberFolderPath)[0], tempZipFileExportPath);
            }
        }

        /// <summary>
        /// tempProjectPath must contain "TC", or Substring(0, -1) throws. Example:
        /// "D:\Work\TC\Proj" is cut at the last "TC" to "D:\Work\", then becomes "D:\Work\TC\417"
        /// for a random 417. The loop draws new numbers from 0 to 999 until the folder does not
        /// exist.
        /// </summary>
        private string CreateTemporaryExportPath(string tempProjectPath, string libraryName)
        {
            Random rand = new Random();
            string numberFolderPath = Path.Combine(Path.Combine(tempProjectPath.Substring(0, tempProjectPath.LastIndexOf("TC", StringComparison.Ordinal)), "TC"), rand.Next(1000).ToString());
            string tempZipFileExportPath = Path.Combine(numberFolderPath, libraryName);
            while (Directory.Exists(numberFolderPath))
            {
                numberFolderPath = Path.Combine(Path.Combine(tempProjectPath.Substring(0, tempProjectPath.LastIndexOf("TC", StringComparison.Ordinal)), "TC"), rand.Next(1000).ToString());
                tempZipFileExportPath = Path.Combine(numberFolderPath, libraryName);
            }

            // Creates both the numbered folder and its libraryName subfolder. The returned path is
            // the subfolder, so its parent is the numbered folder that Archive later deletes.
            Directory.CreateDirectory(tempZipFileExportPath);

            return tempZipFileExportPath;
        }

        /// <summary>
        /// Files are copied only when condition returns true, and the target folder is created on
        /// the first match. A subfolder is created for every archive subdirectory even when none of
        /// its files match, and File.Create overwrites existing files.
        /// </summary>
        private void ExtractArchive(IDirectory archiveDirectory, DirectoryInfo targetDirectory, Func<IFile, bool> condition)
        {
            // copy files
            foreach (IFile archiveFile in archiveDirectory.GetFiles())
            {
                if (condition(archiveFile))
                {
                    if (!Directory.Exists(targetDirectory.FullName))
                    {
                        Directory.CreateDirectory(targetDirectory.FullName);
                    }

                    using (Stream source = archiveFile.OpenRead())
                    {
                        using (FileStream target = File.Create(Path.Combine(targetDirectory.FullName, archiveFile.Name)))
                        {
                            this.CopyStream(source, target);
                        }
                    }
                }
            }

            // copy subfolders
            foreach (IDirectory archiveSubDirectory in archiveDirectory.GetDirectories())
            {
                // An existing subfolder with the archive subdirectory's name is reused; otherwise
                // a new one is created.
                var subDirectories = targetDirectory.GetDirectories(archiveSubDirectory.Name);
                DirectoryInfo newTargetDirectory = subDirectories.Length == 0 ? targetDirectory.CreateSubdirectory(archiveSubDirectory.Name) : subDirectories[0];

                this.ExtractArchive(archiveSubDirectory, newTargetDirectory, condition);
            }
        }

        /// <summary>
        /// Copies from the source's current position in 4 KB chunks until Read returns 0. It does
        /// not flush the target or rewind either stream.
        /// </summary>
        private void CopyStream(Stream source, Stream target)
        {
            byte[] buffer = new byte[4096]; // 4k buffer
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, count);
            }
        }
        #endregion methods
    }
}
