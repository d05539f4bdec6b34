using System;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface ITcGatewayCommonUtils
    {
        string GetActiveDlcName(string dlcKind, IWorkingContext workingContext, ITcGatewayMetaInfo tcGatewayMetaInfo);

        string GetExportFileName(ICoreObject coreObject);

        StarterFileInfo GetStarterFileInfo(string projectPath);

        void DeleteFile(string filePath);

        void DeleteLibraryDirectory(string directoryPath);
    }

    /// <summary>
    /// The starter file of a project or library folder; null path when the folder has none.
    /// </summary>
    public class StarterFileInfo
    {
        public string StarterFilePath { get; set; }
    }

    /// <summary>
    /// Helpers shared by the business logic: DLC names, export names, starter files and quiet
    /// deletes.
    /// </summary>
    public class TcGatewayCommonUtils : ITcGatewayCommonUtils
    {
        /// <summary>
        /// The type name of the given kind of DLC ("AdapterDlc", "UiDlc") of the active adapter.
        /// </summary>
        public string GetActiveDlcName(string dlcKind, IWorkingContext workingContext, ITcGatewayMetaInfo tcGatewayMetaInfo)
        {
            return tcGatewayMetaInfo.GetDlcName(tcGatewayMetaInfo.ActiveAdapter, dlcKind);
        }

        /// <summary>
        /// The name an archive of the project or library gets: its own name.
        /// </summary>
        public string GetExportFileName(ICoreObject coreObject)
        {
            return coreObject.Name;
        }

        /// <summary>
        /// A project starter file has an extension starting with ".ap", a library one with ".al".
        /// </summary>
        public StarterFileInfo GetStarterFileInfo(string projectPath)
        {
            var starterFile = Directory.Exists(projectPath)
                ? Directory.GetFiles(projectPath).FirstOrDefault(file => Path.GetExtension(file).StartsWith(".ap", StringComparison.OrdinalIgnoreCase)
                                                                       || Path.GetExtension(file).StartsWith(".al", StringComparison.OrdinalIgnoreCase))
                : null;
            return new StarterFileInfo { StarterFilePath = starterFile };
        }

        public void DeleteFile(string filePath)
        {
            if (filePath != null && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public void DeleteLibraryDirectory(string directoryPath)
        {
            if (directoryPath != null && Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
        }
    }
}
