/*
 * Declares one query that returns used-library details as IUsedLibraryDetails entries.
 */
using System.Collections.Generic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface IBookKeepingManager
    {
        IEnumerable<IUsedLibraryDetails> GetUsedTcLibraryDetails();
    }
}
