/*
 * Hands out one creator per model object type, creating it on first request and keeping it in a
 * field for reuse.
 */
using Siemens.Automation.Basics;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class TcGatewayCreatorFactory : ITcGatewayCreatorFactory
    {
        private ITcGatewayCreator m_ItemCreator;
        private ITcGatewayCreator m_RevisionCreator;
        private ITcGatewayCreator m_VersionCreator;
        #region ITcGatewayCreatorFactory Members

        /// <summary>
        /// Revision and Version get their own creators, and every other value falls through to the
        /// item creator. Because creators are cached, the adapter and working context from the
        /// first request for a type are kept, and later arguments for that type are ignored.
        /// </summary>
        public ITcGatewayCreator GetCreator(TcGatewayModelObjectType objectType, IGatewayAdapter gatewayAdapter, IWorkingContext workingContext)
        {
            switch (objectType)
            {
                case TcGatewayModelObjectType.Revision:
                    return m_RevisionCreator ?? (m_RevisionCreator = new TcGatewayRevisionCreator(gatewayAdapter, workingContext));
                case TcGatewayModelObjectType.Version:
                    return m_VersionCreator ?? (m_VersionCreator = new TcGatewayVersionCreator(gatewayAdapter, workingContext));
                default:
                    return m_ItemCreator ?? (m_ItemCreator = new TcGatewayItemCreator(gatewayAdapter, workingContext));

            }

        }

        #endregion


    }
}
