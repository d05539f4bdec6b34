/*
 * Checks how type versions copied from a global library into a versioned project are recorded as
 * usage data under the project's ExternalIdentificationData root object, and how they become
 * project-to-library links on the server. Each versioned test makes the library and the project
 * into items before any copy. It also loads the bookkeeping DLC into the project's context before
 * copying through that context's LibraryBrowserDlc. Presence of usage data is read by looking up a
 * relation, where null means nothing is recorded.
 */
using System.Collections.Generic;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.Library;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using Xunit;

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    /// <summary>
    /// Library type versions used by a versioned project, recorded and sent to the server.
    /// </summary>
    public class LibraryUsageTests
    {
        /// <summary>
        /// The relation under the identification data that holds the usage data objects;
        /// TryGetLinkedObjects returns null when none remain.
        /// </summary>
        private const string s_UsageRelation = "LibraryTypeVersionUsageDataObjects";

        [Fact]
        public void CopiedTypeVersionsAreLinkedOnceAndDeletingThemDropsTheUsageData()
        {
            using (var host = new TestHost())
            {
                var library = host.OpenLibrary("Used");
                var libraryItem = CreateVersioned(library, VersionedObjectType.Library);
                var project = host.OpenProject("User");
                var projectLogic = TestHost.LoadBusinessLogic(project);
                TestHost.Connect(projectLogic);
                var projectItem = TestHost.CreateItem(projectLogic, project);
                // Only loading the DLC matters here; the returned instance is not kept.
                TestHost.ContextOf(project).DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.BookKeepingManagerDlc");
                var browser = LibraryBrowser(project);
                var first = new VersionObject();
                var second = new VersionObject();
                // Two type versions are copied from the same library.
                browser.CopyTypeVersion(first, library);
                browser.CopyTypeVersion(second, library);

                var projectObject = TestHost.GatewayObject(projectItem.ItemId, projectItem.RevisionId);
                var linked = TestHost.Execute(projectLogic, "TcGateway.BL.BlCreateUpdateProjectLibraryLink", new object[] { "TcGatewayObject", projectObject, "BrowsableObject", project });
                var links = (IList<ITcGatewayObject>)TestHost.Execute(projectLogic, "TcGateway.BL.GetLinkInformation", new object[] { "TcGatewayObject", projectObject }).ReturnValue;

                // Two copies from one library give exactly one link, carrying the library's item
                // id, revision A and the library's name "Used".
                Assert.Single((List<ITcGatewayObject>)linked.ReturnValue);
                var link = Assert.Single(links);
                Assert.Equal(libraryItem.ItemId, link.ItemId);
                Assert.Equal("A", link.RevisionId);
                Assert.Equal("Used", link.Name);

                // Usage data stays while any copied version is left in the project and disappears
                // once the last one is deleted by its Guid.
                browser.DeleteTypeVersion(first.Guid);
                Assert.NotNull(IdentificationData(project).TryGetLinkedObjects(s_UsageRelation, GetLinkedObjectsFlags.FollowCompositions));
                browser.DeleteTypeVersion(second.Guid);
                Assert.Null(IdentificationData(project).TryGetLinkedObjects(s_UsageRelation, GetLinkedObjectsFlags.FollowCompositions));
            }
        }

        [Fact]
        public void CopiesFromAnUnversionedLibraryOrAfterUnsubscriptionAreNotRecorded()
        {
            using (var host = new TestHost())
            {
                var versionedLibrary = host.OpenLibrary("Versioned");
                CreateVersioned(versionedLibrary, VersionedObjectType.Library);
                var project = host.OpenProject("Watched");
                CreateVersioned(project, VersionedObjectType.Project);
                var processor = (ICommandProcessor)TestHost.ContextOf(project).DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor");
                TestHost.ContextOf(project).DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.BookKeepingManagerDlc");
                var browser = LibraryBrowser(project);

                // A library that was never created as an item ("Plain") leaves no usage data when
                // copied from.
                browser.CopyTypeVersion(new VersionObject(), host.OpenLibrary("Plain"));
                Assert.Null(IdentificationData(project).TryGetLinkedObjects(s_UsageRelation, GetLinkedObjectsFlags.FollowCompositions));

                // Attached, hence subscribed, already: one more subscription and one unsubscription.
                processor.Execute(processor.CreateCommand("TcGateway.BL.LibraryEventSubscription"));
                // One unsubscription is enough to stop recording even after two subscriptions, and
                // a later subscription brings recording back; both commands return Success through
                // the processor.
                Assert.Equal(CommandReturnCodes.Success, processor.Execute(processor.CreateCommand("TcGateway.BL.LibraryEventUnSubscription")).ReturnCode);
                browser.CopyTypeVersion(new VersionObject(), versionedLibrary);
                Assert.Null(IdentificationData(project).TryGetLinkedObjects(s_UsageRelation, GetLinkedObjectsFlags.FollowCompositions));

                Assert.Equal(CommandReturnCodes.Success, processor.Execute(processor.CreateCommand("TcGateway.BL.LibraryEventSubscription")).ReturnCode);
                browser.CopyTypeVersion(new VersionObject(), versionedLibrary);
                Assert.NotNull(IdentificationData(project).TryGetLinkedObjects(s_UsageRelation, GetLinkedObjectsFlags.FollowCompositions));
            }
        }

        /// <summary>
        /// Loads the business logic for the root, connects and creates the item of the given type,
        /// then returns its version information.
        /// </summary>
        private static IVersionInformation CreateVersioned(ICoreObject root, VersionedObjectType type)
        {
            var businessLogic = TestHost.LoadBusinessLogic(root);
            TestHost.Connect(businessLogic);
            return TestHost.CreateItem(businessLogic, root, type);
        }

        private static LibraryBrowserDlc LibraryBrowser(ICoreObject project)
        {
            // Loads the library browser from the project's context by its full type name; all
            // copies and deletes go through it.
            return (LibraryBrowserDlc)TestHost.ContextOf(project).DlcManager.Load("Siemens.Automation.CommonServices.Library.LibraryBrowserDlc");
        }

        private static ICoreObject IdentificationData(ICoreObject root)
        {
            // Returns the ExternalIdentificationData root object from the project's persistence,
            // where the usage data relation is looked up.
            return root.Persistence.RootObjects.GetObject("ExternalIdentificationData", true);
        }
    }
}
