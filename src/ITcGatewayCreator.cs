/*
 * Declares a creator with three operations, a pre-creation check, a pre-creation operation and a
 * creation. Each takes named parameters and returns a CommandResult.
 */
using System.Collections;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface ITcGatewayCreator
    {
        CommandResult PreCreationCheck(NameObjectCollection preCreationCheckParams);

        CommandResult PreCreationOperation(NameObjectCollection preCreationParams);

        CommandResult Create(NameObjectCollection creationParams, IList commandObjects);
    }
}
