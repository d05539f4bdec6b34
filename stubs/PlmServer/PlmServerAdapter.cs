// Stand-in for the product-lifecycle server, not the real server: the adapter of one user. It
// takes the encrypted password, connects to the in-memory server of a data file and answers every
// IGatewayAdapter call from that server's configuration and the items created so far.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.ModelBasic;

namespace Siemens.Automation.TcGateway.PlmServer
{
    /// <summary>
    /// Connection parameters: "DataFile" (path of the data file, relative to the program folder
    /// unless absolute) and "User". VersioningState values handed out: 1 = checked in (nobody holds
    /// the item), 2 = checked out by the calling user, 3 = checked out by another user.
    /// </summary>
    internal class PlmServerAdapter : IGatewayAdapter, ICryptoService, IAdapterConnectionHandler, IAdapterPreConnectionHandler
    {
        private const string DataFileParameter = "DataFile";
        private const string UserParameter = "User";
        private const int CheckedIn = 1;
        private const int CheckedOutByMe = 2;
        private const int CheckedOutByOther = 3;

        private RSA m_Rsa;
        private byte[] m_SymmetricKey;
        private InMemoryPlmServer m_Server;
        private string m_User;
        private Dictionary<string, string> m_ConnectionCredentials;

        private RSA Rsa => m_Rsa ?? (m_Rsa = RSA.Create(2048));

        #region Connection

        public byte[] GetPublicKey() => Rsa.ExportSubjectPublicKeyInfo();

        public void SetDecryptionKey(byte[] encryptedSymmetricKey)
        {
            m_SymmetricKey = Crypto("The symmetric key cannot be decrypted", () => Rsa.Decrypt(encryptedSymmetricKey, RSAEncryptionPadding.OaepSHA256));
        }

        /// <summary>Makes sure the key pair of the password exchange exists, creating it.</summary>
        public void PreConnectionCheck()
        {
            Crypto("The key pair for the password exchange cannot be created", () => Rsa.ExportParameters(false));
        }

        public bool Connect(Dictionary<string, string> connectionParameters, byte[] encryptedPassword)
        {
            m_Server = null;
            var dataFile = connectionParameters?.GetValueOrDefault(DataFileParameter);
            var user = connectionParameters?.GetValueOrDefault(UserParameter);
            if (dataFile == null || user == null)
            {
                throw new AdapterException("Connection parameters DataFile and User are required");
            }
            var fullPath = Path.GetFullPath(dataFile, AppContext.BaseDirectory);
            var server = InMemoryPlmServer.ForDataFile(fullPath);
            if (!server.IsPasswordValid(user, DecryptPassword(encryptedPassword)))
            {
                throw new AdapterException("Unknown user or wrong password");
            }
            m_User = user;
            m_ConnectionCredentials = new Dictionary<string, string> { { DataFileParameter, fullPath }, { UserParameter, user } };
            m_Server = server;
            return true;
        }

        public bool IsConnected => m_Server != null;

        public bool Disconnect()
        {
            m_Server = null;
            return true;
        }

        /// <summary>"DataFile" (full path) and "User" of the last successful connection; empty before.</summary>
        public Dictionary<string, string> ConnectionCredentials => m_ConnectionCredentials ?? new Dictionary<string, string>();

        public bool IsTcServerUTF8Enabled() => Call(server => server.IsUtf8Enabled);

        /// <summary>
        /// The password is the IV (16 bytes) followed by the AES-CBC/PKCS7 cipher of its UTF-16 text.
        /// </summary>
        private string DecryptPassword(byte[] encryptedPassword)
        {
            if (m_SymmetricKey == null || encryptedPassword == null || encryptedPassword.Length < 16)
            {
                throw new AdapterException("No decryptable password was given");
            }
            using (var aes = Aes.Create())
            {
                aes.Key = m_SymmetricKey;
                return Encoding.Unicode.GetString(Crypto("The password cannot be decrypted",
                    () => aes.DecryptCbc(encryptedPassword.AsSpan(16), encryptedPassword.AsSpan(0, 16))));
            }
        }

        /// <summary>Runs a cryptographic step, turning its failure into an AdapterException.</summary>
        private static T Crypto<T>(string failure, Func<T> step)
        {
            try
            {
                return step();
            }
            catch (CryptographicException ex)
            {
                throw new AdapterException(failure, ex);
            }
        }

