using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface ITcCachePathConstructor
    {
        string GetItemRootFolderPath(string itemId);

        string GetRevisionFolderPath(string itemId, string revisionId);

        string GetStarterFileCachePath(string sourceObjectPath, string itemId, string revisionId);
    }

    /// <summary>
    /// Paths in the local cache: the folder TC under the host's cache location, one folder per item,
    /// one per revision below it, and there the project or library folder with its starter file.
    /// </summary>
    public class TcCachePathConstructor : ITcCachePathConstructor
    {
        private readonly IWorkingContext m_WorkingContext;

        public TcCachePathConstructor(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        private string CacheRootPath
        {
            get
            {
                var settings = (ISettingsService)m_WorkingContext.GetService("Siemens.Automation.CommonServices.SettingsService");
                return Path.Combine(settings.GetSetting("TcGateway.CacheLocation"), "TC");
            }
        }

        public string GetItemRootFolderPath(string itemId)
        {
            return Path.Combine(CacheRootPath, itemId);
        }

        public string GetRevisionFolderPath(string itemId, string revisionId)
        {
            return Path.Combine(GetItemRootFolderPath(itemId), revisionId);
        }

        /// <summary>
        /// The source object path is its starter file; in the cache it keeps its folder name.
        /// </summary>
        public string GetStarterFileCachePath(string sourceObjectPath, string itemId, string revisionId)
        {
            var sourceFolderName = Path.GetFileName(Path.GetDirectoryName(sourceObjectPath));
            return Path.Combine(GetRevisionFolderPath(itemId, revisionId), sourceFolderName, Path.GetFileName(sourceObjectPath));
        }
    }
}
