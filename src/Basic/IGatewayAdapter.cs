using System.Collections.Generic;

namespace Siemens.Automation.TcGateway.Basic
{
    /// <summary>
    /// The product-lifecycle server as the business logic sees it. Server errors are thrown as
    /// AdapterException, notices that leave the call done as AdapterWarning.
    /// </summary>
    public interface IGatewayAdapter
    {
        ITeamcenterFolder GetTeamCenterFolderHierarchy(ITeamcenterFolder currentFolder);

        Dictionary<string, string> GetProjects();

        Dictionary<string, string> GetItemIdAndRevisionId(string tcType);

        IVersionInformation GetNextRevisionId(ITcGatewayObject tcGatewayObject);

        IVersionInformation GetLatestVersionNumber(ITcGatewayObject tcGatewayObject);

        IVersionInformation GetRevisionInformation(ITcGatewayObject tcGatewayObject);

        List<ITcGatewayObject> GetSearchResult(ITcGatewaySearchParams searchParams);

        List<ITcGatewaySearchObject> GetSearchResultDetails(ITcGatewayObject itemTcGatewayObject, string revisionParam);

        ITcGatewayObjectProperties GetItemObjectProperties(ITcGatewayObject itemTcGatewayObject);

        List<ITcGatewayObjectProperties> GetRevisionAndDatasetObjectProperties(ITcGatewayObject itemTcGatewayObject);

        Dictionary<string, string> GetTypeAndSubtypes(string type);

        Dictionary<string, List<ITcAdditionalProperties>> GetMappingPropertiesForAllTypes();

        ITcPropertyListOfValues FetchLovData(string teamcenterObjectType, string propertyName);

        List<ITcAdditionalProperties> GetValuesOfMappedProperties(ITcGatewayObject tcObject);

        bool IsItemExists(string itemId);

        IVersionInformation CreateItem(ITcGatewayObject itemObject);

        IVersionInformation Revise(ITcGatewayObject itemObject);

        IVersionInformation CreateVersion(ITcGatewayObject itemObject);

        IVersionInformation FetchObject(ITcGatewayObject versionObject);

        ITcGatewayObject CheckOut(ITcGatewayObject selectedObjectToBeCheckedOut);

        ITcGatewayObject CheckIn(ITcGatewayObject selectedObjectToBeCheckedIn);

        ITcGatewayObject CancelCheckOut(ITcGatewayObject selectedObjectToBeCancelCheckOut);

        bool IsCheckOutByCurrentLoggedInUser(ITcGatewayObject tcGatewayObject);

        bool IsCheckOutByDifferentUser(ITcGatewayObject tcGatewayObject);

        void CreateOrUpdateLinks(ITcGatewayObject projectGatewayObject, List<ITcGatewayObject> libraryObjects);

        IList<ITcGatewayObject> GetLinksInformation(ITcGatewayObject projectObject);
    }

    /// <summary>
    /// The adapter DLC named as active adapter in the meta info hands out its adapter.
    /// </summary>
    public interface IGatewayAdapterProvider
    {
        IGatewayAdapter GetGatewayAdapter();
    }

    /// <summary>
    /// The adapter's side of the password exchange: its public key, then the symmetric key
    /// encrypted with it, with which it decrypts the password it is given on connect.
    /// </summary>
    public interface ICryptoService
    {
        byte[] GetPublicKey();

        void SetDecryptionKey(byte[] encryptedSymmetricKey);
    }

    public interface IAdapterConnectionHandler
    {
        bool Connect(Dictionary<string, string> connectionParameters, byte[] encryptedPassword);

        bool IsConnected { get; }

        bool Disconnect();

        Dictionary<string, string> ConnectionCredentials { get; }

        bool IsTcServerUTF8Enabled();
    }

    public interface IAdapterPreConnectionHandler
    {
        void PreConnectionCheck();
    }
}
