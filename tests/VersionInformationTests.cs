/*
 * Checks that version information written onto a project by the business logic's SetExpando
 * command is read back through property adapters from a separate provider DLC. Each test opens its
 * own TestHost and disposes it, so the cache folder is removed afterwards. It also connects and
 * puts a project under version control with CreateItem before asking the provider for adapters.
 */
using System.Collections.Generic;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.TcGateway.Basic;
using Xunit;

namespace Siemens.Automation.TcGateway.BusinessLogic.Tests
{
    /// <summary>
    /// Version information written onto projects and read back through the property adapters.
    /// </summary>
    public class VersionInformationTests
    {
        private const string s_ProviderDlc = "Siemens.Automation.TcGateway.BusinessLogic.VersioningStateProviderDlc";
        /// <summary>
        /// This name is used both to request the adapter and as the PropertyName the adapter
        /// reports when it raises PropertyChanged.
        /// </summary>
        private const string s_DisplayNameExtension = "TcGateway.ExternalIdentificationData.DisplayNameExtension";

        [Fact]
        public void SetExpandoIsReadByBothAdaptersWhichRaisePropertyChangedOnTheNextOne()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Expando");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                // CreateItem already runs SetExpando on the root, so both adapters have values
                // before any handler is attached.
                var item = TestHost.CreateItem(businessLogic, root);
                var provider = (IGenericPropertyAdapterProvider)TestHost.ContextOf(root).DlcManager.Load(s_ProviderDlc);
                var state = provider.GetPropertyAdapter("VersioningState", root);
                var displayNameExtension = provider.GetPropertyAdapter(s_DisplayNameExtension, root);
                Assert.Equal(item.VersioningState, state.PropertyValue);
                Assert.Equal(item.ItemId + "/A", displayNameExtension.PropertyValue);
                var changed = new List<string>();
                // Handlers are attached only after the first reads, so the list records just the
                // notifications caused by the second SetExpando.
                state.PropertyChanged += (sender, e) => changed.Add(((IPropertyAdapter)sender).PropertyName);
                displayNameExtension.PropertyChanged += (sender, e) => changed.Add(((IPropertyAdapter)sender).PropertyName);

                var checkedOut = TestHost.GatewayObject(item.ItemId, item.RevisionId);
                TestHost.Execute(businessLogic, "TcGateway.BL.CheckOut", new object[] { "TcGatewayObject", checkedOut });
                var latest = TestHost.Execute(businessLogic, "TcGateway.Bl.BlGetLatestVersionNumber", new object[] { "TcGatewayObject", checkedOut }).ReturnValue;
                // Checking out changes the versioning state, so writing the latest version
                // information gives the adapters a different value to report.
                TestHost.Execute(businessLogic, "TcGateway.BL.SetExpando", new object[] { "VersionInformation", latest }, root);

                // Both adapters must fire once each, with VersioningState before the display name
                // extension.
                Assert.Equal(new[] { "VersioningState", s_DisplayNameExtension }, changed);
                Assert.Equal(((IVersionInformation)latest).VersioningState, state.PropertyValue);
                // Together with the line above, this shows the adapter returns the new state
                // rather than a cached one.
                Assert.NotEqual(item.VersioningState, state.PropertyValue);
            }
        }

        [Fact]
        public void VersioningStateIsOfferedOnlyForProjectsAndGlobalLibraries()
        {
            using (var host = new TestHost())
            {
                var root = host.OpenProject("Identified");
                var businessLogic = TestHost.LoadBusinessLogic(root);
                TestHost.Connect(businessLogic);
                var item = TestHost.CreateItem(businessLogic, root);
                TestHost.Execute(businessLogic, "TcGateway.BL.SetExpando", new object[] { "VersionInformation", item }, root);
                var identificationData = root.Persistence.RootObjects.GetObject("ExternalIdentificationData", false);
                var provider = (IGenericPropertyAdapterProvider)TestHost.ContextOf(root).DlcManager.Load(s_ProviderDlc);

                // SetExpando is expected to leave the project with a single root object, the
                // identification data read above.
                Assert.Equal(1, root.Persistence.RootObjects.Count);
                Assert.Null(provider.GetPropertyAdapter("VersioningState", identificationData));
                Assert.NotNull(provider.GetPropertyAdapter(s_DisplayNameExtension, identificationData));
                // A global library gets a VersioningState adapter even though it was never put
                // under version control.
                Assert.NotNull(provider.GetPropertyAdapter("VersioningState", host.OpenLibrary("Global")));
            }
        }
    }
}