        /// <summary>Runs the call on the connected server under its lock.</summary>
        private T Call<T>(Func<InMemoryPlmServer, T> call)
        {
            var server = m_Server ?? throw new AdapterException("Not connected");
            lock (server)
            {
                return call(server);
            }
        }

        /// <summary>Runs the call on the object's item under the server's lock.</summary>
        private T OnItem<T>(ITcGatewayObject tcObject, Func<PlmItem, T> call) => Call(server => call(server.GetItem(tcObject.ItemId)));

        #endregion

        #region Configuration

        public ITeamcenterFolder GetTeamCenterFolderHierarchy(ITeamcenterFolder currentFolder) => Call(server => server.GetFolder(currentFolder?.Uid));

        public Dictionary<string, string> GetProjects() => Call(server => server.GetProjects(m_User));

        public Dictionary<string, string> GetTypeAndSubtypes(string type) => Call(server => server.GetTypeAndSubtypes(type));

        public Dictionary<string, List<ITcAdditionalProperties>> GetMappingPropertiesForAllTypes() => Call(server => server.GetMappingProperties());

        public ITcPropertyListOfValues FetchLovData(string teamcenterObjectType, string propertyName) =>
            Call(server => server.GetListOfValues(teamcenterObjectType, propertyName));

        #endregion

        #region Items, revisions and dataset versions

        public Dictionary<string, string> GetItemIdAndRevisionId(string tcType) => Call(server => server.IsKnownType(tcType)
            ? new Dictionary<string, string> { { "ItemId", server.NextItemId() }, { "RevisionId", "A" } }
            : throw new AdapterException("Unknown type " + tcType));

        public bool IsItemExists(string itemId) => Call(server => server.Items.ContainsKey(itemId ?? ""));

        public IVersionInformation CreateItem(ITcGatewayObject tcObject)
        {
            return Call(server =>
            {
                if (tcObject.ItemId == null || server.Items.ContainsKey(tcObject.ItemId))
                {
                    throw new AdapterException("Item " + tcObject.ItemId + " already exists or has no id");
                }
                var item = new PlmItem
                {
                    ItemId = tcObject.ItemId, Name = tcObject.Name, Type = tcObject.Type,
                    TeamcenterType = tcObject.TeamcenterType, Owner = m_User,
                };
                var revision = AddRevision(item, tcObject.RevisionId ?? "A", tcObject);
                server.Items.Add(item.ItemId, item);
                return Info(item, revision, revision.LatestDataset);
            });
        }

        public IVersionInformation Revise(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            var revision = AddRevision(Writable(item), NextRevisionId(item.LatestRevision.RevisionId), tcObject);
            return Info(item, revision, revision.LatestDataset);
        });

