/*
 * Carries the settings for an archive command: the archive path, the archivation mode and an old
 * starter file name.
 */
using Siemens.Automation.CommonServices.ProjectManagement;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    public interface IVersioningArchiveCmdParams
    {
        string ArchivePath { get; set; }

        ArchivationModes ArchivationMode { get; set; }

        string OldStarterFileName { get; set; }
    }
}
