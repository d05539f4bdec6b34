/*
 * Checks the read-only queries the business logic answers from the server after a connect: folder
 * hierarchy, user projects, id assignment, revision and version numbers, search, mapped
 * properties, types and lists of values. Most tests create one project item first, so lookups have
 * a known item to answer about. Results are cast to the concrete collection or interface types the
 * commands return, so a change of return type fails here as an invalid cast. Search goes through
 * the private SearchParams class, which the search command both reads and fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.CommonServices;
using Siemens.Automation.TcGateway.Basic;
using Xunit;

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    /// <summary>
    /// Server look-ups, search, properties and types after a connect.
    /// </summary>
    public class ServerLookupTests
    {
        [Fact]
        public void LookUpsAnswerFromTheServersConfigurationAndItems()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("LookedUp");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var item = TestHost.CreateItem(businessLogic, root);
                var gatewayObject = new object[] { "TcGatewayObject", TestHost.GatewayObject(item.ItemId, "A") };

                // Without CurrentFolder the hierarchy starts at the home folder; passing its first
                // subfolder returns the Projects folder with its only child, Line A.
                var home = (ITeamcenterFolder)TestHost.Execute(businessLogic, "TcGateway.BL.BlGetFolderHierarchy").ReturnValue;
                var projects = (ITeamcenterFolder)TestHost.Execute(businessLogic, "TcGateway.BL.BlGetFolderHierarchy", new object[] { "CurrentFolder", home.SubFolders[0] }).ReturnValue;
                Assert.Equal(new[] { "Projects", "Libraries" }, home.SubFolders.Select(folder => folder.Name));
                Assert.Equal("Line A", Assert.Single(projects.SubFolders).Name);
                var userProjects = (Dictionary<string, string>)TestHost.Execute(businessLogic, "TcGateway.BL.TeamcenterUserProjects").ReturnValue;
                Assert.Contains("P-100", userProjects.Keys);
                Assert.DoesNotContain("P-200", userProjects.Keys);
                // The assigned id sorts ordinally after the created item's id and does not exist
                // yet, so assignment does not hand out a used id.
                var ids = (Dictionary<string, string>)TestHost.Execute(businessLogic, "TcGateway.BL.BlAssignItemAndRevision", new object[] { "TeamcenterType", "T4TiaProject" }).ReturnValue;
                Assert.True(string.CompareOrdinal(ids["ItemId"], item.ItemId) > 0);
                // For an item at revision A: the next revision is B, the latest version is "1"
                // both inside IVersionInformation and as a plain string from BlGetLatestDatasetId,
                // and the revision information names A.
                Assert.Equal("B", ((IVersionInformation)TestHost.Execute(businessLogic, "TcGateway.BL.GetNextRevisionId", gatewayObject).ReturnValue).RevisionId);
                Assert.Equal("1", ((IVersionInformation)TestHost.Execute(businessLogic, "TcGateway.Bl.BlGetLatestVersionNumber", gatewayObject).ReturnValue).DatasetVersionId);
                Assert.Equal("1", TestHost.Execute(businessLogic, "TcGateway.BL.BlGetLatestDatasetId", gatewayObject).ReturnValue);
                Assert.Equal("A", ((IVersionInformation)TestHost.Execute(businessLogic, "TcGateway.Bl.GetRevisionInformation", gatewayObject).ReturnValue).RevisionId);
                Assert.Equal(true, TestHost.Execute(businessLogic, "TcGateway.BL.IsItemExists", new object[] { "ItemId", item.ItemId }).ReturnValue);
                Assert.Equal(false, TestHost.Execute(businessLogic, "TcGateway.BL.IsItemExists", new object[] { "ItemId", ids["ItemId"] }).ReturnValue);
            }
        }

        [Fact]
        public void AnUnknownItemIsAnAdapterError()
        {
            // No TestHost is used; a connected, unattached business logic is enough, and an
            // unknown item id gives HandledWithError with an AdapterException instead of an
            // exception.
            var businessLogic = (ICommandTarget)new Siemens.Automation.Basics.WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);
            TestHost.Connect(businessLogic);

            var result = TestHost.Execute(businessLogic, "TcGateway.BL.BlGetLatestDatasetId", new object[] { "TcGatewayObject", TestHost.GatewayObject("no-such-item", "A") });

            Assert.Equal(CommandReturnCodes.HandledWithError, result.ReturnCode);
            Assert.IsType<AdapterException>(result.Exception);
        }

        [Fact]
        public void SearchFindsItemsOfTheCachedSubtypesByNameAndListsTheirVersions()
        {
            using (var host = new TestHost())
            {
                // "Searched" has eight letters, so Substring(8, 6) takes the first six GUID
                // characters; for name "Searched0123456789..." the pattern is "searched012345*",
                // in lower case with a trailing wildcard.
                var name = "Searched" + Guid.NewGuid().ToString("N");
                var root = host.OpenProject(name);
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var item = TestHost.CreateItem(businessLogic, root);
                var searchParams = new SearchParams { Type = VersionedObjectType.Project, Name = "searched" + name.Substring(8, 6) + "*" };

                var found = (List<ITcGatewayObject>)TestHost.Execute(businessLogic, "TcGateway.BL.GetSearchResult", new object[] { "SearchParams", searchParams }).ReturnValue;
                Assert.Equal(item.ItemId, Assert.Single(found).ItemId);
                // TeamcenterTypes starts as null and is filled by the search with the project
                // type's subtypes, T4TiaProjectSpecial among them.
                Assert.Contains("T4TiaProjectSpecial", searchParams.TeamcenterTypes);
                // RevisionParam "All" lists every version of the found item; there is one, dataset
                // version 1.
                var details = (List<ITcGatewaySearchObject>)TestHost.Execute(businessLogic, "TcGateway.BL.GetSearchResultDetails", new object[] { "TcGatewayObject", found[0], "RevisionParam", "All" }).ReturnValue;
                Assert.Equal("1", Assert.Single(details).DatasetVersionId);

                // The same full name searched under the Library type finds nothing, so the type
                // restricts the search.
                searchParams = new SearchParams { Type = VersionedObjectType.Library, Name = name };
                Assert.Empty((List<ITcGatewayObject>)TestHost.Execute(businessLogic, "TcGateway.BL.GetSearchResult", new object[] { "SearchParams", searchParams }).ReturnValue);
            }
        }

        [Fact]
        public void PropertiesTypesAndMappedValuesComeFromTheServer()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Described");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                // Item mapping gives t4_Plant then t4_Status, in that order; the revision mapping
                // gives only t4_Status; a subtype with no mapping gives an empty list, not null.
                var mapping = (List<ITcAdditionalProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetMappingProperties", new object[] { "TeamcenterType", "T4TiaProject" }).ReturnValue;
                var revisionMapping = (List<ITcAdditionalProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetRevisionMappingProperties", new object[] { "TeamcenterType", "T4TiaProject" }).ReturnValue;
                Assert.Equal(new[] { "t4_Plant", "t4_Status" }, mapping.Select(property => property.PropertyName));
                Assert.Equal("t4_Status", Assert.Single(revisionMapping).PropertyName);
                Assert.Empty((List<ITcAdditionalProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetMappingProperties", new object[] { "TeamcenterType", "T4TiaProjectSpecial" }).ReturnValue);
                // The dictionary maps each subtype name to its base type, here T4TiaLibraryGlobal
                // to T4TiaLibrary.
                var libraryTypes = (Dictionary<string, string>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetTypeAndSubTypes", new object[] { "Type", VersionedObjectType.Library }).ReturnValue;
                Assert.Equal("T4TiaLibrary", libraryTypes["T4TiaLibraryGlobal"]);
                // t4_Status has a list of values in which "Released" maps to "RL"; asking for
                // t4_Plant, which has none, gives HandledWithError.
                var lov = (ITcPropertyListOfValues)TestHost.Execute(businessLogic, "TcGateway.Bl.FetchLovData", new object[] { "TeamcenterType", "T4TiaProject", "CustomPropertyPropertyName", "t4_Status" }).ReturnValue;
                Assert.Equal("RL", lov.Values["Released"]);
                Assert.Equal(CommandReturnCodes.HandledWithError, TestHost.Execute(businessLogic, "TcGateway.Bl.FetchLovData", new object[] { "TeamcenterType", "T4TiaProject", "CustomPropertyPropertyName", "t4_Plant" }).ReturnCode);

                // Values are set only for the creation and are cleared afterwards, so the values
                // read below must come from the server, not from these objects.
                mapping[0].PropertyValue = "Plant 7";
                mapping[1].PropertyValue = "IW";
                var item = TestHost.CreateItem(businessLogic, root, VersionedObjectType.Project, mapping);
                var itemObject = TestHost.GatewayObject(item.ItemId);
                var revisionObject = TestHost.GatewayObject(item.ItemId, "A");
                mapping.ForEach(property => property.PropertyValue = null);

                // The item object, with no revision, reads only the item-level t4_Plant; the
                // revision object reads only t4_Status, so the object's revision decides which
                // level is read.
                var itemValues = (List<ITcAdditionalProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetValuesOfMappedProperties", new object[] { "TcGatewayObject", itemObject }).ReturnValue;
                var revisionValues = (List<ITcAdditionalProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.GetValuesOfMappedProperties", new object[] { "TcGatewayObject", revisionObject }).ReturnValue;
                Assert.Equal("Plant 7", Assert.Single(itemValues).PropertyValue);
                Assert.Equal("IW", Assert.Single(revisionValues).PropertyValue);
                // Item properties are keyed by server property name, such as item_id; the revision
                // query returns two property sets, Revision then Dataset.
                var itemProperties = (ITcGatewayObjectProperties)TestHost.Execute(businessLogic, "TcGateway.Bl.BlGetItemProperties", new object[] { "TcGatewayObject", itemObject }).ReturnValue;
                Assert.Equal(item.ItemId, itemProperties.Properties["item_id"]);
                var revisionProperties = (List<ITcGatewayObjectProperties>)TestHost.Execute(businessLogic, "TcGateway.Bl.BlGetRevisionAndDatasetObjectProperties", new object[] { "TcGatewayObject", revisionObject }).ReturnValue;
                Assert.Equal(new[] { "Revision", "Dataset" }, revisionProperties.Select(properties => properties.ObjectType));
            }
        }

        /// <summary>
        /// A minimal ITcGatewaySearchParams with settable properties, so the search command can
        /// write TeamcenterTypes back into it.
        /// </summary>
        private class SearchParams : ITcGatewaySearchParams
        {
            public VersionedObjectType Type { get; set; }

            public List<string> TeamcenterTypes { get; set; }

            public string ItemId { get; set; }

            public string Name { get; set; }
        }
    }
}
