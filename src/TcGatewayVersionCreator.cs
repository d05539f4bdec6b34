/*
 * Creator for new versions of an existing object. The pre-creation check compares the dataset
 * version id stored in the object's version-info file with the latest one the adapter reports. The
 * pre-creation operation sets the file's IsModified element to true, and a write refused for lack
 * of access becomes a RecoverableError result with feedback.
 */
using System;
using System.IO;

using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class TcGatewayVersionCreator : TcGatewayCreator
	{

        public TcGatewayVersionCreator(IGatewayAdapter adapter, IWorkingContext workingContext)
            : base(adapter, workingContext, TcGatewayModelObjectType.Version)
        {
        }

        /// <summary>
        /// A stale cache does not produce an error code: it returns Undefined with ReturnValue
        /// true, so callers must test for that pair. A current cache returns OK with no value.
        /// </summary>
        public override CommandResult PreCreationCheck(NameObjectCollection preCreationCheckParams)
        {
            var result = new CommandResult();
            var tcGatewayObject = preCreationCheckParams["TcGatewayObject"] as ITcGatewayObject;
            var coreObject = preCreationCheckParams["CoreObject"] as ICoreObject;

            if (IsCacheDatasetVersionStale(tcGatewayObject, CoreObjectUtil.GetVersionInfoXmlPath(coreObject)))
            {
                result.ReturnCode = CommandReturnCodes.Undefined;
                result.ReturnValue = true;
                return result; 
            }
            result.ReturnCode = CommandReturnCodes.OK;
            return result;
        }

        /// <summary>
        /// Sets the flag without checking whether the object is modified, unlike the item creator's
        /// pre-creation operation.
        /// </summary>
        public override CommandResult PreCreationOperation(NameObjectCollection preCreationParams)
        {
            var result = new CommandResult();
            try
            {
                var coreObjectToBeVersioned = preCreationParams["CoreObject"] as ICoreObject;

                SetModifiedFlagToTrue(coreObjectToBeVersioned);
            }
            catch (TcGatewayRecoverableException validationException)
            {
                result.ReturnCode = CommandReturnCodes.RecoverableError;
                result.Exception = validationException;
                result.ReturnFeedback = FeedbackService.CreateMessageCell("Siemens.Automation.TcGateway",
                    validationException.FeedBackId, String.Empty, validationException.FeedbackMessageCellParameters);
                return result;
            }
            result.ReturnCode = CommandReturnCodes.OK;
            return result;
        }

        /// <summary>
        /// An UnauthorizedAccessException becomes a FolderUseError naming the folder that holds the
        /// version-info file.
        /// </summary>
        private void SetModifiedFlagToTrue(ICoreObject coreObjectToBeVersioned)
        {
            var filePath = CoreObjectUtil.GetVersionInfoXmlPath(coreObjectToBeVersioned);
            try
            {
                VersionInfoManager.WriteToElement(filePath, "IsModified", true.ToString());
            }
            catch (UnauthorizedAccessException)
            {
                throw new TcGatewayRecoverableException("FolderUseError", new MessageCellParameters(null, new[]
                                                                                                                              {Directory.GetParent(filePath).FullName}));
            }
        }

        /// <summary>
        /// Example: if the file holds id A and the adapter reports A, the cache is current; if the
        /// adapter reports B, it is stale. An AdapterException while querying also counts as stale.
        /// The file is read before the try block, so exceptions from that read are not caught here.
        /// </summary>
        private bool IsCacheDatasetVersionStale(ITcGatewayObject tcGatewayObject, string versionInfoFilePath)
        {
            var isStale = false;
            var currentDatasetVersionId = VersionInfoManager.ReadFromElement(versionInfoFilePath, "DatasetVersionId");
            try
            {
                if (m_GatewayAdapter.GetLatestVersionNumber(tcGatewayObject).DatasetVersionId != currentDatasetVersionId)
                {
                    isStale = true;
                }
            }
            catch (AdapterException)
            {
                return true;
            }
            return isStale;
        }
    }     
}
