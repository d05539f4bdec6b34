/*
 * Holds the destination path, archiving mode and previous starter file name that an archive
 * strategy reads to build its archive command.
 */
using Siemens.Automation.CommonServices.ProjectManagement;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class ArchiveCmdParams : IVersioningArchiveCmdParams
    {
        public string ArchivePath { get; set; }

        public ArchivationModes ArchivationMode { get; set; }

        public string OldStarterFileName { get; set; }
    }
}
