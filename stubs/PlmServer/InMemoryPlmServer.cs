// Stand-in for the product-lifecycle server, not the real server: one in-memory server per data
// file. The data file (PlmServerData.xml) gives its configuration (users, projects, folders, types,
// mapped properties, lists of values); the items, revisions, dataset versions with their archive
// bytes, locks and links created through the adapters live only in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.PlmServer
{
    /// <summary>
    /// The server of one data file, shared by every adapter connected to that file. The
    /// configuration is read-only; callers lock the instance around every use of the items.
    /// </summary>
    internal class InMemoryPlmServer
    {
        private static readonly Dictionary<string, InMemoryPlmServer> s_Servers = new Dictionary<string, InMemoryPlmServer>();

        private readonly XElement m_Data;
        private int m_LastItemNumber;

        private InMemoryPlmServer(XElement data)
        {
            m_Data = data;
        }

        /// <summary>Items by item id, in creation order.</summary>
        internal Dictionary<string, PlmItem> Items { get; } = new Dictionary<string, PlmItem>();

        /// <summary>The server of the data file with this full path, loaded on first use.</summary>
        internal static InMemoryPlmServer ForDataFile(string fullPath)
        {
            lock (s_Servers)
            {
                InMemoryPlmServer server;
                if (!s_Servers.TryGetValue(fullPath, out server))
                {
                    try
                    {
                        server = new InMemoryPlmServer(XDocument.Load(fullPath).Root);
                    }
                    catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
                    {
                        throw new AdapterException("Data file cannot be read: " + fullPath, ex);
                    }
                    s_Servers.Add(fullPath, server);
                }
                return server;
            }
        }

        #region Configuration

        internal bool IsUtf8Enabled => (bool?)m_Data.Attribute("Utf8Enabled") ?? false;

        internal bool IsPasswordValid(string user, string password) =>
            FindUser(user) is XElement userElement && (string)userElement.Attribute("Password") == password;

        /// <summary>The global projects and the user's own ones, id to name.</summary>
        internal Dictionary<string, string> GetProjects(string user) => m_Data.Elements("Project").Concat(FindUser(user).Elements("Project"))
            .ToDictionary(p => (string)p.Attribute("Id"), p => (string)p.Attribute("Name"));

        /// <summary>The folder with that uid (the root folder for null) with its whole subtree.</summary>
        internal ITeamcenterFolder GetFolder(string uid) => ToFolder(m_Data.Descendants("Folder")
            .FirstOrDefault(f => uid == null || (string)f.Attribute("Uid") == uid) ?? throw new AdapterException("Unknown folder " + uid));

        /// <summary>Subtype name to parent type for each type below that base type.</summary>
        internal Dictionary<string, string> GetTypeAndSubtypes(string baseType) => m_Data.Elements("BaseType")
            .Where(b => (string)b.Attribute("Name") == baseType).Elements("Type")
            .ToDictionary(t => (string)t.Attribute("Name"), t => (string)t.Attribute("Parent"));

        internal bool IsKnownType(string type) => AllTypes.Any(t => (string)t.Attribute("Name") == type);

        /// <summary>
        /// Every known type with fresh objects of its mapped properties; a type without any has an
        /// empty list.
        /// </summary>
        internal Dictionary<string, List<ITcAdditionalProperties>> GetMappingProperties() => AllTypes.ToDictionary(
            t => (string)t.Attribute("Name"),
            t => t.Elements("Property").Select(p => (ITcAdditionalProperties)new AdditionalProperty(
                (string)p.Attribute("Name"), Enum.Parse<TcPropertyMappingLevel>((string)p.Attribute("Level")), null)).ToList());

        internal ITcPropertyListOfValues GetListOfValues(string type, string property)
        {
            var lov = m_Data.Elements("Lov").FirstOrDefault(l => (string)l.Attribute("Type") == type && (string)l.Attribute("Property") == property)
                ?? throw new AdapterException("No list of values for " + type + "." + property);
            return new ListOfValues(property, lov.Elements("Value").ToDictionary(v => (string)v.Attribute("Display"), v => (string)v.Attribute("Internal")));
        }

        private IEnumerable<XElement> AllTypes => m_Data.Elements("BaseType").Elements("Type");

        private XElement FindUser(string user) => m_Data.Elements("User").FirstOrDefault(u => (string)u.Attribute("Name") == user);

        private static ITeamcenterFolder ToFolder(XElement folder) =>
            new Folder((string)folder.Attribute("Uid"), (string)folder.Attribute("Name"), folder.Elements("Folder").Select(ToFolder).ToList());

        #endregion

        #region Items

        /// <summary>The next unused item id of this server: "000001", "000002", ...</summary>
        internal string NextItemId()
        {
            string itemId;
            do
            {
                itemId = (++m_LastItemNumber).ToString("D6");
            }
            while (Items.ContainsKey(itemId));
            return itemId;
        }

        internal PlmItem GetItem(string itemId) => Items.TryGetValue(itemId ?? "", out var item) ? item : throw new AdapterException("Unknown item " + itemId);

        #endregion
    }

    /// <summary>
    /// An item: its revisions in creation order, the user holding its lock (null when checked in),
    /// its item-level property values and its links to library items.
    /// </summary>
    internal class PlmItem
    {
        internal string ItemId, Name, TeamcenterType, Owner, Holder;
        internal VersionedObjectType Type;
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
        internal readonly List<PlmRevision> Revisions = new List<PlmRevision>();
        internal List<ITcGatewayObject> Links = new List<ITcGatewayObject>();

        internal PlmRevision LatestRevision => Revisions[Revisions.Count - 1];

        /// <summary>The revision with that id, or the latest one for null.</summary>
        internal PlmRevision GetRevision(string revisionId) => revisionId == null ? LatestRevision
            : Revisions.FirstOrDefault(r => r.RevisionId == revisionId) ?? throw new AdapterException("Unknown revision " + ItemId + "/" + revisionId);
    }

    /// <summary>
    /// A revision: its dataset versions in creation order and its revision-level property values.
    /// </summary>
    internal class PlmRevision
    {
        internal string RevisionId, Owner;
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
        internal readonly List<PlmDataset> Datasets = new List<PlmDataset>();

        internal PlmDataset LatestDataset => Datasets[Datasets.Count - 1];

        /// <summary>The dataset version with that id, or the latest one for null.</summary>
        internal PlmDataset GetDataset(string versionId) => versionId == null ? LatestDataset
            : Datasets.FirstOrDefault(d => d.VersionId == versionId) ?? throw new AdapterException("Unknown dataset version " + RevisionId + "/" + versionId);
    }

    /// <summary>A dataset version: the archive's file name and bytes.</summary>
    internal class PlmDataset
    {
        internal string VersionId, FileName;
        internal byte[] Bytes;
    }
}
