// Stand-in for the product-lifecycle server, not the real server: the plain result objects its
// adapter hands to the business logic (version information, mapped properties, lists of values,
// folders, search details, object properties).
using System.Collections.Generic;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.PlmServer
{
    internal record VersionInformation(string ItemId, string RevisionId, string DatasetVersionId, int VersioningState, string ArchivedFileName) : IVersionInformation;

    internal record ListOfValues(string PropertyName, Dictionary<string, string> Values) : ITcPropertyListOfValues;

    internal record Folder(string Uid, string Name, List<ITeamcenterFolder> SubFolders) : ITeamcenterFolder;

    internal record SearchObject(string RevisionId, string DatasetVersionId, string CheckedOutBy) : ITcGatewaySearchObject;

    internal record ObjectProperties(string ObjectType, Dictionary<string, string> Properties) : ITcGatewayObjectProperties;

    internal record AdditionalProperty(string PropertyName, TcPropertyMappingLevel PropertyMappingLevel, string PropertyValue) : ITcAdditionalProperties
    {
        public string PropertyValue { get; set; } = PropertyValue;
    }
}
