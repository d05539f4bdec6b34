/*
 * Keeps a record, inside the external system object handler's type-usage map, of type versions
 * copied from libraries whose root object carries a non-empty ItemId expando attribute, and reads
 * that record back as a list of used library details. Library service events drive the writes: a
 * copied version is stored under its Guid as an ItemId, revision and display name array, and a
 * deleted version is removed, with all usage data dropped once the map is empty. Handlers are
 * attached on DoAttach, removed on DoDetach, and can also be toggled through two command IDs
 * handled by the ICommandTarget members. Dependent services are loaded from the DLC manager on
 * first use and cached in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.Library;
using Siemens.Automation.CommonServices.Library.Events;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class BookKeepingManagerDlc : AbstractDlc, IBookKeepingManager, ICommandTarget
    {
        #region fields

        /// <summary>
        /// Loaded once by SubscribeToLibraryServiceEvents; it stays null if that load fails, and
        /// UnsubscribeFromLibraryServiceEvents then returns without doing anything.
        /// </summary>
        private ILibraryServiceEvents m_LibraryServiceEvents;
        private ILibraryBrowser m_LibraryBrowser;
        private IExternalSystemObjectHandler m_ExternalSystemObjectHandler;
        /// <summary>
        /// Exists only between DoAttach and DoDetach; IsTcAware and GetCopiedLibraryDetails
        /// dereference it, so they work only while the DLC is attached.
        /// </summary>
        private ICoreObjectUtil m_CoreObjectUtil;

        #endregion

        #region properties

        private IExternalSystemObjectHandler ExternalSystemObjectHandler
        {
            // The handler is loaded and cached on first access; if the load yields null or another
            // type, the field stays null and the next access tries again, while callers use the
            // result without a null check.
            get { return m_ExternalSystemObjectHandler = m_ExternalSystemObjectHandler ?? this.WorkingContext.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.ExternalSystemObjectHandlerDlc") as IExternalSystemObjectHandler; }
        }

        #endregion
        #region methods
        /// <summary>
        /// Each map key is a Guid string and each value is a string array laid out as ItemId,
        /// Revision, DisplayName, the same order OnLibraryVersionCopied writes. The result is an
        /// empty list when there is no identification data or no map.
        /// </summary>
        IEnumerable<IUsedLibraryDetails> IBookKeepingManager.GetUsedTcLibraryDetails()
        {
            List<IUsedLibraryDetails> entries = new List<IUsedLibraryDetails>();
            // The library browser is only needed here, so it is loaded on the first call rather
            // than at attach time.
            if (this.m_LibraryBrowser == null)
            {
                this.m_LibraryBrowser = this.WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.Library.LibraryBrowserDlc") as ILibraryBrowser;
            }

            ICoreObject externalIdentificationData = this.ExternalSystemObjectHandler.ExternalIdentificationData;
            if (externalIdentificationData != null)
            {
                CoreMap typeUsageMap = this.ExternalSystemObjectHandler.GetTypeUsageMap(externalIdentificationData, false);
                if (typeUsageMap != null)
                {
                    foreach (System.Collections.DictionaryEntry entry in typeUsageMap)
                    {
                        IVersionObject version;
                        // new Guid throws FormatException if a key is not in Guid form. An entry
                        // is skipped when the browser does not know the version, the version has
                        // no instances in the project, or it is a hidden type.
                        if (this.m_LibraryBrowser.TryGetVersionByGuid(new Guid(entry.Key.ToString()), out version) && version.HasInstancesInProject()
                                && !HiddenTypesHelper.IsHiddenType(version))
                        {
                            CoreArrayString coreArrayString = entry.Value as CoreArrayString;
                            IUsedLibraryDetails libraryDetails = new UsedLibraryDetails
                            {
                                ItemId = coreArrayString[0],
                                Revision = coreArrayString[1],
                                DisplayName = coreArrayString[2]
                            };
                            // List.Contains compares through UsedLibraryDetails equality, so
                            // whether two versions with the same ItemId, revision and name
                            // collapse into one entry depends on how that type defines Equals.
                            if (!entries.Contains(libraryDetails))
                            {
                                entries.Add(libraryDetails);
                            }
                        }
                    }
                }
            }

            return entries;
        }
        /// <summary>
        /// Claims only the subscribe and unsubscribe command IDs; any other command is left to
        /// other targets.
        /// </summary>
        public bool IsResponsible(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (command.CommandID == "TcGateway.BL.LibraryEventSubscription" || command.CommandID == "TcGateway.BL.LibraryEventUnSubscription")
            {
                return true;
            }

            return false;
        }

        public bool UpdateCommandUI(ICommand command, ICommandUIUpdate updateUi)
        {
            return true;
        }

        public CommandResult Execute(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // ReturnCode starts at the enum's default value, and a command matching neither ID is
            // returned with that value unchanged.
            CommandResult result = new CommandResult() { ReturnCode = default(CommandReturnCodes) };

            if (command.CommandID == "TcGateway.BL.LibraryEventSubscription")
            {
                this.SubscribeToLibraryServiceEvents();
                result.ReturnCode = CommandReturnCodes.Success;
            }

            if (command.CommandID == "TcGateway.BL.LibraryEventUnSubscription")
            {
                this.UnsubscribeFromLibraryServiceEvents();
                result.ReturnCode = CommandReturnCodes.Success;
            }

            return result;
        }

        public TargetUndoBehavior GetUndoBehavior(ICommand command)
        {
            return TargetUndoBehavior.NoUndo;
        }

        public string CreateMacro(ICommand command)
        {
            return null;
        }

        /// <summary>
        /// Returns empty strings for a null command and the placeholder text "NONE" for every other
        /// command.
        /// </summary>
        public void GetDescription(ICommand command, out MultiLanguageString simpleDescription, out MultiLanguageString detailedDescription, out MultiLanguageString tooltipText)
        {
            if (command == null)
            {
                simpleDescription = MultiLanguageString.Empty;
                detailedDescription = MultiLanguageString.Empty;
                tooltipText = MultiLanguageString.Empty;
                return;
            }

            simpleDescription = new MultiLanguageString("NONE");
            detailedDescription = new MultiLanguageString("NONE");
            tooltipText = new MultiLanguageString("NONE");
        }

        public void UnsubscribeFromLibraryServiceEvents()
        {
            if (this.m_LibraryServiceEvents == null)
            {
                return;
            }

            this.m_LibraryServiceEvents.TypeVersionCopied -= this.OnLibraryVersionCopied;
            this.m_LibraryServiceEvents.TypeVersionDeleted -= this.OnLibraryVersionDeleted;
        }
        /// <summary>
        /// The utility must exist before subscribing, because SubscribeToLibraryServiceEvents calls
        /// IsTcAware, which uses m_CoreObjectUtil.
        /// </summary>
        protected override bool DoAttach()
        {
            this.m_CoreObjectUtil = new CoreObjectUtil();
            this.SubscribeToLibraryServiceEvents();
            return base.DoAttach();
        }

        /// <summary>
        /// Handlers are removed before the utility is cleared, so a late copy event cannot reach
        /// GetCopiedLibraryDetails with a null m_CoreObjectUtil.
        /// </summary>
        protected override void DoDetach()
        {
            this.UnsubscribeFromLibraryServiceEvents();
            this.m_CoreObjectUtil = null;
            base.DoDetach();
        }

        /// <summary>
        /// Returns null when the ItemId attribute is empty. If only RevisionId is empty, Revision
        /// is left unset; for example, ItemId "A" with an empty RevisionId gives details with
        /// ItemId "A" and the default Revision.
        /// </summary>
        private IUsedLibraryDetails GetCopiedLibraryDetails(ICoreObject libraryCoreObject)
        {
            IUsedLibraryDetails result = null;
            string itemId = this.m_CoreObjectUtil.GetExpandoAttributeValue(libraryCoreObject, "ItemId");
            string revisionId = this.m_CoreObjectUtil.GetExpandoAttributeValue(libraryCoreObject, "RevisionId");
            if (!String.IsNullOrEmpty(itemId))
            {
                result = new UsedLibraryDetails { ItemId = itemId };

                if (!String.IsNullOrEmpty(revisionId))
                {
                    result.Revision = revisionId;
                }
            }

            return result;
        }

        /// <summary>
        /// True exactly when the object's ItemId expando attribute is non-empty.
        /// </summary>
        private bool IsTcAware(ICoreObject coreObject)
        {
            if (!string.IsNullOrEmpty(this.m_CoreObjectUtil.GetExpandoAttributeValue(coreObject, "ItemId")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The root object is the project context root by default, or the library context root when
        /// WorkingContext.Scope is "Library". Handlers are attached only when that root has an
        /// ItemId; otherwise nothing is added, and handlers attached earlier are not removed.
        /// </summary>
        private void SubscribeToLibraryServiceEvents()
        {
            if (this.m_LibraryServiceEvents == null)
            {
                this.m_LibraryServiceEvents = this.WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.Library.Events.LibraryServiceEvents")
                    as ILibraryServiceEvents;

                if (this.m_LibraryServiceEvents == null)
                {
                    return;
                }
            }

            // Unlike the events service, the context handler is loaded again on every call instead
            // of being cached.
            var coreContextHandler = this.WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.CoreContextHandler") as ICoreContextHandler;
            if (coreContextHandler == null)
            {
                return;
            }

            ICoreObject environmentRootObject = coreContextHandler.CorePersistence?.ProjectContext?.EnvironmentRootObject;
            if (this.WorkingContext.Scope == "Library")
            {
                environmentRootObject = coreContextHandler.CorePersistence?.LibraryContext?.EnvironmentRootObject;
            }

            if (this.IsTcAware(environmentRootObject))
            {
                // Removing before adding keeps a second call on an aware root from adding the
                // handlers twice.
                this.m_LibraryServiceEvents.TypeVersionCopied -= this.OnLibraryVersionCopied;
                this.m_LibraryServiceEvents.TypeVersionDeleted -= this.OnLibraryVersionDeleted;
                this.m_LibraryServiceEvents.TypeVersionCopied += this.OnLibraryVersionCopied;
                this.m_LibraryServiceEvents.TypeVersionDeleted += this.OnLibraryVersionDeleted;
            }
        }

        private void OnLibraryVersionCopied(object sender, TypeVersionCopiedEventArgs e)
        {
            if (e.SourcePersistence.ProjectContext.EnvironmentRootObject != null)
            {
                //skip for project type
                return;
            }

            // Details come from the source library's root object. A root without an ItemId
            // produces null, and nothing is recorded for that copy.
            var usedTcLibraryDetails = this.GetCopiedLibraryDetails(e.SourcePersistence.LibraryContext.EnvironmentRootObject);
            var displayName = new CoreObjectUtil().GetDisplayName((IBrowsable)e.SourcePersistence.LibraryContext.EnvironmentRootObject);
            if (usedTcLibraryDetails != null)
            {
                // The element order must match the indices 0, 1 and 2 read back in
                // GetUsedTcLibraryDetails.
                CoreArray coreArray = new CoreArrayString(new string[] { usedTcLibraryDetails.ItemId, usedTcLibraryDetails.Revision, displayName });
                this.ExternalSystemObjectHandler.AddTypeVersion(e.VersionObject.Guid, coreArray);
            }
        }

        private void OnLibraryVersionDeleted(object sender, TypeVersionDeletedEventArgs e)
        {
            // After removal, the usage data is cleared only when the map exists and has zero
            // entries. A null map makes the ?. comparison false, which leaves the data in place.
            this.ExternalSystemObjectHandler.RemoveTypeVersion(e.DeletedVersionGuid);
            var typeUsageMap = this.ExternalSystemObjectHandler.GetTypeUsageMap(this.ExternalSystemObjectHandler.ExternalIdentificationData, false);
            if (typeUsageMap?.Count == 0)
            {
                this.ExternalSystemObjectHandler.RemoveLibraryTypeVersionUsageData();
            }
        }
        #endregion
    }
}
