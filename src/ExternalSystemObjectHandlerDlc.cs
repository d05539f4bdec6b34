/*
 * Keeps a persistent map from type-version GUID strings to external system identifiers inside the
 * project or library that the working context's scope selects. The map lives in an attribute set
 * on a usage-data object, which is linked under a root object stored as
 * "ExternalIdentificationData". GetCurrentPersistence picks the persistence that every lookup and
 * creation uses. AddTypeVersion creates the root object and its usage-data object when they are
 * missing, while RemoveTypeVersion does nothing when the root object is absent. GetTypeUsageMap
 * caches the attribute set in m_TypeUsageAttributeSet, and the add and remove paths call it just
 * before they write the changed map back through that cached set.
 */
using System;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.ObjectFrame.Meta;
using Siemens.Automation.CommonServices.ReleaseManagement;
using Siemens.Automation.TcGateway.Basic;
using Siemens.Automation.TcGateway.Model;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
	internal class ExternalSystemObjectHandlerDlc : AbstractDlc, IExternalSystemObjectHandler
	{
		/// <summary>
		/// Looked up again on every read from the root objects of the current persistence, and null
		/// when nothing is stored under that key. Assignments are ignored, so callers see a created
		/// object only through this lookup.
		/// </summary>
		public ICoreObject ExternalIdentificationData 
        {
            get
            {
                ICoreObject externalIdentificationData = null;

                ICorePersistence persistence = GetCurrentPersistence();

                if (IsExternalIdentifcationDataExists(persistence))
                {
                    externalIdentificationData = persistence.RootObjects.GetObject("ExternalIdentificationData",false);
                }
                
                 return externalIdentificationData;
            }

            set {  }
        }

        /// <summary>
        /// Attribute set resolved by the latest GetTypeUsageMap call. AddTypeVersion and
        /// RemoveTypeVersion assign the edited map back through it, so GetTypeUsageMap must have
        /// run for the same root object before each such write.
        /// </summary>
        private ITypeUsageAttributeset m_TypeUsageAttributeSet;

        /// <summary>
        /// Service name and package identity that LinkToOptionalPackageContainer uses to load the
        /// container service and to request the optional package container by meta name and
        /// version.
        /// </summary>
        private const string s_DlcPackageContainerService = "Siemens.Automation.CommonServices.ReleaseManagement.PackageContainerService";
        private const string s_OptionalPcMetaName = "Siemens.Automation.TcGateway.V14.0.0.0.Optional.MetaPackage";
        private const string s_OptionalPcVersion = "2.0.0.0.0";

        /// <summary>
        /// Returns null for a null root object. It also returns null when no usage-data object is
        /// linked and createTypeVersionUsageData is false; with true, a missing usage-data object
        /// is created first. In every non-null case the resolved attribute set replaces the cached
        /// one, even when that set is null.
        /// </summary>
        public CoreMap GetTypeUsageMap(ICoreObject externalIdentificationData, bool createTypeVersionUsageData)
        {
            if (externalIdentificationData == null)
            {
                return null;
            }
            m_TypeUsageAttributeSet = RetrieveTypeUsageAttributeset(externalIdentificationData, createTypeVersionUsageData);

            return m_TypeUsageAttributeSet?.TypeUsageMap;
        }
                
        /// <summary>
        /// Creates a non-transient environment object, registers it as a root object, and then
        /// links it to the optional package container. Passing true also creates the usage-data
        /// child through the new object's context.
        /// </summary>
        public ICoreObject CreateExternalIdentifcationData(bool createLibraryTypeVersionUsageDataObject)
        {
            ICorePersistence persistence = GetCurrentPersistence();

            ICoreObject externalIdentificationDataCreated = null;
            IObjectTypeInfo objectType = persistence.Meta.GetObjectType(ExternalIdentifcationData.TypeId);
            ICreateParams creationParams = new CreateParams();
            creationParams.Transient = false;

            externalIdentificationDataCreated = persistence.CreateEnvironmentObject(objectType, creationParams);

            // Registering under this key is what IsExternalIdentifcationDataExists and the
            // property getter look for; without it the new object would never be found again.
            persistence.RootObjects.Add("ExternalIdentificationData", externalIdentificationDataCreated);

            LinkToOptionalPackageContainer(externalIdentificationDataCreated);

            if (createLibraryTypeVersionUsageDataObject)
            {
                objectType = persistence.Meta.GetObjectType(LibraryTypeVersionUsageData.TypeId);
                externalIdentificationDataCreated.Context.CreateInstance(objectType, externalIdentificationDataCreated);
            }
            ExternalIdentificationData = externalIdentificationDataCreated;
            // The returned value comes from the getter's root-object lookup, not from the local
            // variable.
            return ExternalIdentificationData;
        }
        
        /// <summary>
        /// Deletes only the first linked usage-data object. Returns without change when there is no
        /// root object or no linked collection.
        /// </summary>
        public void RemoveLibraryTypeVersionUsageData()
        {
            ICoreObjectCollection coll = ExternalIdentificationData?.TryGetLinkedObjects("LibraryTypeVersionUsageDataObjects", GetLinkedObjectsFlags.FollowAggregations | GetLinkedObjectsFlags.FollowCompositions);

            if (coll == null)
            {
                return;
            }
            coll[0].Delete();
        }

        /// <summary>
        /// Example: adding a GUID with id 42 when no root object exists first runs
        /// CreateExternalIdentifcationData(true). It then fetches the map, adds the GUID's
        /// hyphenated 36-character string as key with 42 as value, and assigns the map back to the
        /// attribute set so the change is stored.
        /// </summary>
        public void AddTypeVersion(Guid guid, object externalSystemId)
        {
            if (string.IsNullOrEmpty(guid.ToString()) || externalSystemId == null)
            {
                return;
            }

            if (ExternalIdentificationData == null)
            {
                CreateExternalIdentifcationData(true);
            }
            // True makes GetTypeUsageMap create the usage-data object if the root object exists
            // without one.
            CoreMap typeUsageMap = GetTypeUsageMap(ExternalIdentificationData, true);
            typeUsageMap.Add(guid.ToString(), externalSystemId);

            m_TypeUsageAttributeSet.TypeUsageMap = typeUsageMap;
        }

        /// <summary>
        /// Does nothing when no root object exists, when no usage-data object is linked (false
        /// keeps one from being created), or when the GUID's string key is not in the map.
        /// </summary>
        public void RemoveTypeVersion(Guid guid)
        {
            if (string.IsNullOrEmpty(guid.ToString()))
            {
                return;
            }

            if (!IsExternalIdentifcationDataExists(GetCurrentPersistence()))
            {
                return;
            }

            CoreMap typeUsageMap = GetTypeUsageMap(ExternalIdentificationData, false);

            if (typeUsageMap != null && typeUsageMap.Contains(guid.ToString()))
            {
                typeUsageMap.Remove(guid.ToString());
                m_TypeUsageAttributeSet.TypeUsageMap = typeUsageMap;
            }
        }

        private ICoreObject CreateLibraryTypeVersionUsageDataObject(ICoreObject externalIdentificationDataObject)
        {
            // Takes the type from the metadata of the current persistence and creates the instance
            // in the root object's own context, passing the root object to CreateInstance.
            IObjectTypeInfo objectType = GetCurrentPersistence()?.Meta.GetObjectType(LibraryTypeVersionUsageData.TypeId);
            return externalIdentificationDataObject.Context.CreateInstance(objectType, externalIdentificationDataObject);
        }

        /// <summary>
        /// Linking is best effort: a missing support service on the object, an unloadable container
        /// service or an unknown container each end the method without linking.
        /// </summary>
        private void LinkToOptionalPackageContainer(ICoreObject externalIdentificationData)
        {
            if (externalIdentificationData == null)
            {
                return;
            }

            // If EID points to OPC then that is sufficient to ensure that the  
            // Library can be used on Client without the need to have the Gateway OPC
            IPackageContainerSupport packageContainerSupport = externalIdentificationData.GetService(typeof(IPackageContainerSupport)) as IPackageContainerSupport;
            if (packageContainerSupport == null)
            {
                return;
            }

            IPackageContainerService packageContainerService = WorkingContext.DlcManager.Load(s_DlcPackageContainerService) as IPackageContainerService;
            if (packageContainerService == null)
            {
                return;
            }

            IPackageContainer packageContainer = packageContainerService.GetPackageContainer(s_OptionalPcMetaName, new PackageVersion(s_OptionalPcVersion));
            if (packageContainer == null)
            {
                return;
            }

            packageContainerSupport.Add(packageContainer);
        }
        /// <summary>
        /// Resolves the persistence for the working context's scope: "Project" gives the project
        /// context and "Library" the library context. Any other scope, or a context handler that
        /// cannot be loaded, yields null.
        /// </summary>
        private ICorePersistence GetCurrentPersistence()
        {
            ICoreContextHandler coreContextHandler = WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.CoreContextHandler") as ICoreContextHandler;
            if (coreContextHandler == null)
            {
                return null;
            }
            
            if (WorkingContext.Scope == "Project")
            {
                return coreContextHandler.CorePersistence.ProjectContext.Persistence;
            }
            else if (WorkingContext.Scope == "Library")
            {
                return coreContextHandler.CorePersistence.LibraryContext.Persistence;
            }
            return null;
        }

        private bool IsExternalIdentifcationDataExists(ICorePersistence corePersistence)
        {
            return (corePersistence.RootObjects.GetObject("ExternalIdentificationData", false) != null);
        }

        /// <summary>
        /// An existing linked collection takes precedence, and its first element is used. A new
        /// usage-data object is created only when the collection is missing and creation was
        /// requested; when neither applies the result is null.
        /// </summary>
        private ITypeUsageAttributeset RetrieveTypeUsageAttributeset(ICoreObject tcRootObject, bool createTypeVersionUsageData)
        {
            ICoreObject libraryTypeVersionUsageDataObject = null;

            ICoreObjectCollection libraryTypeVersionUsageDataCollection = tcRootObject.TryGetLinkedObjects("LibraryTypeVersionUsageDataObjects", GetLinkedObjectsFlags.FollowAggregations | GetLinkedObjectsFlags.FollowCompositions);

            if (libraryTypeVersionUsageDataCollection == null && createTypeVersionUsageData)
            {
                libraryTypeVersionUsageDataObject = CreateLibraryTypeVersionUsageDataObject(tcRootObject);
            }
            else if (libraryTypeVersionUsageDataCollection != null)
            {
                libraryTypeVersionUsageDataObject = libraryTypeVersionUsageDataCollection[0];
            }

            if (libraryTypeVersionUsageDataObject != null)
            {
                return (ITypeUsageAttributeset)libraryTypeVersionUsageDataObject.GetAttributeSet(typeof(ITypeUsageAttributeset));
            }
            return null;
        }

    }
}
