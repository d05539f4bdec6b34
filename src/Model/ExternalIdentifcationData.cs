using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.TcGateway.Model
{
    /// <summary>
    /// Root object of a project or library that keeps its identification on the server.
    /// </summary>
    public static class ExternalIdentifcationData
    {
        public const string TypeId = "Siemens.Automation.TcGateway.Model.ExternalIdentificationData";
    }

    /// <summary>
    /// Child of the identification data that records the library type versions a project uses;
    /// its objects are linked as "LibraryTypeVersionUsageDataObjects".
    /// </summary>
    public static class LibraryTypeVersionUsageData
    {
        public const string TypeId = "Siemens.Automation.TcGateway.Model.LibraryTypeVersionUsageData";
    }

    /// <summary>
    /// Type version guid to the item id, revision and display name of its library.
    /// </summary>
    public interface ITypeUsageAttributeset
    {
        CoreMap TypeUsageMap { get; set; }
    }
}
