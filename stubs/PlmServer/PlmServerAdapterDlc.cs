// Stand-in for the product-lifecycle server, not the real server: the adapter DLC the business
// logic loads (named in src/TcGatewayMetaInfo.xml). It hands out one PlmServerAdapter, which talks
// to an in-memory server configured by PlmServerData.xml.
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.PlmServer
{
    /// <summary>Provides the one gateway adapter of this context.</summary>
    public class PlmServerAdapterDlc : AbstractDlc, IGatewayAdapterProvider
    {
        private PlmServerAdapter m_GatewayAdapter;

        public IGatewayAdapter GetGatewayAdapter()
        {
            return m_GatewayAdapter ?? (m_GatewayAdapter = new PlmServerAdapter());
        }
    }
}
