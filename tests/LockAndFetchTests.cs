/*
 * Checks locking between two logged-in users and fetching a version into a local folder. The lock
 * tests pair the business logic loaded for a TestHost project with a second instance in a new,
 * unattached context logged in as engineer2. Each user's check-out is visible to the other, so
 * both work against one server state. The fetch tests create an item, fetch it into a download
 * folder under CacheLocation, and unzip it into a destination inside the revision folder under
 * TcFolder.
 */
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using Xunit;

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    /// <summary>
    /// Check-out and check-in between two users; fetch and unzip of a version.
    /// </summary>
    public class LockAndFetchTests
    {
        [Fact]
        public void CheckOutByOneUserIsSeenByTheOtherUntilCheckInOrCancel()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Locked");
                var first = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(first);
                var item = TestHost.CreateItem(first, root);
                // The second user needs no project of its own; logging in with other credentials
                // is enough to work on the same item.
                var second = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);
                TestHost.Connect(second, "engineer2", "secret2");
                var lockArguments = new object[] { "TcGatewayObject", TestHost.GatewayObject(item.ItemId, item.RevisionId) };

                Assert.Equal(CommandReturnCodes.Handled, TestHost.Execute(first, "TcGateway.BL.CheckOut", lockArguments).ReturnCode);
                // The lock query takes an object that carries only the item id, with no revision.
                Assert.Equal(true, ((IBusinessLogicLockManager)first).IsCheckOutByCurrentLoggedInUser(TestHost.GatewayObject(item.ItemId)).ReturnValue);
                Assert.Equal(false, ((IBusinessLogicLockManager)second).IsCheckOutByCurrentLoggedInUser(TestHost.GatewayObject(item.ItemId)).ReturnValue);
                // For the lock holder the open validation returns false. For the other user it is
                // HandledWithError with an AdapterException, and that user's own check-out fails
                // the same way.
                Assert.Equal(false, TestHost.Execute(first, "TcGateway.BL.BlValidateOpenObjectLockManager", lockArguments).ReturnValue);
                var taken = TestHost.Execute(second, "TcGateway.BL.BlValidateOpenObjectLockManager", lockArguments);
                Assert.Equal(CommandReturnCodes.HandledWithError, taken.ReturnCode);
                Assert.IsType<AdapterException>(taken.Exception);
                Assert.Equal(CommandReturnCodes.HandledWithError, TestHost.Execute(second, "TcGateway.BL.CheckOut", lockArguments).ReturnCode);

                // After the check-in the second user can check out; the first user's AutoCheckIn
                // then fails because the lock is no longer its own, and the second user's cancel
                // releases the lock.
                Assert.Equal(CommandReturnCodes.Handled, TestHost.Execute(first, "TcGateway.BL.CheckIn", lockArguments).ReturnCode);
                Assert.Equal(CommandReturnCodes.Handled, TestHost.Execute(second, "TcGateway.BL.CheckOut", lockArguments).ReturnCode);
                Assert.Equal(CommandReturnCodes.HandledWithError, TestHost.Execute(first, "TcGateway.BL.AutoCheckIn", lockArguments).ReturnCode);
                Assert.Equal(CommandReturnCodes.Handled, TestHost.Execute(second, "TcGateway.BL.BlCancelCheckOut", lockArguments).ReturnCode);
                Assert.Equal(false, ((IBusinessLogicLockManager)second).IsCheckOutByCurrentLoggedInUser(TestHost.GatewayObject(item.ItemId)).ReturnValue);
            }
        }

        [Fact]
        public void CheckOutPrerequisitesHoldOnlyForAnUnmodifiedUpToDateObject()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Prepared");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var item = TestHost.CreateItem(businessLogic, root);
                var gatewayObject = TestHost.GatewayObject(item.ItemId, item.RevisionId);
                var arguments = new object[] { "TcGatewayObject", gatewayObject, "CoreObject", root };

                // Prerequisites hold right after creation and fail in three cases, each set up
                // alone: another user holds the lock, the persistence is marked modified, and a
                // newer version exists. The lock is cancelled and IsModified is reset before the
                // next case, so each false has a single cause.
                Assert.Equal(true, TestHost.Execute(businessLogic, "TcGateway.BL.BlValidateCheckOutPreRequisites", arguments).ReturnValue);
                var other = (ICommandTarget)new WorkingContext("Project").DlcManager.Load(TestHost.BusinessLogicDlc);
                TestHost.Connect(other, "engineer2", "secret2");
                TestHost.Execute(other, "TcGateway.BL.CheckOut", new object[] { "TcGatewayObject", gatewayObject });
                Assert.Equal(false, TestHost.Execute(businessLogic, "TcGateway.BL.BlValidateCheckOutPreRequisites", arguments).ReturnValue);
                TestHost.Execute(other, "TcGateway.BL.BlCancelCheckOut", new object[] { "TcGatewayObject", gatewayObject });
                ((CorePersistence)root.Persistence).IsModified = true;
                Assert.Equal(false, TestHost.Execute(businessLogic, "TcGateway.BL.BlValidateCheckOutPreRequisites", arguments).ReturnValue);
                ((CorePersistence)root.Persistence).IsModified = false;
                // A new version is created on the server while the local root stays the same, so
                // the object is no longer up to date.
                TestHost.Execute(businessLogic, "TcGateway.BL.CreateVersion", new object[] { "TcGatewayObject", gatewayObject }, root);
                Assert.Equal(false, TestHost.Execute(businessLogic, "TcGateway.BL.BlValidateCheckOutPreRequisites", arguments).ReturnValue);
            }
        }

        [Theory]
        [InlineData(VersionedObjectType.Project, true)]
        [InlineData(VersionedObjectType.Project, false)]
        [InlineData(VersionedObjectType.Library, true)]
        [InlineData(VersionedObjectType.Library, false)]
        public void FetchedVersionUnzipsIntoTheRevisionFolder(VersionedObjectType type, bool destinationExists)
        {
            using (var host = new TestHost())
            {
                var root = type == VersionedObjectType.Project ? host.OpenProject("Fetched") : host.OpenLibrary("Fetched");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var item = TestHost.CreateItem(businessLogic, root, type);
                var revisionFolder = Path.Combine(host.TcFolder, item.ItemId, item.RevisionId);
                var gatewayObject = TestHost.GatewayObject(item.ItemId, item.RevisionId, type);
                // ArchiveFilePath names the folder Fetch downloads into; the unzip later reads the
                // archive there by the file name Fetch returned.
                gatewayObject.ArchiveFilePath = Path.Combine(host.CacheLocation, "Download");

                var fetched = (IVersionInformation)TestHost.Execute(businessLogic, "TcGateway.BL.Fetch", new object[] { "TcGatewayObject", gatewayObject }).ReturnValue;
                // The revision folder is created here, and the destination "Fetched" lies beneath
                // it.
                var destination = Path.Combine(Directory.CreateDirectory(revisionFolder).FullName, "Fetched");
                if (destinationExists)
                {
                    Directory.CreateDirectory(destination);
                }
                var unzipped = TestHost.Execute(businessLogic, "TcGateway.BL.BlUnzipArchivedVersion", new object[] { "TcGatewayObject", gatewayObject,
                    "ArchivedFileNameWithExtn", fetched.ArchivedFileName, "UnzipDestinationPath", destination });

                Assert.Equal(CommandReturnCodes.Success, unzipped.ReturnCode);
                // The destination holds Content.txt and a copy of the root's starter file whose
                // text matches the original.
                Assert.Equal("content of Fetched", File.ReadAllText(Path.Combine(destination, "Content.txt")));
                Assert.Equal(File.ReadAllText(TestHost.StarterFilePath(root)), File.ReadAllText(Path.Combine(destination, Path.GetFileName(TestHost.StarterFilePath(root)))));
            }
        }

        [Fact]
        public void UnzipOfAnUnsupportedArchiveFails()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Unsupported");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                var gatewayObject = TestHost.GatewayObject("000001", "A");
                // No connect is done; the archive folder is CacheLocation itself, where a plain
                // text file named with .zip is written.
                gatewayObject.ArchiveFilePath = host.CacheLocation;
                File.WriteAllText(Path.Combine(host.CacheLocation, "Unsupported.zip"), "not an archive of the host");

                var result = TestHost.Execute(businessLogic, "TcGateway.BL.BlUnzipArchivedVersion", new object[] { "TcGatewayObject", gatewayObject,
                    "ArchivedFileNameWithExtn", "Unsupported.zip", "UnzipDestinationPath", Path.Combine(host.CacheLocation, "Target") });

                // The text file named .zip is rejected with Failure and
                // UnsupportedArchivedFileExtension as the feedback, not thrown.
                Assert.Equal(CommandReturnCodes.Failure, result.ReturnCode);
                Assert.Equal("UnsupportedArchivedFileExtension", result.ReturnFeedback.MessageId);
            }
        }
    }
}
