using System.Collections.Generic;
using Siemens.Automation.TcGateway.Basic;

namespace Siemens.Automation.TcGateway.ModelBasic
{
    /// <summary>
    /// Plain data of an item, revision or dataset version on the server.
    /// </summary>
    public class TcGatewayObject : ITcGatewayObject
    {
        public string ItemId { get; set; }

        public string RevisionId { get; set; }

        public string DatasetVersionId { get; set; }

        public string Name { get; set; }

        public VersionedObjectType Type { get; set; }

        public string TeamcenterType { get; set; }

        public string ArchiveFilePath { get; set; }

        public List<ITcAdditionalProperties> AdditionalProperties { get; set; }
    }
}
