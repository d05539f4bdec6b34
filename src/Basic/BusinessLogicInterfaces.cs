/*
 * Contracts through which the host's other parts reach the business logic: connecting with a
 * password, read-only server queries, fetching objects and linking libraries to a project, and
 * checkout locks. Most methods match an IGatewayAdapter method by name and signature, so callers
 * never touch the adapter directly. The connection handler differs in taking the password as a
 * SecureString, where IAdapterConnectionHandler takes bytes. Checkout state is offered twice: as
 * plain booleans in IGatewayLockManager, and as a CommandResult that can carry an error in
 * IBusinessLogicLockManager.
 */
using System.Collections.Generic;
using System.Security;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.Basic
{
    /// <summary>
    /// The business-logic plug-in as the host's other parts address it.
    /// </summary>
    public interface ITcGatewayBusinessLogic
    {
    }

    public interface IBusinessLogicConnectionHandler
    {
        /// <summary>
        /// The example passes a dictionary with DataFile and User entries here, and reads true as
        /// success.
        /// </summary>
        bool Connect(Dictionary<string, string> connectionParameters, SecureString securePassword);

        bool IsConnected { get; }

        bool Disconnect();

        bool IsTcServerUTF8Enabled();

        Dictionary<string, string> ConnectionCredentials { get; }
    }

    public interface IServerDataProvider
    {
        ITeamcenterFolder GetTeamCenterFolderHierarchy(ITeamcenterFolder currentFolder);

        Dictionary<string, string> GetProjects();

        /// <summary>
        /// The returned dictionary is expected to hold the keys ItemId and RevisionId, which the
        /// example indexes directly.
        /// </summary>
        Dictionary<string, string> GetItemIdAndRevisionId(string tcType);

        IVersionInformation GetNextRevisionId(ITcGatewayObject tcGatewayObject);

        IVersionInformation GetLatestVersionNumber(ITcGatewayObject tcGatewayObject);

        List<ITcGatewayObject> GetSearchResult(ITcGatewaySearchParams searchParams);

        List<ITcGatewaySearchObject> GetSearchResultDetails(ITcGatewayObject itemTcGatewayObject, string revisionParam);

        ITcGatewayObjectProperties GetItemObjectProperties(ITcGatewayObject itemTcGatewayObject);

        List<ITcGatewayObjectProperties> GetRevisionAndDatasetObjectProperties(ITcGatewayObject itemTcGatewayObject);

        Dictionary<string, string> GetTypeAndSubtypes(string type);

        Dictionary<string, List<ITcAdditionalProperties>> GetMappingPropertiesForAllTypes();

        ITcPropertyListOfValues FetchLovData(string teamcenterObjectType, string propertyName);

        List<ITcAdditionalProperties> GetValuesOfMappedProperties(ITcGatewayObject tcObject);

        IVersionInformation GetRevisionInformation(ITcGatewayObject tcGatewayObject);
    }

    public interface IBusinessLogicObjectManager
    {
        IVersionInformation FetchObject(ITcGatewayObject versionObject);

        /// <summary>
        /// Unlike the adapter's CreateOrUpdateLinks, which takes a ready list of library objects,
        /// this takes the browsable project and returns a list of gateway objects.
        /// </summary>
        List<ITcGatewayObject> CreateUpdateProjectLibraryLinks(ITcGatewayObject projectGatewayObject, IBrowsable projectBrowsableObject);

        IList<ITcGatewayObject> GetLinksInformation(ITcGatewayObject projectObject);

        /// <summary>
        /// The name is plural, but the method returns a single IVersionInformation for the project
        /// object.
        /// </summary>
        IVersionInformation GetRevisionsInformation(ITcGatewayObject projectObject);

        bool IsItemExists(string itemId);
    }

    public interface IGatewayLockManager
    {
        ITcGatewayObject CheckOut(ITcGatewayObject selectedObjectToBeCheckedOut);

        ITcGatewayObject CheckIn(ITcGatewayObject selectedObjectToBeCheckedIn);

        ITcGatewayObject CancelCheckOut(ITcGatewayObject selectedObjectToBeCancelCheckOut);

        bool IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcGatewayObject);

        bool IsCheckOutByDifferentUser(ITcGatewayObject tcGatewayObject);
    }

    /// <summary>
    /// Lock queries answered as command results, errors included.
    /// </summary>
    public interface IBusinessLogicLockManager
    {
        CommandResult IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcGatewayObject);
    }
}
