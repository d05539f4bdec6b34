/*
 * Finds the gateway adapter at run time. It asks the common utilities for the active adapter DLC
 * name, loads that DLC through the working context's DlcManager, and returns the adapter that the
 * DLC provides.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class RepositoryAdapterProvider : IRepositoryAdapterProvider
    {
        IGatewayAdapter IRepositoryAdapterProvider.GetRepositoryAdapterInstance(ITcGatewayMetaInfo tcGatewayMetaInfo, IWorkingContext workingContext)
        {
            var commonUtils = new TcGatewayCommonUtils();
            var adapterDlcInstanceName = commonUtils.GetActiveDlcName("AdapterDlc", workingContext, tcGatewayMetaInfo);
            var adapterProvider = workingContext.DlcManager.Load(adapterDlcInstanceName) as IGatewayAdapterProvider;
            return adapterProvider.GetGatewayAdapter();
        }
    }
}
