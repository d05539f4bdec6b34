/*
 * Declares a cache of mapping properties and of type-to-subtype maps. Its methods fill each cache
 * for all types and read cached mapping properties per gateway type, as a whole or for revisions
 * or items. They also read subtypes per versioned object type, fetch list-of-values data and clear
 * each cache.
 */
using System.Collections.Generic;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface ITcPropertiesCacheManager
    {
        void CacheMappingPropertiesForAllTypes();

        void CacheSubTypesForAllVersioningObjectTypes();

        List<ITcAdditionalProperties> GetCachedMappingProperties(string gatewayType);

        Dictionary<string, string> GetCachedTypeAndSubTypes(VersionedObjectType versioningObjectType);

        ITcPropertyListOfValues FetchLovData(string teamcenterObjectType, string propertyName);

        List<ITcAdditionalProperties> GetCachedRevisionMappingProperties(string gatewayType);

        List<ITcAdditionalProperties> GetCachedItemMappingProperties(string gatewayType);

        void ClearCachedMappingPropertiesForAllTypes();

        void ClearCachedSubTypes();
    }
}
