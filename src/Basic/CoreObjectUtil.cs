using System;
using System.IO;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface ICoreObjectUtil
    {
        string GetExpandoAttributeValue(ICoreObject coreObject, string attributeName);

        string GetVersionInfoXmlPath(ICoreObject coreObject);

        bool IsVersioned(ICoreObject coreObject);

        string GetTiaType(ICoreObject coreObject);

        string GetDisplayName(IBrowsable browsable);

        void SetVersionInformationToExpando(ICoreObject coreObject, IVersionInformation versionInformation, ICoreObject externalIdentificationData);
    }

    public class ExpandoAttrChangedEventArgs : EventArgs
    {
        public ExpandoAttrChangedEventArgs(string id, int state)
        {
            Id = id;
            State = state;
        }

        /// <summary>
        /// The id of the changed core object, as string.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The versioning state written.
        /// </summary>
        public int State { get; }
    }

    /// <summary>
    /// Reads and writes the version information a project or library carries: expando attributes
    /// on its object and the version-info file in its folder.
    /// </summary>
    public class CoreObjectUtil : ICoreObjectUtil
    {
        private const string s_VersionInfoFileName = "VersionInfo.xml";
        private IVersionInfoManager m_VersionInfoManager;

        /// <summary>
        /// Raised for every object whose version information is written.
        /// </summary>
        public static event EventHandler<ExpandoAttrChangedEventArgs> ExpandoAttrChanged;

        private IVersionInfoManager VersionInfoManager
        {
            get { return m_VersionInfoManager ?? (m_VersionInfoManager = new VersionInfoManager()); }
        }

        /// <summary>
        /// Null for a null object or a missing attribute.
        /// </summary>
        public string GetExpandoAttributeValue(ICoreObject coreObject, string attributeName)
        {
            return coreObject?.GetExpandoAttributeValue(attributeName)?.ToString();
        }

        public string GetVersionInfoXmlPath(ICoreObject coreObject)
        {
            return Path.Combine(coreObject.Persistence.ProjectPath, s_VersionInfoFileName);
        }

        public bool IsVersioned(ICoreObject coreObject)
        {
            return !string.IsNullOrEmpty(GetExpandoAttributeValue(coreObject, "ItemId"));
        }

        public string GetTiaType(ICoreObject coreObject)
        {
            return coreObject.TypeName;
        }

        public string GetDisplayName(IBrowsable browsable)
        {
            return browsable.Name;
        }

        /// <summary>
        /// Writes the item, revision, versioning state and display-name extension as expandos, the
        /// dataset version and an unmodified flag into the version-info file, then raises
        /// ExpandoAttrChanged.
        /// </summary>
        public void SetVersionInformationToExpando(ICoreObject coreObject, IVersionInformation versionInformation, ICoreObject externalIdentificationData)
        {
            coreObject.SetExpandoAttributeValue("ItemId", versionInformation.ItemId);
            coreObject.SetExpandoAttributeValue("RevisionId", versionInformation.RevisionId);
            coreObject.SetExpandoAttributeValue("VersioningState", versionInformation.VersioningState.ToString());
            coreObject.SetExpandoAttributeValue("DisplayNameExtention", versionInformation.ItemId + "/" + versionInformation.RevisionId);

            var versionInfoXmlPath = GetVersionInfoXmlPath(coreObject);
            VersionInfoManager.WriteToElement(versionInfoXmlPath, "DatasetVersionId", versionInformation.DatasetVersionId);
            VersionInfoManager.WriteToElement(versionInfoXmlPath, "IsModified", false.ToString());

            ExpandoAttrChanged?.Invoke(this, new ExpandoAttrChangedEventArgs(coreObject.Id.ToString(), versionInformation.VersioningState));
        }
    }
}
