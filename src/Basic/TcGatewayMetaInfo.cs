using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface ITcGatewayMetaInfo
    {
        string ActiveAdapter { get; }

        string GetDlcName(string adapterName, string dlcKind);
    }

    /// <summary>
    /// One key of the settings file TcGatewayMetaInfo.xml beside the assembly: the active adapter
    /// and, for each adapter, the type names of its DLCs (such as AdapterDlc and UiDlc).
    /// </summary>
    public class TcGatewayMetaInfo : ITcGatewayMetaInfo
    {
        private const string s_FileName = "TcGatewayMetaInfo.xml";
        private readonly XElement m_Key;

        public TcGatewayMetaInfo(string key)
        {
            var filePath = Path.Combine(Path.GetDirectoryName(typeof(TcGatewayMetaInfo).Assembly.Location), s_FileName);
            m_Key = XDocument.Load(filePath).Root.Elements("Key").First(element => (string)element.Attribute("Name") == key);
        }

        public string ActiveAdapter
        {
            get { return (string)m_Key.Attribute("ActiveAdapter"); }
        }

        public string GetDlcName(string adapterName, string dlcKind)
        {
            var adapter = m_Key.Elements("Adapter").FirstOrDefault(element => (string)element.Attribute("Name") == adapterName);
            return (string)adapter?.Attribute(dlcKind);
        }
    }
}
