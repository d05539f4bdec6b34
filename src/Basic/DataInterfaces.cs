using System.Collections.Generic;

namespace Siemens.Automation.TcGateway.Basic
{
    public enum VersionedObjectType
    {
        Project,
        Library,
        LibraryType,
    }

    /// <summary>
    /// Where a mapped property lives on the server: on the item, its revision, or their info forms.
    /// </summary>
    public enum TcPropertyMappingLevel
    {
        Item,
        Revision,
        InfoItem,
        InfoRevision,
    }

    /// <summary>
    /// An item, revision or dataset version on the server, and the local object it stands for.
    /// </summary>
    public interface ITcGatewayObject
    {
        string ItemId { get; set; }

        string RevisionId { get; set; }

        /// <summary>
        /// The dataset version to fetch; null means the latest.
        /// </summary>
        string DatasetVersionId { get; set; }

        string Name { get; set; }

        VersionedObjectType Type { get; set; }

        string TeamcenterType { get; set; }

        /// <summary>
        /// The archive uploaded on creation, or the folder a fetched archive is put in.
        /// </summary>
        string ArchiveFilePath { get; set; }

        List<ITcAdditionalProperties> AdditionalProperties { get; set; }
    }

    public interface IVersionInformation
    {
        string ItemId { get; }

        string RevisionId { get; }

        string DatasetVersionId { get; }

        int VersioningState { get; }

        /// <summary>
        /// File name with extension of the dataset version's archive.
        /// </summary>
        string ArchivedFileName { get; }
    }

    public interface ITcAdditionalProperties
    {
        string PropertyName { get; }

        string PropertyValue { get; set; }

        TcPropertyMappingLevel PropertyMappingLevel { get; }
    }

    public interface ITcPropertyListOfValues
    {
        string PropertyName { get; }

        /// <summary>
        /// Display value to internal value.
        /// </summary>
        Dictionary<string, string> Values { get; }
    }

    public interface ITeamcenterFolder
    {
        string Uid { get; }

        string Name { get; }

        List<ITeamcenterFolder> SubFolders { get; }
    }

    /// <summary>
    /// Search criteria: the object type, the server types to look in, and an item id and a name,
    /// each null for any or a pattern where '*' stands for any text.
    /// </summary>
    public interface ITcGatewaySearchParams
    {
        VersionedObjectType Type { get; }

        List<string> TeamcenterTypes { get; set; }

        string ItemId { get; }

        string Name { get; }
    }

    public interface ITcGatewaySearchObject
    {
        string RevisionId { get; }

        string DatasetVersionId { get; }

        string CheckedOutBy { get; }
    }

    public interface ITcGatewayObjectProperties
    {
        /// <summary>
        /// "Item", "Revision" or "Dataset".
        /// </summary>
        string ObjectType { get; }

        Dictionary<string, string> Properties { get; }
    }
}
