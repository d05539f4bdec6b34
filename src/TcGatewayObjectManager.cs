/*
 * Implements the business-logic object operations mostly by forwarding them to the gateway adapter
 * given at construction. FetchObject adds a null guard. CreateUpdateProjectLibraryLinks first
 * turns the project's used libraries into gateway objects, using a bookkeeping manager loaded
 * through the project's working context. It then hands them to the adapter to create or update
 * links and returns that same list. A private helper picks an archive strategy from an object's
 * type.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.ModelBasic;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    class TcGatewayObjectManager : IBusinessLogicObjectManager
    {
        /// <summary>
        /// Every public member delegates to this adapter; it is stored without a null check, so a
        /// null adapter fails only on the first call.
        /// </summary>
        private IGatewayAdapter m_TcGatewayAdapter;
        public TcGatewayObjectManager(IGatewayAdapter gatewayAdapter)
        {
            m_TcGatewayAdapter = gatewayAdapter;
        }


        #region IBusinessLogicObjectManager Members
        /// <summary>
        /// A null object returns null without calling the adapter; any other object goes straight
        /// to it.
        /// </summary>
        public IVersionInformation FetchObject(ITcGatewayObject versionObject)
        {
            if (versionObject == null)
            {
                return null;
            }
            return m_TcGatewayAdapter.FetchObject(versionObject);
        }

        /// <summary>
        /// The list returned is the same instance passed to CreateOrUpdateLinks, so the caller sees
        /// exactly the links that were sent.
        /// </summary>
        public List<ITcGatewayObject> CreateUpdateProjectLibraryLinks(ITcGatewayObject projectGatewayObject, IBrowsable projectBrowsableObject)
        {
            List<ITcGatewayObject> tcGatewayObjectsLibraryLinks = GetUsedLibraries(projectBrowsableObject);
            m_TcGatewayAdapter.CreateOrUpdateLinks(projectGatewayObject, tcGatewayObjectsLibraryLinks);
            return tcGatewayObjectsLibraryLinks;
        }

        public IList<ITcGatewayObject> GetLinksInformation(ITcGatewayObject projectObject)
        {
            return m_TcGatewayAdapter.GetLinksInformation(projectObject);
        }

        public IVersionInformation GetRevisionsInformation(ITcGatewayObject projectObject)
        {
            return m_TcGatewayAdapter.GetRevisionInformation(projectObject);
        }

        public bool IsItemExists(string itemId)
        {
            return m_TcGatewayAdapter.IsItemExists(itemId);
        }
        #endregion

        #region private Methods

        /// <summary>
        /// Requires sourceBrowsable to be an ICoreObject whose service lookup yields an
        /// IWorkingContextProvider; the cast throws InvalidCastException otherwise.
        /// </summary>
        private List<ITcGatewayObject> GetUsedLibraries(IBrowsable sourceBrowsable)
        {
            List<ITcGatewayObject> libraryObjects = new List<ITcGatewayObject>();
            // The bookkeeping manager is loaded through the working context's DlcManager under a
            // fixed name and cast with "as", so it is null if the loaded object does not implement
            // IBookKeepingManager.
            IBookKeepingManager bookKeepingManager = (((ICoreObject)sourceBrowsable).GetService(typeof(IWorkingContextProvider)) as IWorkingContextProvider)
              .WorkingContext.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.BookKeepingManagerDlc") as IBookKeepingManager;
            IEnumerable<IUsedLibraryDetails> usedLibrariesData = bookKeepingManager.GetUsedTcLibraryDetails();

            // Each used library becomes one new gateway object. ItemId, revision and display name
            // are copied as they are, and an empty sequence gives an empty list.
            foreach (IUsedLibraryDetails libraryData in usedLibrariesData)
            {
                ITcGatewayObject gatewayObject = new TcGatewayObject();
                gatewayObject.ItemId = libraryData.ItemId;
                gatewayObject.RevisionId = libraryData.Revision;
                gatewayObject.Name = libraryData.DisplayName;
                libraryObjects.Add(gatewayObject);
            }
            return libraryObjects;
        }

        /// <summary>
        /// Starts from the project strategy and switches only when the type is LibraryType, so
        /// every other versioned object type archives as a project.
        /// </summary>
        private IVersionedObjectArchiveStratergy SetArchiveStratergy(ITcGatewayObject itemObject)
        {
            IVersionedObjectArchiveStratergy archiveStrategy = new ProjectArchiveStrategy();
            if (itemObject.Type == VersionedObjectType.LibraryType)
            {
                archiveStrategy = new LibraryArchiveStrategy();
            }
            return archiveStrategy;
        }
        #endregion
    }
}
