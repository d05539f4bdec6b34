/*
 * Checks that server items, revisions and versions are created from a project or a global library
 * opened in a TestHost, and checks the pre-checks that guard these steps. Most tests load the
 * business logic for the root, connect, and create an item first, because the revision, version
 * and check commands refer to an existing item. Results are checked on the server's answers and
 * also on the file system: the TcFolder, the temporary directory and the VersionInfo.xml file in
 * the project folder. Pre-checks report a problem as a RecoverableError result whose feedback id
 * names the cause.
 */
using System;
using System.IO;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using Xunit;

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    /// <summary>
    /// Item, revision and version created from a project or a global library.
    /// </summary>
    public class CreationTests
    {
        [Theory]
        [InlineData(VersionedObjectType.Project)]
        [InlineData(VersionedObjectType.Library)]
        public void CreateItemUploadsTheArchiveAndRemovesTheTemporaryOne(VersionedObjectType type)
        {
            using (var host = new TestHost())
            {
                // The GUID suffix makes the name unique, so the temporary-file check below cannot
                // match files left over from another test or run.
                var name = "Create" + type + Guid.NewGuid().ToString("N");
                var root = type == VersionedObjectType.Project ? host.OpenProject(name) : host.OpenLibrary(name);
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);

                var created = TestHost.CreateItem(businessLogic, root, type);

                // A first creation starts at revision A and dataset version 1.
                Assert.Equal("A", created.RevisionId);
                Assert.Equal("1", created.DatasetVersionId);
                Assert.Equal(true, TestHost.Execute(businessLogic, "TcGateway.BL.IsItemExists", new object[] { "ItemId", created.ItemId }).ReturnValue);
                // TcFolder must hold exactly one subfolder, named after the root, so creation
                // leaves a copy there and nothing else.
                Assert.Equal(new[] { name }, Directory.GetDirectories(host.TcFolder).Select(Path.GetFileName));
                // No file named name.* may remain in the temp path, which shows the temporary
                // archive used for the upload was removed.
                Assert.Empty(Directory.GetFiles(Path.GetTempPath(), name + ".*"));
            }
        }

        [Fact]
        public void CreateRevisionAndVersionOfAVersionedProject()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Revised");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var item = TestHost.CreateItem(businessLogic, root);
                var gatewayObject = TestHost.GatewayObject(item.ItemId, item.RevisionId);

                // The RevisionId from GetNextRevisionId is passed to the pre-check, which answers
                // OK for a revision that is still free.
                var next = (IVersionInformation)TestHost.Execute(businessLogic, "TcGateway.BL.GetNextRevisionId", new object[] { "TcGatewayObject", gatewayObject }).ReturnValue;
                var revisionCheck = TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateRevisionCheck", new object[] { "ItemId", item.ItemId, "RevisionId", next.RevisionId, "SourceObjectPath", TestHost.StarterFilePath(root) });
                Assert.Equal(CommandReturnCodes.OK, revisionCheck.ReturnCode);
                // The host sends the creation through its command processor to the responsible target.
                var processor = (ICommandProcessor)TestHost.ContextOf(root).DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor");
                // The root goes into CommandObjects, not Arguments, while TcGatewayObject still
                // names revision A; the result is revision B.
                var revise = processor.CreateCommand("TcGateway.BL.CreateRevision");
                revise.Arguments.Add("TcGatewayObject", gatewayObject);
                revise.CommandObjects.Add(root);
                var revision = processor.Execute(revise);
                Assert.Equal(CommandReturnCodes.OK, revision.ReturnCode);
                Assert.Equal("B", ((IVersionInformation)revision.ReturnValue).RevisionId);
                // SetExpando stores the new revision's information on the root, and the gateway
                // object is then moved to B, so the version steps below work on revision B.
                TestHost.Execute(businessLogic, "TcGateway.BL.SetExpando", new object[] { "VersionInformation", revision.ReturnValue }, root);

                gatewayObject.RevisionId = "B";
                var versionArguments = new object[] { "TcGatewayObject", gatewayObject, "CoreObject", root };
                Assert.Equal(CommandReturnCodes.OK, TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateVersionCheck", versionArguments).ReturnCode);
                // The pre-version operation writes IsModified into VersionInfo.xml, where it reads
                // back as the string "True".
                Assert.Equal(CommandReturnCodes.OK, TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateVersionOperation", versionArguments).ReturnCode);
                Assert.Equal("True", new VersionInfoManager().ReadFromElement(Path.Combine(root.Persistence.ProjectPath, "VersionInfo.xml"), "IsModified"));
                var version = TestHost.Execute(businessLogic, "TcGateway.BL.CreateVersion", new object[] { "TcGatewayObject", gatewayObject }, root);
                Assert.Equal(CommandReturnCodes.OK, version.ReturnCode);
                // The version created on revision B has dataset version 2.
                Assert.Equal("2", ((IVersionInformation)version.ReturnValue).DatasetVersionId);

                // The local copy still records version 1: it is stale now.
                var stale = TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateVersionCheck", versionArguments);
                // A stale copy is not reported as an error: the return code is Undefined and the
                // return value is true.
                Assert.Equal(CommandReturnCodes.Undefined, stale.ReturnCode);
                Assert.Equal(true, stale.ReturnValue);
            }
        }

        [Fact]
        public void CreateItemOfAProjectOutsideAnyTcFolderFailsWithItsOwnError()
        {
            // The folder is created straight under the temp path, outside any TestHost, so no
            // TcFolder contains it; the finally block removes it because no host disposal will.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outside" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // A starter file is written so the folder can be opened as a project.
                File.WriteAllText(Path.Combine(folder, "Outside.ap1"), "starter of Outside");
                var root = WorkingContext.OpenProject(folder);

                // No connect is done, and the ArgumentOutOfRangeException is thrown out of Execute
                // rather than returned in the result.
                Assert.Throws<ArgumentOutOfRangeException>(() => TestHost.Execute(TestHost.LoadBusinessLogic(root), "TcGateway.BL.CreateItem",
                    new object[] { "TcGatewayObject", TestHost.GatewayObject("000001", "A") }, root));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PreCreateItemCheckStopsAtAnExistingItemOrCacheFolderOrLongPath()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Checked");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var existing = TestHost.CreateItem(businessLogic, root);
                // BlAssignItemAndRevision hands out a new item id, not yet used on the server, for
                // the free-item cases below.
                var ids = (System.Collections.Generic.Dictionary<string, string>)TestHost.Execute(businessLogic, "TcGateway.BL.BlAssignItemAndRevision", new object[] { "TeamcenterType", "T4TiaProject" }).ReturnValue;

                // The causes are checked in turn: an existing item id gives ItemAlreadyExists; a
                // free id with a folder of that name under TcFolder gives
                // CreateItemFileExistsFailure; with that folder removed, a cache path made over
                // 260 characters long by 260 'x' characters gives CachePathTooLong.
                Assert.Equal("ItemAlreadyExists", PreCreateItemCheckFeedback(businessLogic, root, existing.ItemId, root.Persistence.ProjectPath));
                Directory.CreateDirectory(Path.Combine(host.TcFolder, ids["ItemId"]));
                Assert.Equal("CreateItemFileExistsFailure", PreCreateItemCheckFeedback(businessLogic, root, ids["ItemId"], root.Persistence.ProjectPath));
                Directory.Delete(Path.Combine(host.TcFolder, ids["ItemId"]));
                Assert.Equal("CachePathTooLong", PreCreateItemCheckFeedback(businessLogic, root, ids["ItemId"], Path.Combine(root.Persistence.ProjectPath, new string('x', 260))));
            }
        }

        [Fact]
        public void PreCreateRevisionCheckStopsAtAnExistingRevisionFolder()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("RevisionChecked");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                // Only a folder for item 000042 and revision B is made under TcFolder, with no
                // connect and no such item, and the check still stops on that folder.
                Directory.CreateDirectory(Path.Combine(host.TcFolder, "000042", "B"));

                var result = TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateRevisionCheck", new object[] { "ItemId", "000042", "RevisionId", "B", "SourceObjectPath", TestHost.StarterFilePath(root) });

                // The same id, RevisionExistsError, appears both as the exception's FeedBackId and
                // as the message id of the result's feedback.
                Assert.Equal(CommandReturnCodes.RecoverableError, result.ReturnCode);
                Assert.Equal("RevisionExistsError", ((TcGatewayRecoverableException)result.Exception).FeedBackId);
                Assert.Equal("RevisionExistsError", result.ReturnFeedback.MessageId);
            }
        }

        [Fact]
        public void VersionInfoFileThatCannotBeWrittenIsAFolderUseError()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("InUse");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                // A directory placed where VersionInfo.xml should be means the file cannot be
                // written; this is reported as FolderUseError, with the project path as the first
                // feedback parameter.
                Directory.CreateDirectory(Path.Combine(root.Persistence.ProjectPath, "VersionInfo.xml"));

                var result = TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateVersionOperation", new object[] { "CoreObject", root });

                Assert.Equal(CommandReturnCodes.RecoverableError, result.ReturnCode);
                Assert.Equal("FolderUseError", result.ReturnFeedback.MessageId);
                Assert.Equal(root.Persistence.ProjectPath, result.ReturnFeedback.Parameters.Values[0]);
            }
        }

        /// <summary>
        /// Runs PreCreateItemCheck for revision A, with the root's starter file as source and the
        /// given cache path. It asserts a RecoverableError and returns the exception's FeedBackId,
        /// so callers compare causes by id.
        /// </summary>
        private static string PreCreateItemCheckFeedback(ICommandTarget businessLogic, ICoreObject root, string itemId, string cachePath)
        {
            var result = TestHost.Execute(businessLogic, "TcGateway.BL.PreCreateItemCheck", new object[] { "ItemId", itemId, "RevisionId", "A",
                "SourceObjectPath", TestHost.StarterFilePath(root), "TcCacheCompletePath", cachePath });
            Assert.Equal(CommandReturnCodes.RecoverableError, result.ReturnCode);
            return ((TcGatewayRecoverableException)result.Exception).FeedBackId;
        }
    }
}
