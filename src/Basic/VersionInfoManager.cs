using System.IO;
using System.Xml.Linq;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface IVersionInfoManager
    {
        string ReadFromElement(string filePath, string elementName);

        void WriteToElement(string filePath, string elementName, string value);
    }

    /// <summary>
    /// Keeps named values in a version-info XML file, one element each under its root.
    /// </summary>
    public class VersionInfoManager : IVersionInfoManager
    {
        private const string s_RootElementName = "VersionInformation";

        /// <summary>
        /// Null when the file or the element is missing.
        /// </summary>
        public string ReadFromElement(string filePath, string elementName)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            return (string)XDocument.Load(filePath).Root.Element(elementName);
        }

        /// <summary>
        /// Creates the file and the element when they are missing.
        /// </summary>
        public void WriteToElement(string filePath, string elementName, string value)
        {
            var document = File.Exists(filePath) ? XDocument.Load(filePath) : new XDocument(new XElement(s_RootElementName));
            document.Root.SetElementValue(elementName, value);
            document.Save(filePath);
        }
    }
}
