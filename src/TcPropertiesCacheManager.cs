using Siemens.Automation.TcGateway.Basic;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Siemens.Automation.TcGateway.BusinessLogic
{
    /// <summary>
    /// Manages the cache managemnet of data which fetced from Teamcenter server
    /// 
    /// </summary>
    internal class TcPropertiesCacheManager : ITcPropertiesCacheManager, IDisposable
    {
        // <summary>
        // Server Data Provider
        // </summary>
        private readonly IServerDataProvider m_ServerDataProvider;

        // <summary>
        // Stores properties for all type exposed by Teamcenter.
        // </summary>
        private Dictionary<string, List<ITcAdditionalProperties>> m_MappingPropertiesForAllTypes;

        // <summary>
        // Stores istances of all sub types and their type.
        // </summary>
        private Dictionary<VersionedObjectType, Dictionary<string, string>> m_TypeAndSubTypes;

        // <summary>
        // CacheManager instance for caching all datas fetching from Teamcenter server
        // </summary>
        private static ITcPropertiesCacheManager m_CacheManager;

        #region Constructor
        /// <summary>
        /// Constructor of TcPropertiesCacheManager
        /// </summary>
        /// <param name="serverDataProvider"></param>
        private TcPropertiesCacheManager(IServerDataProvider serverDataProvider)
        {
            m_ServerDataProvider = serverDataProvider;
        }

        /// <summary>
        /// Gets singleton instance of TcPropertiesCacheManager.
        /// </summary>
        internal static ITcPropertiesCacheManager GetInstance(IServerDataProvider serverDataProvider)
        {
            // The first provider passed in wins; later calls ignore their argument and return the
            // existing instance. The null check is not locked, so two threads arriving together
            // can each construct one.
            if (m_CacheManager == null)
            {
                m_CacheManager = new TcPropertiesCacheManager(serverDataProvider);
            }
            return m_CacheManager;
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// Cache Mapping Properties for all type
        /// </summary>
        public void CacheMappingPropertiesForAllTypes()
        {
            m_MappingPropertiesForAllTypes = m_ServerDataProvider.GetMappingPropertiesForAllTypes();
        }

        /// <summary>
        /// Caches all sub types for versioning object
        /// </summary>
        public void CacheSubTypesForAllVersioningObjectTypes()
        {
            // Creates instance of m_TypeAndSubTypes.
            m_TypeAndSubTypes = new Dictionary<VersionedObjectType, Dictionary<string, string>>();
            // Cashes all the subtypes to the cache.
            foreach (VersionedObjectType versionedObjectType in Enum.GetValues(typeof(VersionedObjectType)))
            {
                // Every enum value other than Project is looked up as a library subtype, so a new
                // enum member would silently receive the library subtypes.
                m_TypeAndSubTypes.Add(versionedObjectType, m_ServerDataProvider.GetTypeAndSubtypes(versionedObjectType == VersionedObjectType.Project ? "T4TiaProject" : "T4TiaLibrary"));
            }
        }

        /// <summary>
        /// Get properties for a specified gateway type from cache.
        /// </summary>
        /// <param name="gatewayType">Item type as string</param>
        public List<ITcAdditionalProperties> GetCachedMappingProperties(string gatewayType)
        {
            // Before CacheMappingPropertiesForAllTypes has run, every lookup returns null rather
            // than an empty list, and callers must treat null as "not cached".
            if (null == m_MappingPropertiesForAllTypes) {
                return null;
            }
            // Get additional properties based on gateway type.
            return m_MappingPropertiesForAllTypes.ContainsKey(gatewayType)
                ? m_MappingPropertiesForAllTypes[gatewayType]
                : null;
        }

        /// <summary>
        /// Gets revision additional properteis from cache.
        /// </summary>
        /// <param name="gatewayType">Gateway type as string</param>
        /// <returns>TcProperty Object.</returns>
        public List<ITcAdditionalProperties> GetCachedRevisionMappingProperties(string gatewayType)
        {
            // Only Revision and InfoRevision levels are kept; Item and InfoItem entries are
            // dropped. As in the item variant, a null list gives null and null entries are skipped.
            if (null == m_MappingPropertiesForAllTypes)
            {
                return null;
            }

            // Get additional properties based on gateway type.
            return m_MappingPropertiesForAllTypes.ContainsKey(gatewayType)
                ? m_MappingPropertiesForAllTypes[gatewayType]
                    ?.Where(additionalProperty => additionalProperty != null &&
                                    (additionalProperty.PropertyMappingLevel == TcPropertyMappingLevel.Revision ||
                                    additionalProperty.PropertyMappingLevel == TcPropertyMappingLevel.InfoRevision)).ToList()
                : null;
        }

        /// <summary>
        /// Gets item additional properteis from cache.
        /// </summary>
        /// <param name="gatewayType">Gateway type as string</param>
        /// <returns>TcProperty Object.</returns>
        public List<ITcAdditionalProperties> GetCachedItemMappingProperties(string gatewayType)
        {
            if (null == m_MappingPropertiesForAllTypes)
            {
                return null;
            }

            // Get additional properties based on gateway type.
            if (m_MappingPropertiesForAllTypes.ContainsKey(gatewayType))
            {
                // A key can map to a null list from the server data, which is passed back as null
                // instead of failing in the filter below.
                List<ITcAdditionalProperties> tcAdditionalProperties = m_MappingPropertiesForAllTypes[gatewayType];
                if (tcAdditionalProperties == null)
                {
                    return null;
                }
                
                // Null entries are skipped and only Item and InfoItem levels are kept, so a type
                // with only revision properties yields an empty list, not null.
                var mappedProperties =
                    tcAdditionalProperties
                        .Where(
                            additionalProperty => additionalProperty != null &&
                            (additionalProperty.PropertyMappingLevel == TcPropertyMappingLevel.Item
                                                         || additionalProperty.PropertyMappingLevel == TcPropertyMappingLevel.InfoItem))
                        .ToList();
                return mappedProperties;

            }
            else
                return null;
        }

        /// <summary>
        /// Get sub types for the specified version object type.
        /// </summary>
        /// <param name="versioningObjectType">Versioning object type i.e., project or library</param>
        /// <returns>Dictionary having versioning objects sub type and its type</returns>
        public Dictionary<string, string> GetCachedTypeAndSubTypes(VersionedObjectType versioningObjectType)
        {
            // Throws if CacheSubTypesForAllVersioningObjectTypes has not run or the cache was
            // cleared, since the indexer does not tolerate a missing key or null dictionary.
            return m_TypeAndSubTypes[versioningObjectType];
        }

        /// <summary>
        ///  List of values(display and internal value).
        /// </summary>
        /// <param name="teamcenterObjectType">Teamcenter object type</param>
        /// <param name="propertyName">Internal name of the property</param>
        /// <returns>List of values(display and internal value)</returns>
        public ITcPropertyListOfValues FetchLovData(string teamcenterObjectType, string propertyName)
        {
            // Not cached: every call goes to the server.
            return m_ServerDataProvider.FetchLovData(teamcenterObjectType, propertyName);
        }

        /// <summary>
        /// Clears the data cached for cache properties for all the type.
        /// </summary>
        public void ClearCachedMappingPropertiesForAllTypes()
        {
            // Clearing leaves an empty dictionary, so later lookups return null for every type
            // rather than the "not cached" path.
            m_MappingPropertiesForAllTypes?.Clear();
        }

        /// <summary>
        /// Clears the cached SubTypes.
        /// </summary>
        public void ClearCachedSubTypes()
        {
            m_TypeAndSubTypes?.Clear();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only the cached data is cleared; the static singleton keeps this instance, so
            // GetInstance still returns it after Dispose.
            ClearCachedMappingPropertiesForAllTypes();
            ClearCachedSubTypes();
        }
        #endregion
    }
}
