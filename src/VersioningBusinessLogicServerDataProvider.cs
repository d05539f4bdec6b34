/*
 * Implements the server data queries by forwarding almost every call unchanged to the gateway
 * adapter given at construction. Folder hierarchy, projects, item and revision ids, next revision,
 * latest version, search details, object properties, type maps, mapping properties, list-of-values
 * data and revision information all come straight from the adapter. GetSearchResult is the
 * exception: it validates its parameters and widens the requested type list with the cached types
 * and subtypes of the search type before the adapter runs the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class VersioningBusinessLogicServerDataProvider : IServerDataProvider
    {
        /// <summary>
        /// Stored without a null check, so a missing adapter only surfaces when a query is first
        /// made.
        /// </summary>
        private IGatewayAdapter m_TcGatewayAdapter;
        public VersioningBusinessLogicServerDataProvider(IGatewayAdapter tcGatewayAdapter)
        {
            this.m_TcGatewayAdapter = tcGatewayAdapter;
        }

        public ITeamcenterFolder GetTeamCenterFolderHierarchy(ITeamcenterFolder currentFolder)
        {
            return m_TcGatewayAdapter.GetTeamCenterFolderHierarchy(currentFolder);
        }

        public Dictionary<string, string> GetProjects()
        {
            return m_TcGatewayAdapter.GetProjects();
        }

        public Dictionary<string, string> GetItemIdAndRevisionId(string tcType)
        {
            return m_TcGatewayAdapter.GetItemIdAndRevisionId(tcType);
        }

        public IVersionInformation GetNextRevisionId(ITcGatewayObject tcGatewayObject)
        {
            return m_TcGatewayAdapter.GetNextRevisionId(tcGatewayObject);
        }

        public IVersionInformation GetLatestVersionNumber(ITcGatewayObject tcGatewayObject)
        {
            return m_TcGatewayAdapter.GetLatestVersionNumber(tcGatewayObject);
        }

        /// <summary>
        /// Adds each cached Teamcenter type and subtype of the search type that the caller's list
        /// lacks before searching, so the passed parameters are changed in place.
        /// </summary>
        public List<ITcGatewayObject> GetSearchResult(ITcGatewaySearchParams searchParams)
        {
            // A null parameter object is rejected before the cache or adapter is touched.
            if (searchParams == null)
            {
                throw new ArgumentNullException("searchParams");
            }
            // A null type list is replaced by an empty one, so AddRange below always has a list to
            // extend; the caller's object keeps this new list.
            if (searchParams.TeamcenterTypes == null)
            {
                searchParams.TeamcenterTypes = new List<string>();
            }
            // Only types not yet in the list are appended, so reusing the parameters adds no duplicates.
            searchParams.TeamcenterTypes.AddRange(TcPropertiesCacheManager.GetInstance(this).GetCachedTypeAndSubTypes(searchParams.Type).Keys.Except(searchParams.TeamcenterTypes).ToList());
            // Example: with TeamcenterTypes holding "A" and cached keys "A" and "B", only "B" is
            // added. ToList fixes the missing types before the compared list grows, and the
            // adapter then searches with "A" and "B".
            return m_TcGatewayAdapter.GetSearchResult(searchParams);
        }

        public List<ITcGatewaySearchObject> GetSearchResultDetails(ITcGatewayObject itemTcGatewayObject, string revisionParam)
        {
            return m_TcGatewayAdapter.GetSearchResultDetails(itemTcGatewayObject, revisionParam);
        }

        public ITcGatewayObjectProperties GetItemObjectProperties(ITcGatewayObject itemTcGatewayObject)
        {
            return m_TcGatewayAdapter.GetItemObjectProperties(itemTcGatewayObject);
        }

        public List<ITcGatewayObjectProperties> GetRevisionAndDatasetObjectProperties(ITcGatewayObject itemTcGatewayObject)
        {
            return m_TcGatewayAdapter.GetRevisionAndDatasetObjectProperties(itemTcGatewayObject);
        }

        /// <summary>
        /// Unlike GetSearchResult, this reads types and subtypes from the adapter each time rather
        /// than from the cache.
        /// </summary>
        public Dictionary<string, string> GetTypeAndSubtypes(string type)
        {
            return m_TcGatewayAdapter.GetTypeAndSubtypes(type);
        }

        public Dictionary<string, List<ITcAdditionalProperties>> GetMappingPropertiesForAllTypes()
        {
            return m_TcGatewayAdapter.GetMappingPropertiesForAllTypes();
        }
        public ITcPropertyListOfValues FetchLovData(string teamcenterObjectType, string propertyName)
        {
            return m_TcGatewayAdapter.FetchLovData(teamcenterObjectType, propertyName);
        }

        public List<ITcAdditionalProperties> GetValuesOfMappedProperties(ITcGatewayObject tcObject)
        {
            return m_TcGatewayAdapter.GetValuesOfMappedProperties(tcObject);
        }

        public IVersionInformation GetRevisionInformation(ITcGatewayObject tcGatewayObject)
        {
            return m_TcGatewayAdapter.GetRevisionInformation(tcGatewayObject);
        }
    }
}
