/*
 * Declares how an ITcGatewayCreator is chosen for an item, revision or version model object type,
 * given an adapter and a working context.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface ITcGatewayCreatorFactory
    {
        ITcGatewayCreator GetCreator(TcGatewayModelObjectType objectType, IGatewayAdapter gatewayAdapter, IWorkingContext workingContext);
    }
}