        public IVersionInformation CreateVersion(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            var revision = Writable(item).GetRevision(tcObject.RevisionId);
            return Info(item, revision, AddDataset(revision, (int.Parse(revision.LatestDataset.VersionId) + 1).ToString(), tcObject.ArchiveFilePath));
        });

        public IVersionInformation GetNextRevisionId(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
            (IVersionInformation)new VersionInformation(item.ItemId, NextRevisionId(item.LatestRevision.RevisionId), null, State(item), null));

        public IVersionInformation GetLatestVersionNumber(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            var revision = item.GetRevision(tcObject.RevisionId);
            return Info(item, revision, revision.LatestDataset);
        });

        public IVersionInformation GetRevisionInformation(ITcGatewayObject tcObject) =>
            OnItem(tcObject, item => Info(item, item.LatestRevision, item.LatestRevision.LatestDataset));

        /// <summary>
        /// Writes the dataset version's archive into the folder ArchiveFilePath under its stored name.
        /// </summary>
        public IVersionInformation FetchObject(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            var revision = item.GetRevision(tcObject.RevisionId);
            var dataset = revision.GetDataset(tcObject.DatasetVersionId);
            try
            {
                Directory.CreateDirectory(tcObject.ArchiveFilePath);
                File.WriteAllBytes(Path.Combine(tcObject.ArchiveFilePath, dataset.FileName), dataset.Bytes);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                throw new AdapterException("The archive cannot be written to " + tcObject.ArchiveFilePath, ex);
            }
            return Info(item, revision, dataset);
        });

        /// <summary>The item, which must not be checked out by another user.</summary>
        private PlmItem Writable(PlmItem item) =>
            State(item) == CheckedOutByOther ? throw new AdapterException("Item " + item.ItemId + " is checked out by " + item.Holder) : item;

        /// <summary>
        /// Adds a revision with dataset version "1" holding the archive, and stores the given
        /// property values on the item and the new revision by their level.
        /// </summary>
        private PlmRevision AddRevision(PlmItem item, string revisionId, ITcGatewayObject source)
        {
            var revision = new PlmRevision { RevisionId = revisionId, Owner = m_User };
            AddDataset(revision, "1", source.ArchiveFilePath);
            foreach (var property in source.AdditionalProperties ?? new List<ITcAdditionalProperties>())
            {
                (IsItemLevel(property) ? item.Properties : revision.Properties)[property.PropertyName] = property.PropertyValue;
            }
            item.Revisions.Add(revision);
            return revision;
        }

        /// <summary>Copies the archive's bytes, since the caller deletes the file afterwards.</summary>
        private static PlmDataset AddDataset(PlmRevision revision, string versionId, string archiveFilePath)
        {
            if (archiveFilePath == null || !File.Exists(archiveFilePath))
            {
                throw new AdapterException("Archive file not found: " + archiveFilePath);
            }
            var dataset = new PlmDataset { VersionId = versionId, FileName = Path.GetFileName(archiveFilePath), Bytes = File.ReadAllBytes(archiveFilePath) };
            revision.Datasets.Add(dataset);
            return dataset;
        }

        /// <summary>A -> B, ..., Z -> AA, AZ -> BA.</summary>
        private static string NextRevisionId(string revisionId)
        {
            var chars = revisionId.ToCharArray();
            for (int i = chars.Length - 1; i >= 0; i--)
            {
                if (chars[i] != 'Z')
                {
                    chars[i]++;
                    return new string(chars);
                }
                chars[i] = 'A';
            }
            return "A" + new string(chars);
        }

        private IVersionInformation Info(PlmItem item, PlmRevision revision, PlmDataset dataset) =>
            new VersionInformation(item.ItemId, revision.RevisionId, dataset.VersionId, State(item), dataset.FileName);

        private int State(PlmItem item) => item.Holder == null ? CheckedIn : item.Holder == m_User ? CheckedOutByMe : CheckedOutByOther;

        private static bool IsItemLevel(ITcAdditionalProperties property) =>
            property.PropertyMappingLevel == TcPropertyMappingLevel.Item || property.PropertyMappingLevel == TcPropertyMappingLevel.InfoItem;

        #endregion

        #region Check-out

        public ITcGatewayObject CheckOut(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            Writable(item).Holder = m_User;
            return Copy(tcObject);
        });

        public ITcGatewayObject CheckIn(ITcGatewayObject tcObject) => ReleaseLock(tcObject);

        public ITcGatewayObject CancelCheckOut(ITcGatewayObject tcObject) => ReleaseLock(tcObject);

        public bool IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcObject) => OnItem(tcObject, item => State(item) == CheckedOutByMe);

        public bool IsCheckOutByDifferentUser(ITcGatewayObject tcObject) => OnItem(tcObject, item => State(item) == CheckedOutByOther);

        /// <summary>Clears the lock; only its holder may.</summary>
        private ITcGatewayObject ReleaseLock(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            if (State(item) != CheckedOutByMe)
            {
                throw new AdapterException("Item " + item.ItemId + " is not checked out by " + m_User);
            }
            item.Holder = null;
            return Copy(tcObject);
        });

        private static ITcGatewayObject Copy(ITcGatewayObject source) => new TcGatewayObject
        {
            ItemId = source.ItemId, RevisionId = source.RevisionId, DatasetVersionId = source.DatasetVersionId,
            Name = source.Name, Type = source.Type, TeamcenterType = source.TeamcenterType,
            ArchiveFilePath = source.ArchiveFilePath, AdditionalProperties = source.AdditionalProperties,
        };

        #endregion

        #region Search and properties

        public List<ITcGatewayObject> GetSearchResult(ITcGatewaySearchParams searchParams) => Call(server => server.Items.Values
            .Where(item => searchParams.TeamcenterTypes != null && searchParams.TeamcenterTypes.Contains(item.TeamcenterType)
                && item.Type == searchParams.Type && Matches(searchParams.ItemId, item.ItemId) && Matches(searchParams.Name, item.Name))
            .Select(item => (ITcGatewayObject)new TcGatewayObject
            {
                ItemId = item.ItemId, Name = item.Name, Type = item.Type, TeamcenterType = item.TeamcenterType,
                RevisionId = item.LatestRevision.RevisionId, DatasetVersionId = item.LatestRevision.LatestDataset.VersionId,
            })
            .ToList());

        /// <summary>
        /// One entry per dataset version of the latest revision ("Latest") or of all revisions.
        /// </summary>
        public List<ITcGatewaySearchObject> GetSearchResultDetails(ITcGatewayObject tcObject, string revisionParam) =>
            OnItem(tcObject, item => (revisionParam == "Latest" ? new List<PlmRevision> { item.LatestRevision } : item.Revisions)
                .SelectMany(r => r.Datasets.Select(d => (ITcGatewaySearchObject)new SearchObject(r.RevisionId, d.VersionId, item.Holder)))
                .ToList());

        public ITcGatewayObjectProperties GetItemObjectProperties(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
            (ITcGatewayObjectProperties)new ObjectProperties("Item", new Dictionary<string, string>(item.Properties)
            {
                ["item_id"] = item.ItemId, ["object_name"] = item.Name, ["object_type"] = item.TeamcenterType,
                ["owning_user"] = item.Owner, ["checked_out_user"] = item.Holder ?? "",
            }));

        /// <summary>The revision RevisionId (the latest for null), then each of its dataset versions.</summary>
        public List<ITcGatewayObjectProperties> GetRevisionAndDatasetObjectProperties(ITcGatewayObject tcObject) =>
            OnItem(tcObject, item =>
            {
                var revision = item.GetRevision(tcObject.RevisionId);
                var revisionProperties = new Dictionary<string, string>(revision.Properties) { ["item_revision_id"] = revision.RevisionId, ["owning_user"] = revision.Owner };
                return new[] { new ObjectProperties("Revision", revisionProperties) }.Concat(revision.Datasets.Select(d => new ObjectProperties("Dataset",
                    new Dictionary<string, string> { ["dataset_version"] = d.VersionId, ["file_name"] = d.FileName }))).ToList<ITcGatewayObjectProperties>();
            });

        /// <summary>
        /// The stored value of each requested property, from the item or from the revision
        /// RevisionId (the latest for null) by its level; null when none is stored.
        /// </summary>
        public List<ITcAdditionalProperties> GetValuesOfMappedProperties(ITcGatewayObject tcObject) => OnItem(tcObject, item =>
        {
            var revision = item.GetRevision(tcObject.RevisionId);
            return (tcObject.AdditionalProperties ?? new List<ITcAdditionalProperties>())
                .Select(p => (ITcAdditionalProperties)new AdditionalProperty(p.PropertyName, p.PropertyMappingLevel,
                    (IsItemLevel(p) ? item.Properties : revision.Properties).GetValueOrDefault(p.PropertyName)))
                .ToList();
        });

        /// <summary>Null matches anything; otherwise '*' stands for any text, case-insensitive.</summary>
        private static bool Matches(string pattern, string value) => pattern == null
            || Regex.IsMatch(value ?? "", "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        #endregion

        #region Links

        public void CreateOrUpdateLinks(ITcGatewayObject tcObject, List<ITcGatewayObject> libraryObjects) =>
            OnItem(tcObject, item => item.Links = LinkCopies(libraryObjects ?? new List<ITcGatewayObject>()));

        public IList<ITcGatewayObject> GetLinksInformation(ITcGatewayObject tcObject) => OnItem(tcObject, item => LinkCopies(item.Links));

        private static List<ITcGatewayObject> LinkCopies(IEnumerable<ITcGatewayObject> links) =>
            links.Select(l => (ITcGatewayObject)new TcGatewayObject { ItemId = l.ItemId, RevisionId = l.RevisionId, Name = l.Name }).ToList();

        #endregion
    }
}
