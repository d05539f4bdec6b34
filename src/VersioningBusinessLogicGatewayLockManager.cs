/*
 * Implements the gateway lock operations, check-out, check-in, cancelling a check-out and the two
 * "checked out by whom" queries, by passing each call unchanged to the gateway adapter given at
 * construction. Results come back from the adapter as they are, with no added checks.
 */
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.ModelBasic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class VersioningBusinessLogicGatewayLockManager : IGatewayLockManager
    {
        /// <summary>
        /// Shared by all five lock operations; because no method validates its argument, null or
        /// already-locked objects are handled only as far as the adapter handles them.
        /// </summary>
        private IGatewayAdapter m_TcGatewayAdapter;
        public VersioningBusinessLogicGatewayLockManager(IGatewayAdapter tcGatewayAdapter)
        {
            m_TcGatewayAdapter = tcGatewayAdapter;
        }
        #region IGatewayLockManager Members
        public ITcGatewayObject CheckOut(ITcGatewayObject selectedObjectToBeCheckedOut)
        {
            return m_TcGatewayAdapter.CheckOut(selectedObjectToBeCheckedOut);
        }

        public ITcGatewayObject CheckIn(ITcGatewayObject selectedObjectToBeCheckedIn)
        {
            return m_TcGatewayAdapter.CheckIn(selectedObjectToBeCheckedIn);
        }

        public ITcGatewayObject CancelCheckOut(ITcGatewayObject selectedObjectToBeCancelCheckOut)
        {
            return m_TcGatewayAdapter.CancelCheckOut(selectedObjectToBeCancelCheckOut);
        }

        public bool IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcGatewayObject)
        {
            return m_TcGatewayAdapter.IsCheckOutByCurrentLoggedInUser(tcGatewayObject);
        }

        public bool IsCheckOutByDifferentUser(ITcGatewayObject tcGatewayObject)
        {
            return m_TcGatewayAdapter.IsCheckOutByDifferentUser(tcGatewayObject);
        }
        #endregion
    }
}
