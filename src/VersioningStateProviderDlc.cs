/*
 * Supplies property adapters for browsable core objects by property name. "VersioningState" yields
 * a versioning-state adapter, but only for project or global library data.
 * "TcGateway.ExternalIdentificationData.DisplayNameExtension" yields a display-name-extension
 * adapter for any core object. Any other name, or a browsable that is not a core object, gets
 * null.
 */
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    public class VersioningStateProviderDlc : AbstractDlc, IGenericPropertyAdapterProvider
    {


        public IPropertyAdapter GetPropertyAdapter(string propertyName, IBrowsable browsable)
        {
            ICoreObject coreObject = browsable as ICoreObject;
            // The type check runs last, so it is skipped for every other property name and for
            // objects that are not core objects.
            if (coreObject != null && propertyName == "VersioningState" && IsTiaProjectOrLibrary(coreObject))
            {
                return new VersioningStatePropertyAdapter(coreObject);
            }
            if (coreObject != null && propertyName == "TcGateway.ExternalIdentificationData.DisplayNameExtension")
            {
                return new DisplaNameExtensionPropertyAdapter(coreObject);
            }
            return null;
        }

        private bool IsTiaProjectOrLibrary(ICoreObject coreObject)
        {
            // A new utility is created per call and the type string must match one of two names
            // exactly; anything else counts as neither project nor library.
            ICoreObjectUtil coreObjectUtil = new CoreObjectUtil();
            var tiaType = coreObjectUtil.GetTiaType(coreObject);
            if (tiaType == "Siemens.Automation.DomainModel.ProjectData"
                || tiaType == "Siemens.Automation.DomainModel.LibraryData.GlobalLib")
                return true;

            return false;
        }
    }
}
