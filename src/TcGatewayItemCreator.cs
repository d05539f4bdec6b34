/*
 * Creator for new items. Its pre-creation check rejects an item id that already exists in the
 * external system, a starter file already in the local cache, an existing item root folder, or a
 * cache path that is too long. The pre-creation operation sets the IsModified flag to true in the
 * version-info file of a versioned project or library that has been modified. Validation failures
 * arrive as TcGatewayRecoverableException and become a RecoverableError result with a feedback
 * message cell built from the exception's feedback id and parameters. Cache, path and
 * object-manager helpers are built lazily from the working context and adapter held by the base
 * class.
 */
using System;
using System.IO;

using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class TcGatewayItemCreator : TcGatewayCreator
    {
        private IBusinessLogicObjectManager m_GatewayObjectManager;
        private ITcCachePathConstructor m_PathConstructor;
        private IGatewayTcCacheManager m_CacheManager;


        internal IGatewayTcCacheManager CacheManager
        {
            get { return m_CacheManager ?? (m_CacheManager = new TcGatewayCacheManager(m_WorkingContext)); }
        }

        internal IBusinessLogicObjectManager GatewayObjectManager
        {
            get { return m_GatewayObjectManager ?? (m_GatewayObjectManager = new TcGatewayObjectManager(m_GatewayAdapter)); }
        }

        

        internal ITcCachePathConstructor PathConstructor
        {
            get { return m_PathConstructor ?? (m_PathConstructor = new TcCachePathConstructor(m_WorkingContext)); }
        }

        public TcGatewayItemCreator(IGatewayAdapter adapter, IWorkingContext workingContext)
            : base(adapter, workingContext, TcGatewayModelObjectType.Item)
        {}

        /// <summary>
        /// The checks run in order and stop at the first one that throws, so only that failure is
        /// reported.
        /// </summary>
        public override CommandResult PreCreationCheck(NameObjectCollection preCreationCheckParams)
        {
            string itemId = preCreationCheckParams["ItemId"].ToString();
            string revisionId = preCreationCheckParams["RevisionId"].ToString();
            string sourceObjectPath = preCreationCheckParams["SourceObjectPath"].ToString();
            var commandResult = new CommandResult();

            try
            {
                CheckItemExistanceInTeamcenter(itemId);
                CheckIfItemFileInTcCache(PathConstructor.GetStarterFileCachePath(sourceObjectPath, itemId, revisionId));
                CheckIfItemFolderExists(PathConstructor.GetItemRootFolderPath(itemId));
                // The length check uses the complete cache path supplied by the caller, not one
                // built by the path constructor.
                CacheManager.ValidateCachePathLength(preCreationCheckParams["TcCacheCompletePath"].ToString());
            }
            catch (TcGatewayRecoverableException validationException)
            {
                commandResult.ReturnCode = CommandReturnCodes.RecoverableError;
                commandResult.Exception = validationException;
                commandResult.ReturnFeedback = FeedbackService.CreateMessageCell("Siemens.Automation.TcGateway",
                    validationException.FeedBackId, String.Empty, validationException.FeedbackMessageCellParameters);
                return commandResult;
            }
            commandResult.ReturnCode = CommandReturnCodes.OK;
            return commandResult;
        }

        /// <summary>
        /// Writes the flag only when the source object is versioned and counts as modified, either
        /// in memory or according to its version-info file. Otherwise it returns OK without
        /// touching the file.
        /// </summary>
        public override CommandResult PreCreationOperation(NameObjectCollection preCreationParams)
        {
            var commandResult = new CommandResult();
            var sourceObject = preCreationParams["SourceObject"] as ICoreObject;
            
            if (CoreObjectUtil.IsVersioned(sourceObject) && IsVersionedProjectLibraryModified(sourceObject))
            {
                try
                {
                    UpdateVersionInfoFile(sourceObject, true);
                }
                catch(TcGatewayRecoverableException validationException)
                {
                    commandResult.ReturnCode = CommandReturnCodes.RecoverableError;
                    commandResult.Exception = validationException;
                    commandResult.ReturnFeedback = FeedbackService.CreateMessageCell("Siemens.Automation.TcGateway",
                        validationException.FeedBackId, String.Empty, validationException.FeedbackMessageCellParameters);
                    return commandResult;
                }
            }
            commandResult.ReturnCode = CommandReturnCodes.OK;
            return commandResult;
        }

        private void CheckIfItemFolderExists(string itemRootFolderPath)
        {
            if(Directory.Exists(itemRootFolderPath))
                throw new TcGatewayRecoverableException("CreateItemFileExistsFailure");
        }

        /// <summary>
        /// An UnauthorizedAccessException while writing becomes a FolderUseError whose message
        /// parameter is the folder that holds the version-info file.
        /// </summary>
        private void UpdateVersionInfoFile(ICoreObject projectOrLibraryObject, bool isModified)
        {
            string filePath = CoreObjectUtil.GetVersionInfoXmlPath(projectOrLibraryObject);
            try
            {
                // bool.ToString writes "True" or "False", the form that
                // IsVersionedProjectLibraryModified reads back with Convert.ToBoolean.
                VersionInfoManager.WriteToElement(filePath, "IsModified",isModified.ToString());
            }
            catch (System.UnauthorizedAccessException)
            {
                throw new TcGatewayRecoverableException("FolderUseError", new MessageCellParameters(null, new[]
                                                                                                                              {Directory.GetParent(filePath).FullName}));
            }
        }

        /// <summary>
        /// The in-memory persistence flag is checked first, and the stored IsModified element is
        /// read only when that flag is false. A flag written to the file earlier therefore still
        /// counts while the persistence reports no changes.
        /// </summary>
        private bool IsVersionedProjectLibraryModified(ICoreObject projectOrLibraryObject)
        {
            bool isModified = projectOrLibraryObject.Persistence.IsModified;
            if (!isModified)
            {
                string versionInfoXmlPath = CoreObjectUtil.GetVersionInfoXmlPath(projectOrLibraryObject);
                isModified = Convert.ToBoolean(VersionInfoManager.ReadFromElement(versionInfoXmlPath, "IsModified"));
            }
            return isModified;
        }

        private void CheckIfItemFileInTcCache(string itemTcCachePath)
        {
            if (File.Exists(itemTcCachePath))
                throw new TcGatewayRecoverableException("CreateItemFileExistsFailure");
        }

        private void CheckItemExistanceInTeamcenter(string itemId)
        {
            if (GatewayObjectManager.IsItemExists(itemId))
                throw new TcGatewayRecoverableException("ItemAlreadyExists", new MessageCellParameters(null, new[] { itemId }));
        }
    }
}
