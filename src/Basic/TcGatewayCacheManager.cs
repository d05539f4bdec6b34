using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface IGatewayTcCacheManager
    {
        void ValidateCachePathLength(string cachePath);
    }

    /// <summary>
    /// Checks paths of the local cache against the length the host's file system takes.
    /// </summary>
    public class TcGatewayCacheManager : IGatewayTcCacheManager
    {
        private const int s_MaxPathLength = 259;
        private readonly IWorkingContext m_WorkingContext;

        public TcGatewayCacheManager(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        /// <summary>
        /// Throws "CachePathTooLong", naming the path, past the limit.
        /// </summary>
        public void ValidateCachePathLength(string cachePath)
        {
            if (cachePath.Length > s_MaxPathLength)
            {
                throw new TcGatewayRecoverableException("CachePathTooLong", new MessageCellParameters(null, new[] { cachePath }));
            }
        }
    }
}
