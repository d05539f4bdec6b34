/*
 * Creator for new revisions of an existing item. Its pre-creation check fails with
 * RevisionExistsError when the revision folder is already in the local cache, and then validates
 * the length of the starter file's cache path. A failure from either check becomes a
 * RecoverableError result carrying a feedback message cell built from the exception. Revisions
 * have no pre-creation operation.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.TcGateway.Basic;
using System.IO;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class TcGatewayRevisionCreator : TcGatewayCreator
    {
        private IGatewayTcCacheManager m_CacheManager;
        private ITcCachePathConstructor m_PathConstructor;


        internal ITcCachePathConstructor TcCachePathConstructor
        {
            get {return (m_PathConstructor) ?? (m_PathConstructor = new TcCachePathConstructor(m_WorkingContext));}
        }

        internal IGatewayTcCacheManager CacheManager
        {
            get { return m_CacheManager ?? (m_CacheManager = new TcGatewayCacheManager(m_WorkingContext)); }
        }

        public TcGatewayRevisionCreator(IGatewayAdapter adapter, IWorkingContext workingContext)
            : base(adapter, workingContext, TcGatewayModelObjectType.Revision)
        {}

        /// <summary>
        /// The folder test runs first, so an existing revision is reported even if its path would
        /// also be too long.
        /// </summary>
        public override CommandResult PreCreationCheck(NameObjectCollection preCreationCheckParams)
        {
            string itemId = preCreationCheckParams["ItemId"].ToString();
            string revisionId = preCreationCheckParams["RevisionId"].ToString();
            string sourceObjectPath = preCreationCheckParams["SourceObjectPath"].ToString();
            var commandResult = new CommandResult();
            
            try
            {
                if(Directory.Exists(TcCachePathConstructor.GetRevisionFolderPath(itemId, revisionId)))
                    throw new TcGatewayRecoverableException("RevisionExistsError");

                // The length is checked on the starter file's full cache path built from the
                // source path, item id and revision id.
                CacheManager.ValidateCachePathLength(TcCachePathConstructor.GetStarterFileCachePath(sourceObjectPath, itemId, revisionId));
            }
            catch(TcGatewayRecoverableException validationException)
            {
                commandResult.ReturnCode = CommandReturnCodes.RecoverableError;
                commandResult.Exception = validationException;
                commandResult.ReturnFeedback = FeedbackService.CreateMessageCell("Siemens.Automation.TcGateway",
                    validationException.FeedBackId, string.Empty, validationException.FeedbackMessageCellParameters);
                return commandResult;
            }
            commandResult.ReturnCode = CommandReturnCodes.OK;
            return commandResult;
        }

        /// <summary>
        /// Calling this throws NotSupportedException, so callers must not run a pre-creation
        /// operation for revisions.
        /// </summary>
        public override CommandResult PreCreationOperation(NameObjectCollection preCreationParams)
        {
            throw new System.NotSupportedException();
        }
    }
}
