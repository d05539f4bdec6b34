/*
 * Declares one lookup that yields an IGatewayAdapter for the given gateway meta information and
 * working context.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface IRepositoryAdapterProvider
    {
        IGatewayAdapter GetRepositoryAdapterInstance(ITcGatewayMetaInfo tcGatewayMetaInfo, IWorkingContext workingContext);
    }
}
