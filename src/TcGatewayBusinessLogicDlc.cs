/*
 * Serves as the command target and business-logic facade for a repository gateway. Execute maps
 * string command IDs onto private handlers that call a gateway adapter and report back through a
 * CommandResult. The adapter is created lazily from the working context on first use, and the
 * connection handler, object manager and server data provider are each built around that same
 * cached adapter instance. Connect fills a properties cache with sub-types and mapping properties,
 * and Disconnect clears it, so the cache-backed commands reflect the current session. Most
 * handlers turn an AdapterException into a HandledWithError result carrying the exception rather
 * than letting it escape, while item, revision and version creation run inside a progress scope
 * and are delegated to creators from a factory.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ProgressService;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.ObjectFrame.Meta;
using Siemens.Automation.TcGateway.Basic;
using System.Security;


namespace Siemens.Automation.TcGateway.BusinessLogic
{
    /// <summary>
    /// One object implements all of these interfaces, and several members are explicit
    /// implementations. The command handlers below reach those members by casting this to the
    /// interface, so a command and a direct interface call go through the same code.
    /// </summary>
    class TcGatewayBusinessLogicDlc : AbstractDlc, ICommandTarget, ITcGatewayBusinessLogic, IBusinessLogicConnectionHandler, IBusinessLogicObjectManager, IGatewayLockManager, IBusinessLogicLockManager
    {
        /// <summary>
        /// Each collaborator field below starts null and is filled the first time its matching
        /// property is read, after which that same instance is reused. Reading the field directly
        /// gives null until the property has been read at least once.
        /// </summary>
        private RepositoryAdapterProvider m_RepositoryAdapterProvider;
        private ITcGatewayMetaInfo m_TcGatewayMetaInfo;
        private IGatewayAdapter m_GatewayAdapter;
        private IServerDataProvider m_ServerDataProvider;
        private IBusinessLogicObjectManager m_GatewayObjectManager;
        private ITcGatewayCreatorFactory m_CreatorFactory;
        /// <summary>
        /// These two fields have no lazy property; SetVersionInformationToExpando and
        /// ValidateCheckOutPreRequisites create them on demand with a null check before using them.
        /// </summary>
        private IVersionInfoManager m_VersionInfoManager;
        private ICoreObjectUtil m_CoreObjectUtil;
        private IBusinessLogicConnectionHandler m_GatewayBusinessLogicConnection;
        private IArchiveManager m_ArchiveManager;
        private ITcGatewayCommonUtils m_TcGatewayCommonUtils;
        private IProgressService m_ProgressService;
        private IServiceProviderHelperWrapper m_ServiceProviderHelperWrapper;
        private ITcPropertiesCacheManager m_PropertiesCacheManager;

        private IServiceProviderHelperWrapper ServiceProviderHelperWrapper
        {
            get
            {
                // This is read only by the SetExpando command, to resolve the first command object
                // to an ICoreObject.
                return m_ServiceProviderHelperWrapper ?? (m_ServiceProviderHelperWrapper = new ServiceProviderHelperWrapper());
            }
        }

        private IProgressService ProgressService
        {
            get
            {
                // Resolved from WorkingContext the first time a creation handler opens a progress
                // scope; later reads return the cached service.
                return m_ProgressService ?? (m_ProgressService = ProgressServiceAccess.GetFromWorkingContext(WorkingContext));
            }
        }

        private ITcGatewayCreatorFactory CreatorFactory
        {
            get
            {
                return m_CreatorFactory ?? (m_CreatorFactory = new TcGatewayCreatorFactory());
            }
        }

        private IRepositoryAdapterProvider RepositoryAdapterProvider
        {
            get
            {
                // This uses an explicit null check instead of the ?? form used by the other
                // properties, but the effect is the same: the provider is created once and then
                // reused.
                if(null == m_RepositoryAdapterProvider)
                {
                    m_RepositoryAdapterProvider = new RepositoryAdapterProvider();
                }
                return m_RepositoryAdapterProvider;
            }
        }

        private ITcGatewayMetaInfo TcGatewayMetaInfo
        {
            get
            {
                // The path string selects which adapter entry the meta info describes. The
                // GetConnectionString command builds a separate instance from the same string
                // instead of reusing this one.
                return m_TcGatewayMetaInfo ?? (m_TcGatewayMetaInfo = new TcGatewayMetaInfo(@"TcGateway\AdapterDlc"));
            }
        }

        private IGatewayAdapter GatewayAdapter
        {
            get
            {
                if(null == m_GatewayAdapter)
                {
                    // The adapter comes from the provider together with the meta info and the
                    // working context. ServerDataProvider, GatewayObjectManager and
                    // GatewayBusinessLogicConnection are all constructed from this property, so
                    // they share one adapter and whatever session state it holds.
                    m_GatewayAdapter = RepositoryAdapterProvider.GetRepositoryAdapterInstance(TcGatewayMetaInfo, WorkingContext);
                }
                return m_GatewayAdapter;
            }
        }

        private IServerDataProvider ServerDataProvider
        {
            get
            {
                // Wraps the shared adapter; most read-only queries (folders, projects, search,
                // properties, revision IDs) go through this provider.
                return m_ServerDataProvider ?? (m_ServerDataProvider = new VersioningBusinessLogicServerDataProvider(GatewayAdapter));
            }
        }

        private IBusinessLogicObjectManager GatewayObjectManager
        {
            get
            {
                // Wraps the shared adapter for fetch, link and item-existence operations exposed
                // through IBusinessLogicObjectManager.
                return m_GatewayObjectManager ?? (m_GatewayObjectManager = new TcGatewayObjectManager(GatewayAdapter));
            }
        }

        private IArchiveManager ArchiveManager
        {
            get
            {
                // Loaded from the DLC manager by type name and cast with as. If the loaded object
                // is not an IArchiveManager, the field stays null and the load is attempted again
                // on the next read.
                return m_ArchiveManager ?? (m_ArchiveManager = this.WorkingContext.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.VersioningArchiveManager") as IArchiveManager);
            }
        }

        private ITcGatewayCommonUtils TcGatewayCommonUtils
        {
            get
            {
                return m_TcGatewayCommonUtils ?? (m_TcGatewayCommonUtils = new TcGatewayCommonUtils());
            }
        }

        private ITcPropertiesCacheManager PropertiesCacheManager
        {
            get
            {
                // Obtained through GetInstance with the server data provider it reads from. This
                // cache holds the sub-types and mapping properties that Connect fills and
                // Disconnect clears.
                return m_PropertiesCacheManager ?? (m_PropertiesCacheManager = TcPropertiesCacheManager.GetInstance(ServerDataProvider));
            }
        }

        private IBusinessLogicConnectionHandler GatewayBusinessLogicConnection
        {
            get
            {
                // Connect, Disconnect, IsConnected, the UTF-8 query and ConnectionCredentials all
                // delegate to this handler, which uses the shared adapter.
                return m_GatewayBusinessLogicConnection ?? (m_GatewayBusinessLogicConnection = new TcGatewayBusinessLogicConnection(GatewayAdapter));
            }
        }

        #region ICommandTarget メンバーの実装
        string ICommandTarget.CreateMacro(ICommand command)
        {
            // Commands on this target produce no macro text.
            return null;
        }

        CommandResult ICommandTarget.Execute(ICommand command)
        {
            // The result starts as Unhandled, so a null command or an ID that matches no case is
            // returned with that code and no value.
            var returnCommandResult = new CommandResult() { ReturnCode = CommandReturnCodes.Unhandled };
            if (command == null)
            {
                return returnCommandResult;
            }

            // The switch compares IDs exactly and case-sensitively, so the "BL" and "Bl" prefixes
            // used below are distinct and must match the caller's string precisely.
            switch(command.CommandID)
            {
                case "TcGateway.BL.GetConnectionString":
                    // The returned value is the active UI DLC name looked up for this meta info,
                    // not a connection string built from parameters.
                    ITcGatewayMetaInfo tcGatewayMetaInfo = new TcGatewayMetaInfo(@"TcGateway\AdapterDlc");
                    returnCommandResult.ReturnValue = GetTcGatewayAdapterUIDlcTypeName(tcGatewayMetaInfo);
                    returnCommandResult.ReturnCode = CommandReturnCodes.Handled;
                    break;

                case "TcGateway.BL.BlConnectPreCheck":
                    // Returns true when the pre-connection check passes; on an adapter failure it
                    // returns false with the exception attached.
                    returnCommandResult = PreCheckConnectToRepository(returnCommandResult);
                    break;

                case "TcGateway.BL.Connect":
                    returnCommandResult = ConnectToRepository(command, returnCommandResult);
                    break;

                case "TcGateway.BL.Disconnect":
                    returnCommandResult = Disconnect(returnCommandResult);
                    break;

                case "TcGateway.BL.BlGetFolderHierarchy":
                    // The folder argument is optional. When the arguments are absent, empty or
                    // hold no CurrentFolder entry, null is passed, and the hierarchy query runs
                    // without a starting folder.
                    ITeamcenterFolder currentFolder = null;
                    if (command.Arguments != null && command.Arguments.HasKeys
                        && command.Arguments["CurrentFolder"] != null)
                    {
                        currentFolder = command.Arguments["CurrentFolder"] as ITeamcenterFolder;
                    }
                    returnCommandResult = GetFolderHierarchy(returnCommandResult, currentFolder);
                    break;

                case "TcGateway.BL.TeamcenterUserProjects":
                    returnCommandResult = GetProjects(returnCommandResult);
                    break;

                case "TcGateway.BL.BlAssignItemAndRevision":
                    // A direct string cast is used, so a non-string value in TeamcenterType throws
                    // instead of becoming null.
                    var tcUserSelectedType = (string)command.Arguments["TeamcenterType"];
                    returnCommandResult = GetItemIdAndRevisionId(returnCommandResult, tcUserSelectedType);
                    break;

                case "TcGateway.BL.SetExpando":
                    // The first command object is resolved to its ICoreObject service, and the
                    // version information comes from the arguments; the handler reports success
                    // even when no external handler can be loaded.
                    returnCommandResult = SetVersionInformationToExpando(ServiceProviderHelperWrapper.AccessService<ICoreObject>(command.CommandObjects[0]), command.Arguments["VersionInformation"] as IVersionInformation, returnCommandResult);
                    break;

                case "TcGateway.BL.CreateItem":
                    // The creation cases return the creator's own result, so the prepared
                    // Unhandled result is discarded.
                    returnCommandResult = CreateItem(command);
                    break;

                case "TcGateway.BL.CreateVersion":
                    returnCommandResult = CreateVersion(command);
                    break;

                case "TcGateway.BL.CheckOut":
                    // Checks out the object and returns the adapter's updated object as the value.
                    returnCommandResult = CheckOut(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.CreateRevision":
                    returnCommandResult = CreateRevision(command);
                    break;

                case "TcGateway.BL.GetNextRevisionId":
                    // Asks the server data provider for the next revision ID of the given object.
                    returnCommandResult = GetNextRevisionId(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.BlValidateCheckOutPreRequisites":
                    // Combines the lock state, local modification flags and dataset version
                    // comparison into one boolean; see ValidateCheckOutPreRequisites.
                    returnCommandResult = ValidateCheckOutPreRequisites(command.Arguments["TcGatewayObject"] as ITcGatewayObject, command.Arguments["CoreObject"] as ICoreObject, returnCommandResult);
                    break;

                case "TcGateway.BL.BlValidateOpenObjectLockManager":
                    returnCommandResult = ValidateOpenObjectLockManager(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.BlGetLatestDatasetId":
                    // Only the DatasetVersionId of the latest version information is returned, not
                    // the whole object.
                    returnCommandResult = GetLatestDatasetId(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.CheckIn":
                    returnCommandResult = CheckIn(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                // AutoCheckIn runs exactly the same check-in path as CheckIn.
                case "TcGateway.BL.AutoCheckIn":
                    returnCommandResult = CheckIn(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.Fetch":
                    // Fetch returns the version information the object manager produces for the
                    // object.
                    returnCommandResult = Fetch(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.BlUnzipArchivedVersion":
                    var tcGatewayObject = command.Arguments["TcGatewayObject"] as ITcGatewayObject;
                    // The file name is joined to the object's archive folder; for example
                    // "C:\arch" and "v1.zip" give "C:\arch\v1.zip". If the name is itself a rooted
                    // path, Path.Combine returns that path and ignores the folder.
                    var archivedFileWithExtn = command.Arguments["ArchivedFileNameWithExtn"].ToString();
                    var archivedFile = Path.Combine(tcGatewayObject.ArchiveFilePath, archivedFileWithExtn);
                    var destinationPath = command.Arguments["UnzipDestinationPath"] as String;
                    // The object's Type is passed along with the archive path, and the archive
                    // manager fills and returns the command result.
                    returnCommandResult = ArchiveManager.Unzip(archivedFile, destinationPath, returnCommandResult, tcGatewayObject.Type);
                    break;

                case "TcGateway.BL.BlCancelCheckOut":
                    returnCommandResult = CancelCheckOut(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;
                case "TcGateway.BL.GetSearchResult":
                    // The search parameters are passed through as given, so a missing or
                    // wrong-typed argument reaches the provider as null.
                    returnCommandResult = GetSearchResult(returnCommandResult, command.Arguments["SearchParams"] as ITcGatewaySearchParams);
                    break;

                case "TcGateway.BL.GetSearchResultDetails":
                    // RevisionParam is converted with ToString, so a missing entry throws before
                    // the search runs.
                    returnCommandResult = GetSearchResultDetails(returnCommandResult, command.Arguments["TcGatewayObject"] as ITcGatewayObject, command.Arguments["RevisionParam"].ToString());
                    break;

                case "TcGateway.Bl.BlGetLatestVersionNumber":
                    returnCommandResult = GetLatestVersionNumber(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.Bl.BlGetItemProperties":
                    returnCommandResult = GetItemProperties(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.Bl.BlGetRevisionAndDatasetObjectProperties":
                    returnCommandResult = GetRevisionAndDatasetObjectProperties(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.BlCreateUpdateProjectLibraryLink":
                    returnCommandResult = CreateUpdateProjectLibraryLinks(command.Arguments["TcGatewayObject"] as ITcGatewayObject, command.Arguments["BrowsableObject"] as IBrowsable, returnCommandResult);
                    break;

                case "TcGateway.BL.GetLinkInformation":
                    returnCommandResult = GetLinkInformation(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;

                case "TcGateway.BL.IsItemExists":
                    returnCommandResult = IsItemExists(command.Arguments["ItemId"].ToString(), returnCommandResult);
                    break;

                case "TcGateway.Bl.GetTypeAndSubTypes":
                    // The argument is unboxed straight to VersionedObjectType and read from the
                    // cache, with no adapter exception handling.
                    returnCommandResult = GetTypeAndSubTypes((VersionedObjectType)command.Arguments["Type"]);
                    break;

                case "TcGateway.Bl.FetchLovData":
                    // Both strings are cast directly, and the list-of-values lookup goes through
                    // the properties cache.
                    returnCommandResult = FetchLovData((string)command.Arguments["TeamcenterType"],
                        (string)command.Arguments["CustomPropertyPropertyName"]);
                    break;
                // Both IDs share one handler, which checks the command ID to choose revision or
                // item mapping properties.
                case "TcGateway.Bl.GetMappingProperties":
                case "TcGateway.Bl.GetRevisionMappingProperties":
                    returnCommandResult = GetMappingAttributes(command);
                    break;
                case "TcGateway.Bl.GetValuesOfMappedProperties":
                    // The handler builds its own result, and its cached mapping properties replace
                    // whatever AdditionalProperties the object already held.
                    returnCommandResult = GetValuesOfMappedProperties(command.Arguments["TcGatewayObject"] as ITcGatewayObject);
                    break;
                case "TcGateway.BL.PreCreateItemCheck":
                    // Only the item pre-creation check turns an AdapterException into a
                    // HandledWithError result; the other pre-checks and pre-operations let
                    // exceptions reach the caller.
                    try
                    {
                        // The creator receives the backing adapter field, not the lazy property,
                        // and then checks the raw argument collection.
                        returnCommandResult = CreatorFactory.GetCreator(TcGatewayModelObjectType.Item, m_GatewayAdapter, this.WorkingContext).PreCreationCheck(command.Arguments);
                    }
                    catch (AdapterException exception)
                    {
                        SetExceptionStatusInCommandResult(exception, ref returnCommandResult);
                    }
                    break;
                case "TcGateway.BL.PreCreateRevisionCheck":
                    // Same pattern for revisions; exceptions thrown by the creator propagate out
                    // of Execute.
                    returnCommandResult = CreatorFactory.GetCreator(TcGatewayModelObjectType.Revision, m_GatewayAdapter, this.WorkingContext).PreCreationCheck(command.Arguments);
                    break;
                case "TcGateway.BL.PreCreateVersionCheck":
                    returnCommandResult = CreatorFactory.GetCreator(TcGatewayModelObjectType.Version, m_GatewayAdapter, this.WorkingContext).PreCreationCheck(command.Arguments);
                    break;
                case "TcGateway.BL.PreCreateItemOperation":
                    // The pre-operation variants run PreCreationOperation instead of
                    // PreCreationCheck, and their result is returned as is.
                    returnCommandResult = CreatorFactory.GetCreator(TcGatewayModelObjectType.Item, m_GatewayAdapter, this.WorkingContext).PreCreationOperation(command.Arguments);
                    break;
                case "TcGateway.BL.PreCreateRevisionOperation":
                    returnCommandResult = CreatorFactory.GetCreator(TcGatewayModelObjectType.Revision, m_GatewayAdapter, this.WorkingContext).PreCreationOperation(command.Arguments);
                    break;
                case "TcGateway.BL.PreCreateVersionOperation":
                    returnCommandResult = CreatorFactory.GetCreator(TcGatewayModelObjectType.Version, m_GatewayAdapter, this.WorkingContext).PreCreationOperation(command.Arguments);
                    break;
                case "TcGateway.Bl.GetRevisionInformation":
                    // Returns the revision information from the object manager, with adapter
                    // exceptions converted into the result.
                    returnCommandResult = GetRevisionInformation(command.Arguments["TcGatewayObject"] as ITcGatewayObject, returnCommandResult);
                    break;
                case "TcGateway.Bl.IsTcServerUTF8Enabled":
                    // Reports whether the connected server is UTF-8 enabled, as a boolean value.
                    returnCommandResult = IsTcServerUTF8Enabled(returnCommandResult);
                    break;
            }

            // Each case either updates the shared result or replaces it, and whichever object the
            // case left here is returned.
            return returnCommandResult;
        }

        /// <summary>
        /// The cast calls the explicit interface member, which asks the connection handler for the
        /// server's UTF-8 setting.
        /// </summary>
        private CommandResult IsTcServerUTF8Enabled(CommandResult commandResult)
        {
            try
            {
                commandResult.ReturnValue = ((IBusinessLogicConnectionHandler)this).IsTcServerUTF8Enabled();
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// Uses the server data provider's latest version information and returns only its
        /// DatasetVersionId. The public GetLatestVersionNumber overload goes to the adapter
        /// instead.
        /// </summary>
        private CommandResult GetLatestDatasetId(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                IVersionInformation versionInfo = ServerDataProvider.GetLatestVersionNumber(tcGatewayObject);
                commandResult.ReturnValue = versionInfo.DatasetVersionId;
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        private CommandResult GetValuesOfMappedProperties(ITcGatewayObject tcGatewayObject)
        {
            // A fresh result is used, so on success the code is Handled and on an adapter failure
            // it is HandledWithError.
            var commandResult = new CommandResult();
            try
            {
                // Initialize with a new list to override the additional properties, if any, accessed from the cache
                tcGatewayObject.AdditionalProperties = new List<ITcAdditionalProperties>();

                // An object without an ItemId gets no mapping properties, and its
                // AdditionalProperties stay empty when the provider reads the values.
                if (tcGatewayObject.ItemId != null)
                {
                    // Revision and dataset
                    if (tcGatewayObject.RevisionId != null)
                    {
                        // For example, ItemId "X" with RevisionId "A" uses the revision mapping
                        // properties for the object's type, while RevisionId null falls to the
                        // item mapping below.
                        List<ITcAdditionalProperties> additionalProperties = PropertiesCacheManager.GetCachedRevisionMappingProperties(tcGatewayObject.TeamcenterType);
                        if (additionalProperties != null && additionalProperties.Any())
                        {
                            // Entries are added only when the cache returns a non-empty list, so a
                            // type with no cached mappings leaves the list empty but not null.
                            tcGatewayObject.AdditionalProperties.AddRange(additionalProperties);
                        }
                    }
                    // ItemId and Item
                    else if (tcGatewayObject.RevisionId == null )
                    {
                        List<ITcAdditionalProperties> additionalProperties = PropertiesCacheManager.GetCachedItemMappingProperties(tcGatewayObject.TeamcenterType);
                        if (additionalProperties != null && additionalProperties.Any())
                        {
                            tcGatewayObject.AdditionalProperties.AddRange(additionalProperties);
                        }
                    }
                }

                // The provider reads the values for whatever properties were placed on the object
                // above.
                commandResult.ReturnValue = ServerDataProvider.GetValuesOfMappedProperties(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// Returns true when another user holds the object, after a checkout has been issued;
        /// returns false, with no checkout, when it is not held by someone else.
        /// </summary>
        private CommandResult ValidateOpenObjectLockManager(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                if(IsCheckOutByDifferentUser(tcGatewayObject))
                {
                    // The object returned by the checkout is discarded; only the fact that it ran
                    // is reported through the value.
                    CheckOut(tcGatewayObject);
                    commandResult.ReturnValue = true;
                    commandResult.ReturnCode = CommandReturnCodes.Handled;
                }
                else
                {
                    commandResult.ReturnValue = false;
                    commandResult.ReturnCode = CommandReturnCodes.Handled;
                }
            }
            catch (AdapterWarning exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }

            return commandResult;
        }

        private CommandResult PreCheckConnectToRepository(CommandResult commandResult)
        {
            try
            {
                (GatewayBusinessLogicConnection as IAdapterPreConnectionHandler).PreConnectionCheck();
                commandResult.ReturnValue = true;
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// A null command gets empty descriptions; any other command gets the same placeholder text
        /// for all three outputs.
        /// </summary>
        void ICommandTarget.GetDescription(ICommand command, out MultiLanguageString simpleDescription, out MultiLanguageString detailedDescription, out MultiLanguageString tooltipText)
        {
            if (command == null)
            {
                simpleDescription = string.Empty;
                detailedDescription = string.Empty;
                tooltipText = string.Empty;
                return;
            }
            simpleDescription = "NONE";
            detailedDescription = "NONE";
            tooltipText = "NONE";
        }

        TargetUndoBehavior ICommandTarget.GetUndoBehavior(ICommand command)
        {
            // No command on this target can be undone.
            return TargetUndoBehavior.NoUndo;
        }

        /// <summary>
        /// Only the IDs listed below make this target claim a command. The list is kept apart from
        /// Execute's switch, which also handles IDs not listed here, such as AutoCheckIn and
        /// IsItemExists.
        /// </summary>
        bool ICommandTarget.IsResponsible(ICommand command)
        {
            var isResponsible = false;
            if (command != null)
            {
                if (command.CommandID == "TcGateway.BL.Connect" || command.CommandID == "TcGateway.BL.GetConnectionString" ||
                    command.CommandID == "TcGateway.BL.Disconnect" || command.CommandID == "TcGateway.BL.SetExpando" ||
                    command.CommandID == "TcGateway.BL.CreateItem" || command.CommandID == "TcGateway.BL.BlGetFolderHierarchy" ||
                    command.CommandID == "TcGateway.BL.CreateRevision" ||
                    command.CommandID == "TcGateway.BL.TeamcenterUserProjects" || command.CommandID == "TcGateway.BL.BlAssignItemAndRevision" ||
                    command.CommandID == "TcGateway.BL.CreateVersion" || command.CommandID == "TcGateway.BL.CheckOut" ||
                    command.CommandID == "TcGateway.BL.GetNextRevisionId" || command.CommandID == "TcGateway.BL.BlValidateCheckOutPreRequisites" ||
                    command.CommandID == "TcGateway.BL.CheckIn" || command.CommandID == "TcGateway.BL.Fetch" ||
                    command.CommandID == "TcGateway.BL.BlUnzipArchivedVersion" ||
                    command.CommandID == "TcGateway.BL.BlCancelCheckOut" || command.CommandID == "TcGateway.BL.GetSearchResult" ||
                    command.CommandID == "TcGateway.BL.GetSearchResultDetails" || command.CommandID == "TcGateway.Bl.BlGetLatestVersionNumber" ||
                    command.CommandID == "TcGateway.Bl.BlGetItemProperties" || command.CommandID == "TcGateway.Bl.BlGetRevisionAndDatasetObjectProperties" ||
                    command.CommandID == "TcGateway.BL.GetLinkInformation" || command.CommandID == "TcGateway.BL.PreCreateItemCheck" || 
                    command.CommandID == "TcGateway.BL.PreCreateRevisionCheck" || command.CommandID == "TcGateway.BL.PreCreateVersionCheck" || 
                    command.CommandID == "TcGateway.BL.PreCreateItemOperation" || command.CommandID == "TcGateway.BL.PreCreateRevisionOperation" || 
                    command.CommandID == "TcGateway.BL.PreCreateVersionOperation" || command.CommandID == "TcGateway.Bl.GetTypeAndSubTypes" ||
                    command.CommandID == "TcGateway.Bl.GetMappingProperties" || command.CommandID == "TcGateway.Bl.GetRevisionMappingProperties" ||
                    command.CommandID == "TcGateway.Bl.GetRevisionInformation" || command.CommandID == "TcGateway.Bl.FetchLovData")
                {
                    isResponsible = true;
                }
            }
            return isResponsible;
        }

        bool ICommandTarget.UpdateCommandUI(ICommand command, ICommandUIUpdate updateUi)
        {
            // Command UI updates are always accepted without changing anything.
            return true;
        }
        #endregion ICommandTarget メンバーの実装

        #region ITcGatewayBusinessLogic Members

        bool IBusinessLogicConnectionHandler.Connect(Dictionary<string, string> connectionParameters, SecureString securePassword)
        {
            // The result starts false, so if Connect throws anything other than a warning, the
            // finally block skips caching and the exception propagates.
            var result = false;
            try
            {
                result = GatewayBusinessLogicConnection.Connect(connectionParameters, securePassword);
            }
            catch (AdapterWarning)
            {
                result = true;
                throw;
            }
            finally
            {
                // Caching runs only after a successful or warned connect, because the cache
                // manager reads type data through the adapter's live session.
                if (result)
                {
                    CacheTcRelatedDataForTypesAndSubTypes();   
                }
            }
            return result;
        }

        /// <summary>
        /// Sub-types are cached before mapping properties, for all versioning object types and all
        /// types respectively.
        /// </summary>
        private void CacheTcRelatedDataForTypesAndSubTypes()
        {
            PropertiesCacheManager.CacheSubTypesForAllVersioningObjectTypes();
            PropertiesCacheManager.CacheMappingPropertiesForAllTypes();
        }

        bool IBusinessLogicConnectionHandler.IsConnected
        {
            get
            {
                // The GatewayAdapter property creates the adapter on first read, so this returns
                // false only when the provider itself returns null.
                if (GatewayAdapter == null)
                {
                    return false;
                }
                return GatewayBusinessLogicConnection.IsConnected;
            }
        }

        bool IBusinessLogicConnectionHandler.Disconnect()
        {
            // Caches are cleared after the disconnect call whatever it returns; if the disconnect
            // throws, the clearing is skipped and the cached data remains.
            bool result = GatewayBusinessLogicConnection.Disconnect();
            PropertiesCacheManager.ClearCachedMappingPropertiesForAllTypes();
            PropertiesCacheManager.ClearCachedSubTypes();
            return result;
        }

        /// <summary>
        /// Delegates to the connection handler; exceptions reach the caller unwrapped.
        /// </summary>
        bool IBusinessLogicConnectionHandler.IsTcServerUTF8Enabled()
        {
            return GatewayBusinessLogicConnection.IsTcServerUTF8Enabled();
        }

        /// <summary>
        /// The object-manager members below forward directly to the lazy object manager, and their
        /// exceptions propagate to the caller.
        /// </summary>
        IVersionInformation IBusinessLogicObjectManager.FetchObject(ITcGatewayObject versionObject)
        {
            return GatewayObjectManager.FetchObject(versionObject);
        }

        List<ITcGatewayObject> IBusinessLogicObjectManager.CreateUpdateProjectLibraryLinks(ITcGatewayObject projectGatewayObject, IBrowsable projectBrowsableObject)
        {
            return GatewayObjectManager.CreateUpdateProjectLibraryLinks(projectGatewayObject, projectBrowsableObject);
        }

        IList<ITcGatewayObject> IBusinessLogicObjectManager.GetLinksInformation(ITcGatewayObject projectObject)
        {
            return GatewayObjectManager.GetLinksInformation(projectObject);
        }

        IVersionInformation IBusinessLogicObjectManager.GetRevisionsInformation(ITcGatewayObject projectObject)
        {
            return GatewayObjectManager.GetRevisionsInformation(projectObject);
        }

        /// <summary>
        /// The public overload returns the raw boolean; the private overload that takes a
        /// CommandResult wraps it for the command path.
        /// </summary>
        public bool IsItemExists(string itemId)
        {
            return GatewayObjectManager.IsItemExists(itemId);
        }

        /// <summary>
        /// These public lock members call the shared adapter directly and let its exceptions
        /// propagate; the private CommandResult overloads convert them for commands.
        /// </summary>
        public ITcGatewayObject CheckOut(ITcGatewayObject selectedObjectToBeCheckedOut)
        {
            return GatewayAdapter.CheckOut(selectedObjectToBeCheckedOut);
        }

        public ITcGatewayObject CheckIn(ITcGatewayObject selectedObjectToBeCheckedIn)
        {
            return GatewayAdapter.CheckIn(selectedObjectToBeCheckedIn);
        }

        public IVersionInformation GetLatestVersionNumber(ITcGatewayObject tcGatewayObject)
        {
            return GatewayAdapter.GetLatestVersionNumber(tcGatewayObject);
        }

        /// <summary>
        /// Cancelling returns the object as the adapter reports it after the checkout is released.
        /// </summary>
        ITcGatewayObject IGatewayLockManager.CancelCheckOut(ITcGatewayObject selectedObjectToBeCancelCheckOut)
        {
            return GatewayAdapter.CancelCheckOut(selectedObjectToBeCancelCheckOut);
        }

        bool IGatewayLockManager.IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcGatewayObject)
        {
            return GatewayAdapter.IsCheckOutByCurrentLoggedInUser(tcGatewayObject);
        }

        /// <summary>
        /// ValidateOpenObjectLockManager and CheckIsCheckOutByDifferentUser both rely on this
        /// adapter query.
        /// </summary>
        public bool IsCheckOutByDifferentUser(ITcGatewayObject tcGatewayObject)
        {
            return GatewayAdapter.IsCheckOutByDifferentUser(tcGatewayObject);
        }

        /// <summary>
        /// Returns the credentials held by the connection handler, so they reflect whatever the
        /// last Connect stored there.
        /// </summary>
        public Dictionary<string, string> ConnectionCredentials
        {
            get
            {
                return GatewayBusinessLogicConnection.ConnectionCredentials;
            }
        }
        #endregion ITcGatewayBusinessLogic Members

        #region Private Methods

        internal CommandResult ConnectToRepository(ICommand command, CommandResult commandResult)
        {
            try
            {
                // Both arguments are read with as, so a missing or wrong-typed entry reaches
                // Connect as null instead of throwing here.
                var connectionParameters = command.Arguments["ConnectionString"] as Dictionary<string, string>;
                var securePassword = command.Arguments["SecurePassword"] as SecureString;

                // The call goes through the explicit Connect, so cache filling and warning
                // handling happen there before the result is set.
                commandResult.ReturnValue = ((IBusinessLogicConnectionHandler)this).Connect(connectionParameters, securePassword);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            catch (AdapterWarning exception)
            {
                commandResult.ReturnValue = true;
                commandResult.ReturnCode = CommandReturnCodes.HandledWithError;
                commandResult.Exception = exception;
            }
            return commandResult;
        }

        internal CommandResult CancelCheckOut(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                // Routed through the IGatewayLockManager member, so the value is the adapter's
                // returned object.
                commandResult.ReturnValue = ((IGatewayLockManager)this).CancelCheckOut(tcGatewayObject); 
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// On success only the value is set, and ReturnCode keeps whatever it had on entry.
        /// ValidateCheckOutPreRequisites therefore tests only for HandledWithError.
        /// </summary>
        internal CommandResult CheckIsCheckOutByDifferentUser(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
               // Stores a boolean, which the validation logic unboxes with a cast.
               commandResult.ReturnValue =  IsCheckOutByDifferentUser(tcGatewayObject); 
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            catch (AdapterWarning exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// As with the property getters below, success sets only the value and leaves ReturnCode as
        /// passed in, which is Unhandled when called from Execute.
        /// </summary>
        internal CommandResult GetLatestVersionNumber(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                commandResult.ReturnValue = ServerDataProvider.GetLatestVersionNumber(tcGatewayObject);
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// Item properties come from the server data provider; only adapter exceptions change the
        /// result code.
        /// </summary>
        internal CommandResult GetItemProperties(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                commandResult.ReturnValue = ServerDataProvider.GetItemObjectProperties(tcGatewayObject);
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// Returns the revision and dataset properties from the provider, following the same rule
        /// of leaving ReturnCode unchanged on success.
        /// </summary>
        internal CommandResult GetRevisionAndDatasetObjectProperties(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                commandResult.ReturnValue = ServerDataProvider.GetRevisionAndDatasetObjectProperties(tcGatewayObject);
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        /// <summary>
        /// On failure the exception is attached and the code is set to HandledWithError, the same
        /// code the helper already wrote.
        /// </summary>
        internal CommandResult GetFolderHierarchy(CommandResult commandResult, ITeamcenterFolder currentFolder)
        {
            try
            {
                commandResult.ReturnValue = ServerDataProvider.GetTeamCenterFolderHierarchy(currentFolder);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
                commandResult.ReturnCode = CommandReturnCodes.HandledWithError;
            }
            return commandResult;
        }

        /// <summary>
        /// A null or wrong-typed search parameter object is passed through to the provider as
        /// given.
        /// </summary>
        internal CommandResult GetSearchResult(CommandResult commandResult, ITcGatewaySearchParams searchParams)
        {
            try
            {
                commandResult.ReturnValue = ServerDataProvider.GetSearchResult(searchParams);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException recoverableException)
            {
                SetExceptionStatusInCommandResult(recoverableException, ref commandResult);
            }
            return commandResult;
        }

        internal CommandResult GetSearchResultDetails(CommandResult commandResult, ITcGatewayObject tcGatewayObject, string revisionParam)
        {
            try
            {
                commandResult.ReturnValue = ServerDataProvider.GetSearchResultDetails(tcGatewayObject, revisionParam);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                // When the adapter exception wraps an inner exception, the inner one is reported,
                // cast to RecoverableException; otherwise the adapter exception itself is
                // attached.
                if (exception.InnerException != null)
                {
                    SetExceptionStatusInCommandResult(exception.InnerException as RecoverableException, ref commandResult);
                }
                else
                {
                    SetExceptionStatusInCommandResult(exception, ref commandResult);
                }
            }
            return commandResult;
        }

        /// <summary>
        /// Read straight from the cache filled at Connect, with no exception handling, so any
        /// failure propagates.
        /// </summary>
        private CommandResult GetTypeAndSubTypes(VersionedObjectType type)
        {
            var commandResult = new CommandResult()
            {
                ReturnValue = PropertiesCacheManager.GetCachedTypeAndSubTypes(type),
                ReturnCode = CommandReturnCodes.Handled
            };
            return commandResult;
        }

        private CommandResult FetchLovData(string teamcenterObjectType, string propertyName)
        {
            var commandResult = new CommandResult();
            try
            {
                // The list-of-values lookup goes through the cache manager, which may also use the
                // server data provider to answer it.
                commandResult.ReturnValue = PropertiesCacheManager.FetchLovData(teamcenterObjectType, propertyName);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
                commandResult.ReturnCode = CommandReturnCodes.HandledWithError;
            }
            return commandResult;
        }

        private CommandResult GetMappingAttributes(ICommand command)
        {
            var returnCommandResult = new CommandResult();
            // The type is taken with ToString, so a missing TeamcenterType entry throws before any
            // cache lookup.
            var teamcenterType = command.Arguments["TeamcenterType"].ToString();
            // The revision ID selects the revision mapping cache; every other ID routed here uses
            // the item mapping cache.
            returnCommandResult.ReturnValue = command.CommandID == "TcGateway.Bl.GetRevisionMappingProperties" ? PropertiesCacheManager.GetCachedRevisionMappingProperties(teamcenterType) : PropertiesCacheManager.GetCachedMappingProperties(teamcenterType);
            returnCommandResult.ReturnCode = CommandReturnCodes.Handled;
            return returnCommandResult;
        }

        private CommandResult SetVersionInformationToExpando(ICoreObject coreObject, IVersionInformation versionInformation, CommandResult commandResult)
        {
            if (m_CoreObjectUtil == null)
            {
                m_CoreObjectUtil = new CoreObjectUtil();
            }
            // The handler DLC is loaded from the core object's own working context, not from this
            // DLC's context.
            var workingContextProvider = coreObject.GetService(typeof(IWorkingContextProvider)) as IWorkingContextProvider;
            var externalSystemObjectHandler = workingContextProvider.WorkingContext.DlcManager.Load("Siemens.Automation.TcGateway.BusinessLogic.ExternalSystemObjectHandlerDlc") as IExternalSystemObjectHandler;
            // Missing external identification data is created first, with false as its argument,
            // so the expando write below has data to attach.
            if (externalSystemObjectHandler != null && externalSystemObjectHandler.ExternalIdentificationData == null)
            {
                externalSystemObjectHandler.CreateExternalIdentifcationData(false);
            }
            // Without a loaded handler, nothing is written, yet the method still reports true and
            // Handled.
            if (externalSystemObjectHandler != null)
            {
                m_CoreObjectUtil.SetVersionInformationToExpando(coreObject, versionInformation, externalSystemObjectHandler.ExternalIdentificationData);
            }
            commandResult.ReturnValue = true;
            commandResult.ReturnCode = CommandReturnCodes.Handled;
            return commandResult;
        }

        private CommandResult Disconnect(CommandResult commandResult)
        {
            try
            {
                // Routed through the explicit Disconnect so the caches are cleared as well.
                commandResult.ReturnValue = ((IBusinessLogicConnectionHandler)this).Disconnect();
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        private CommandResult ValidateCheckOutPreRequisites(ITcGatewayObject tcGatewayObject, ICoreObject versionedCoreObject, CommandResult commandResult)
        {
            // The lock check runs first; if it failed with HandledWithError, that result is
            // returned unchanged and the steps below are skipped.
            commandResult = CheckIsCheckOutByDifferentUser(tcGatewayObject, commandResult);
            if (commandResult.ReturnCode != CommandReturnCodes.HandledWithError)
            {
                // An object held by another user, or an unsaved in-memory change (a local edit),
                // means the local copy cannot be treated as current.
                if (!(bool)commandResult.ReturnValue && !versionedCoreObject.Persistence.IsModified)
                {
                    if (m_CoreObjectUtil == null)
                    {
                        m_CoreObjectUtil = new CoreObjectUtil();
                    }
                    if (m_VersionInfoManager == null)
                    {
                        m_VersionInfoManager = new VersionInfoManager();
                    }
                    // The version-info XML path belongs to the versioned core object, and the
                    // later reads for IsModified and DatasetVersionId use that same file.
                    var versionInformationReadFilePath = m_CoreObjectUtil.GetVersionInfoXmlPath(versionedCoreObject);
                    // A stored IsModified of true means there is a local change, and the result is
                    // false. A missing value converts to false, so checking continues.
                    if (!Convert.ToBoolean(m_VersionInfoManager.ReadFromElement(versionInformationReadFilePath, "IsModified")))
                    {
                        // The server's latest version information replaces the result value, so
                        // any error from that call is the one returned.
                        commandResult = GetLatestVersionNumber(tcGatewayObject, commandResult);
                        if (commandResult.ReturnCode != CommandReturnCodes.HandledWithError)
                        {
                            var datasetVersionIdFromDisk = m_VersionInfoManager.ReadFromElement(versionInformationReadFilePath, "DatasetVersionId");
                            var datasetVersionIdFromServer = (commandResult.ReturnValue as IVersionInformation).DatasetVersionId;
                            // For example, "3" on disk and "3" on the server give true; "3" and
                            // "4" give false, meaning the local copy is out of date.
                            commandResult.ReturnValue = string.Equals(datasetVersionIdFromDisk, datasetVersionIdFromServer);
                        }
                    }
                    else
                    {
                        commandResult.ReturnValue = false;
                    }
                }
                else
                {
                    // Reached when another user holds the object or the in-memory object has
                    // unsaved changes.
                    commandResult.ReturnValue = false;
                }
            }

            return commandResult;
        }

        private CommandResult GetProjects(CommandResult commandResult)
        {
            try
            {
                // Returns the user projects from the provider, or false with the exception
                // attached.
                commandResult.ReturnValue = ServerDataProvider.GetProjects();
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
                commandResult.ReturnCode = CommandReturnCodes.HandledWithError;
            }
            return commandResult;
        }

        private CommandResult GetItemIdAndRevisionId(CommandResult commandResult, string tcType)
        {
            try
            {
                // The item and revision IDs are generated for the selected type by the server data
                // provider.
                commandResult.ReturnValue = ServerDataProvider.GetItemIdAndRevisionId(tcType);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
                commandResult.ReturnCode = CommandReturnCodes.HandledWithError;
            }
            return commandResult;
        }

        /// <summary>
        /// Shared failure convention: value false, code HandledWithError and the exception
        /// attached. Callers that need a different value, such as the connect warning path, set the
        /// fields themselves.
        /// </summary>
        private void SetExceptionStatusInCommandResult(RecoverableException exception, ref CommandResult commandResult)
        {
            commandResult.ReturnValue = false;
            commandResult.ReturnCode = CommandReturnCodes.HandledWithError;
            commandResult.Exception = exception;
        }

        private string GetTcGatewayAdapterUIDlcTypeName(ITcGatewayMetaInfo tcGatewayMetaInfo)
        {
            // Looks up the active DLC registered under the "UiDlc" key for the given meta info in
            // this working context.
            return TcGatewayCommonUtils.GetActiveDlcName("UiDlc", WorkingContext, tcGatewayMetaInfo);
        }

        private CommandResult GetLinkInformation(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                // Each of these wrappers calls the interface member on this, so the command path
                // and direct interface callers share the same delegation.
                commandResult.ReturnValue = ((IBusinessLogicObjectManager)this).GetLinksInformation(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }

            return commandResult;
        }

        private CommandResult GetRevisionInformation(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                commandResult.ReturnValue = ((IBusinessLogicObjectManager)this).GetRevisionsInformation(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }

            return commandResult;
        }

        private CommandResult IsItemExists(string itemId,CommandResult commandResult)
        {
            try
            {
                // Calls the public overload, and only adapter exceptions are turned into a
                // HandledWithError result.
                commandResult.ReturnValue = IsItemExists(itemId);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }

            return commandResult;
        }

        internal CommandResult CreateUpdateProjectLibraryLinks(ITcGatewayObject projectGatewayObject, IBrowsable projectBrowsableObject, CommandResult commandResult)
        {
            try
            {
                // The value is the list of gateway objects the object manager returns after
                // creating or updating the links.
                commandResult.ReturnValue = ((IBusinessLogicObjectManager)this).CreateUpdateProjectLibraryLinks(projectGatewayObject, projectBrowsableObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }

            return commandResult;
        }

        private CommandResult CheckOut(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                // Resolves to the public CheckOut overload, which returns the adapter's
                // checked-out object.
                commandResult.ReturnValue = CheckOut(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        private CommandResult CheckIn(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                // Resolves to the public CheckIn overload, which is used by both the CheckIn and
                // AutoCheckIn commands.
                commandResult.ReturnValue = CheckIn(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        private CommandResult Fetch(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                // Goes through the explicit FetchObject member, so the value is the fetched
                // version information.
                commandResult.ReturnValue = ((IBusinessLogicObjectManager)this).FetchObject(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        private CommandResult GetNextRevisionId(ITcGatewayObject tcGatewayObject, CommandResult commandResult)
        {
            try
            {
                // The revision ID is computed by the server data provider from the object's
                // current state.
                commandResult.ReturnValue = ServerDataProvider.GetNextRevisionId(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        private CommandResult CreateVersion(ICommand command)
        {
            // The progress is definite with 100 steps and cannot be cancelled; the creator is
            // expected to advance it.
            var beginProgressParameters = new BeginProgressParameters
            {
                Cancelable = false,
                Caption = TcGatewayBlResource.VersionCreationProgressCaption,
                Steps = 100,
                ProgressType = ProgressType.Definite,
                Text = TcGatewayBlResource.VersionCreationProgressCaption,
                DetailedText = TcGatewayBlResource.VersionCreationDetailedText
            };
            // The using block disposes the progress scope when the creator returns or throws, so
            // the progress display always ends.
            using (ProgressService.BeginProgress(beginProgressParameters))
            {
                // The creator receives the backing adapter field, the raw arguments and the
                // command objects, and its result is returned unchanged.
                return CreatorFactory.GetCreator(TcGatewayModelObjectType.Version, m_GatewayAdapter, WorkingContext).Create(command.Arguments, command.CommandObjects);
            }
        }

        private CommandResult CreateRevision(ICommand command)
        {
            var beginProgressParameters = new BeginProgressParameters
            {
                Cancelable = false,
                Caption = TcGatewayBlResource.RevisionCreationProgressCaption,
                Steps = 100,
                ProgressType = ProgressType.Definite,
                Text = TcGatewayBlResource.RevisionCreationProgressCaption,
                DetailedText = TcGatewayBlResource.RevisionCreationDetailedText
            };
            // Same progress pattern as version creation, with revision-specific captions.
            using (ProgressService.BeginProgress(beginProgressParameters))
            {
                return CreatorFactory.GetCreator(TcGatewayModelObjectType.Revision, m_GatewayAdapter, WorkingContext).Create(command.Arguments, command.CommandObjects);
            }
        }

        private CommandResult CreateItem(ICommand command)
        {
            CommandResult result;
            var beginItemCreationProgressParameters = new BeginProgressParameters
            {
                Cancelable = false,
                Caption = TcGatewayBlResource.ItemCreationProgressCaption,
                Steps = 100,
                ProgressType = ProgressType.Definite,
                Text = TcGatewayBlResource.ItemCreationProgressCaption,
                DetailedText = TcGatewayBlResource.ItemCreationDetailedText
            };
            // Here the result is stored in a local and returned after the scope closes, which has
            // the same effect as returning inside it.
            using (ProgressService.BeginProgress(beginItemCreationProgressParameters))
            {
                result = CreatorFactory.GetCreator(TcGatewayModelObjectType.Item, m_GatewayAdapter, WorkingContext).Create(command.Arguments, command.CommandObjects);
            }
            return result;
        }

        /// <summary>
        /// Wraps the lock query in a fresh result, so both warnings and exceptions come back as
        /// false with HandledWithError.
        /// </summary>
        CommandResult IBusinessLogicLockManager.IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcGatewayObject)
        {
            var commandResult = new CommandResult();
            try
            {
                commandResult.ReturnValue = ((IGatewayLockManager)this).IsCheckOutByCurrentLoggedInUser(tcGatewayObject);
                commandResult.ReturnCode = CommandReturnCodes.Handled;
            }
            catch (AdapterException exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            catch (AdapterWarning exception)
            {
                SetExceptionStatusInCommandResult(exception, ref commandResult);
            }
            return commandResult;
        }

        #endregion
    }
}
