/*
 * Shared base for creating an item, revision or version in the external system; subclasses supply
 * the pre-creation check and operation, and this class runs the creation itself. Create reads the
 * gateway object from the parameters and the browsable source from the first command object, then
 * archives the source and stores the archive path on the gateway object. It then calls the adapter
 * method that matches the object type fixed at construction, and passes the archive path to
 * DeleteFile afterwards whatever the outcome. Helper services are created lazily on first access
 * and then reused for the creator's lifetime.
 */
using System;
using System.Collections;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.ModelBasic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal abstract class TcGatewayCreator : ITcGatewayCreator
    {
        private ICoreObjectUtil m_CoreObjectUtil;
        private IVersionInfoManager m_VersionInfoManager;
        private ITcGatewayCommonUtils m_CommonUtil;

        protected IWorkingContext m_WorkingContext;
        protected IGatewayAdapter m_GatewayAdapter;
        private IArchiveManager m_ArchiveManager;
        private TcGatewayModelObjectType m_ObjectType;
        private IFeedbackService m_FeedbackService;
		
        #region Properties
        
		public abstract CommandResult PreCreationCheck(NameObjectCollection preCreationCheckParams);
        public abstract CommandResult PreCreationOperation(NameObjectCollection preCreationParams);

        /// <summary>
        /// Loaded through the DLC manager on first access. If the load yields no IArchiveManager,
        /// the field stays null and the load is tried again on the next access.
        /// </summary>
        protected IArchiveManager ArchiveManager
        {
            get
            {
                return (m_ArchiveManager) ??
                       (m_ArchiveManager =
                           m_WorkingContext.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.VersioningArchiveManager") as IArchiveManager);
            }
        }

        protected ICoreObjectUtil CoreObjectUtil
        {
            get { return (m_CoreObjectUtil) ?? (m_CoreObjectUtil = new CoreObjectUtil()); }
        }

        protected IVersionInfoManager VersionInfoManager
        {
            get { return (m_VersionInfoManager) ?? (m_VersionInfoManager = new VersionInfoManager()); }
        }

        protected ITcGatewayCommonUtils CommonUtils
        {
            get { return (m_CommonUtil) ?? (m_CommonUtil = new TcGatewayCommonUtils()); }
        }

        /// <summary>
        /// Fetched from the working context on first use; a null result is not cached, so later
        /// accesses ask again.
        /// </summary>
        protected IFeedbackService FeedbackService
        {
            get {return (m_FeedbackService) ??(m_FeedbackService = m_WorkingContext.GetService("Siemens.Automation.CommonServices.FeedbackService") as IFeedbackService);}
        }
        #endregion

        protected TcGatewayCreator(IGatewayAdapter adapter, IWorkingContext workingContext, TcGatewayModelObjectType objectType)
        {
            m_GatewayAdapter = adapter;
            m_WorkingContext = workingContext;
            m_ObjectType = objectType;
        }

        /// <summary>
        /// Wraps the creation in a CommandResult: on success the adapter's version information goes
        /// into ReturnValue with OK. An AdapterException becomes RecoverableError and a
        /// TcGatewayRecoverableException becomes FatalError, each carrying the exception. Other
        /// exceptions, such as the ArgumentException for an unknown object type, propagate to the
        /// caller.
        /// </summary>
        public virtual CommandResult Create(NameObjectCollection creationParams, IList commandObjects)
        {
            var commandResult = new CommandResult();
            var sourceTcGatewayObject = creationParams["TcGatewayObject"] as ITcGatewayObject;
            var sourceBrowsable = commandObjects[0] as IBrowsable;

            try
            {
                commandResult.ReturnValue = Create(sourceTcGatewayObject, sourceBrowsable);
                commandResult.ReturnCode = CommandReturnCodes.OK;
            }
            catch (AdapterException ex)
            {
                commandResult.ReturnCode = CommandReturnCodes.RecoverableError;
                commandResult.Exception = ex;
            }
            catch (TcGatewayRecoverableException ex)
            {
                commandResult.ReturnCode = CommandReturnCodes.FatalError;
                commandResult.Exception = ex;
            }
            return commandResult;
        }

        private IVersionInformation Create(ITcGatewayObject itemObject, IBrowsable sourceBrowsable)
        {
            try
            {
                // A null archive path is turned into a TcGatewayRecoverableException, which the
                // public Create reports as FatalError.
                itemObject.ArchiveFilePath = ArchiveManager.Archive(sourceBrowsable, itemObject.Type);
                if (itemObject.ArchiveFilePath == null)
                {
                    throw new TcGatewayRecoverableException();
                }

                // The switch uses the type fixed at construction, not itemObject.Type, which here
                // is only passed to the archive manager.
                switch (m_ObjectType)
                {
                    case TcGatewayModelObjectType.Revision:
                        return m_GatewayAdapter.Revise(itemObject);
                    case TcGatewayModelObjectType.Version:
                        return m_GatewayAdapter.CreateVersion(itemObject);
                    case TcGatewayModelObjectType.Item:
                        return m_GatewayAdapter.CreateItem(itemObject);
                    default:
                        throw new ArgumentException("Invalid object type");
                }
            }
            finally
            {
                // Runs on success and on every exception, so the archive path reaches DeleteFile
                // whichever adapter call ran or failed.
                CommonUtils.DeleteFile(itemObject.ArchiveFilePath);
            }
        }
    }
}
