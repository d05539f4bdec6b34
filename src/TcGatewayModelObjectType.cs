/*
 * Lists the three model object kinds a gateway creator is chosen for.
 */
namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal enum TcGatewayModelObjectType
    {
        Item = 0,
        Revision = 1,
        Version = 2,
    }
}
