/*
 * Holds the item id, revision and display name of one used library.
 */
namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal interface IUsedLibraryDetails
    {
        string ItemId { get; set; }

        string Revision { get; set; }

        string DisplayName { get; set; }
    }
}
