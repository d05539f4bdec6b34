// Stand-in for the host's common services (namespaces Siemens.Automation.CommonServices.*): the
// command processor with the host's own archive and retrieve commands, feedback, progress,
// settings, project manager, core context handler and package containers. It is not the host; it
// does the least that lets the plug-in run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices.ProjectManagement;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.CommonServices
{
    public enum CommandReturnCodes
    {
        Undefined,
        Unhandled,
        Handled,
        HandledWithError,
        OK,
        Success,
        RecoverableError,
        FatalError,
        Failure,
        Cancelled,
    }

    public enum TargetUndoBehavior
    {
        NoUndo,
    }

    public class CommandResult
    {
        public CommandReturnCodes ReturnCode { get; set; }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }

        public IMessageCell ReturnFeedback { get; set; }
    }

    public interface ICommand
    {
        string CommandID { get; }

        NameObjectCollection Arguments { get; }

        IList CommandObjects { get; }

        CommandResult CommandResult { get; set; }
    }

    public class Command : ICommand
    {
        public Command(string commandId)
        {
            CommandID = commandId;
        }

        public string CommandID { get; }

        public NameObjectCollection Arguments { get; } = new NameObjectCollection();

        public IList CommandObjects { get; } = new ArrayList();

        public CommandResult CommandResult { get; set; }
    }

    public interface ICommandUIUpdate
    {
    }

    public interface ICommandTarget
    {
        string CreateMacro(ICommand command);

        CommandResult Execute(ICommand command);

        void GetDescription(ICommand command, out MultiLanguageString simpleDescription, out MultiLanguageString detailedDescription, out MultiLanguageString tooltipText);

        TargetUndoBehavior GetUndoBehavior(ICommand command);

        bool IsResponsible(ICommand command);

        bool UpdateCommandUI(ICommand command, ICommandUIUpdate updateUi);
    }

    public interface ICommandProcessor
    {
        ICommand CreateCommand(string commandId);

        CommandResult Execute(ICommand command);
    }

    /// <summary>
    /// Runs the host's own archive commands and hands any other command to the command targets
    /// loaded in its context that say they are responsible.
    /// </summary>
    public class CommandProcessor : AbstractDlc, ICommandProcessor
    {
        public ICommand CreateCommand(string commandId)
        {
            return new Command(commandId);
        }

        public CommandResult Execute(ICommand command)
        {
            var result = new CommandResult { ReturnCode = CommandReturnCodes.Success };
            var projectManager = new ProjectManager();
            switch (command.CommandID)
            {
                case "Common.ArchiveProject":
                    var archiveParam = (ArchiveParam)command.Arguments["Params"];
                    Zip(((WorkingContext)WorkingContext).Persistence.ProjectPath, archiveParam.ProjectPath, archiveParam.ProjectName + projectManager.GetSupportedZipExtensions()[0]);
                    break;
                case "Common.ArchiveLibrary":
                    var archiveLibraryParam = (ArchiveLibraryParam)command.Arguments["Params"];
                    Zip(Path.GetDirectoryName(archiveLibraryParam.OldLibraryStarterFileName), archiveLibraryParam.NewLibraryPath, archiveLibraryParam.NewLibraryName + projectManager.GetSupportedLibraryZipExtensions()[0]);
                    break;
                case "Common.RetrieveProject":
                    var retrieveParam = (RetrieveParam)command.Arguments["Params"];
                    ZipFile.ExtractToDirectory(retrieveParam.FilePath, retrieveParam.TargetProjectPath, true);
                    break;
                case "Common.RetrieveGlobalLibrary":
                    ZipFile.ExtractToDirectory((string)command.Arguments["LibraryFilePath"], (string)command.Arguments["TargetLibraryFileName"], true);
                    break;
                default:
                    var target = ((DlcManager)WorkingContext.DlcManager).LoadedDlcs.OfType<ICommandTarget>().FirstOrDefault(t => t.IsResponsible(command));
                    result = target == null ? new CommandResult { ReturnCode = CommandReturnCodes.Unhandled } : target.Execute(command);
                    break;
            }
            command.CommandResult = result;
            return result;
        }

        /// <summary>
        /// Zips a folder, with the folder itself as the root entry.
        /// </summary>
        private static void Zip(string folder, string targetPath, string fileName)
        {
            ZipFile.CreateFromDirectory(folder, Path.Combine(targetPath, fileName), CompressionLevel.Fastest, true);
        }
    }

    public interface IProjectManager
    {
        string[] GetSupportedZipExtensions();

        string[] GetSupportedLibraryZipExtensions();
    }

    public class ProjectManager : AbstractDlc, IProjectManager
    {
        public string[] GetSupportedZipExtensions()
        {
            return new[] { ".zap" };
        }

        public string[] GetSupportedLibraryZipExtensions()
        {
            return new[] { ".zal" };
        }
    }

    public interface IMessageCell
    {
        string MessageId { get; }

        MessageCellParameters Parameters { get; }
    }

    public class MessageCellParameters
    {
        public MessageCellParameters(IFormatProvider formatProvider, object[] values)
        {
            Values = values;
        }

        public object[] Values { get; }
    }

    public interface IFeedbackService
    {
        IMessageCell CreateMessageCell(string domain, string messageId, MultiLanguageString text, MessageCellParameters parameters);
    }

    public class FeedbackService : AbstractDlc, IFeedbackService
    {
        public IMessageCell CreateMessageCell(string domain, string messageId, MultiLanguageString text, MessageCellParameters parameters)
        {
            return new MessageCell { MessageId = messageId, Parameters = parameters };
        }

        private class MessageCell : IMessageCell
        {
            public string MessageId { get; set; }

            public MessageCellParameters Parameters { get; set; }
        }
    }

    public interface ISettingsService
    {
        string GetSetting(string name);

        void SetSetting(string name, string value);
    }

    /// <summary>
    /// The host's user settings, one set per process. "TcGateway.CacheLocation" is the folder that
    /// holds the local cache.
    /// </summary>
    public class SettingsService : AbstractDlc, ISettingsService
    {
        private static readonly Dictionary<string, string> s_Settings = new Dictionary<string, string>
        {
            { "TcGateway.CacheLocation", Path.Combine(Path.GetTempPath(), "TcGatewayCache") },
        };

        public string GetSetting(string name)
        {
            return s_Settings.TryGetValue(name, out var value) ? value : null;
        }

        public void SetSetting(string name, string value)
        {
            s_Settings[name] = value;
        }
    }

    public interface ICoreContextHandler
    {
        ICorePersistenceContexts CorePersistence { get; }
    }

    public class CoreContextHandler : AbstractDlc, ICoreContextHandler
    {
        public ICorePersistenceContexts CorePersistence
        {
            get
            {
                var persistence = ((WorkingContext)WorkingContext).Persistence;
                return new CorePersistenceContexts
                {
                    ProjectContext = WorkingContext.Scope == "Project" && persistence != null ? persistence : new EmptyContext(),
                    LibraryContext = WorkingContext.Scope == "Library" && persistence != null ? persistence : new EmptyContext(),
                };
            }
        }
    }
}

namespace Siemens.Automation.CommonServices.ProgressService
{
    public enum ProgressType
    {
        Definite,
        Indefinite,
    }

    public class BeginProgressParameters
    {
        public bool Cancelable { get; set; }

        public string Caption { get; set; }

        public int Steps { get; set; }

        public ProgressType ProgressType { get; set; }

        public string Text { get; set; }

        public string DetailedText { get; set; }
    }

    public interface IProgressService
    {
        IDisposable BeginProgress(BeginProgressParameters parameters);
    }

    public static class ProgressServiceAccess
    {
        public static IProgressService GetFromWorkingContext(IWorkingContext workingContext)
        {
            return workingContext.GetService("Siemens.Automation.CommonServices.ProgressService.ProgressServiceDlc") as IProgressService;
        }
    }

    /// <summary>
    /// Shows nothing: a progress is a scope that ends when disposed.
    /// </summary>
    public class ProgressServiceDlc : AbstractDlc, IProgressService
    {
        public IDisposable BeginProgress(BeginProgressParameters parameters)
        {
            return new ProgressScope();
        }

        private class ProgressScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}

namespace Siemens.Automation.CommonServices.ProjectManagement
{
    public enum ArchivationModes
    {
        OnlyOperativeWorkfiles,
    }

    public class ArchiveParam
    {
        public string ProjectPath { get; set; }

        public string ProjectName { get; set; }

        public ArchivationModes ArchivationMode { get; set; }
    }

    public class ArchiveLibraryParam
    {
        public string OldLibraryStarterFileName { get; set; }

        public string NewLibraryPath { get; set; }

        public string NewLibraryName { get; set; }

        public ArchivationModes ArchivationMode { get; set; }
    }

    public class RetrieveParam
    {
        public string FilePath { get; set; }

        public string TargetProjectPath { get; set; }
    }
}

namespace Siemens.Automation.CommonServices.ReleaseManagement
{
    public class PackageVersion
    {
        public PackageVersion(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }

    public interface IPackageContainer
    {
        string Name { get; }
    }

    public interface IPackageContainerService
    {
        IPackageContainer GetPackageContainer(string name, PackageVersion version);
    }

    public interface IPackageContainerSupport
    {
        void Add(IPackageContainer packageContainer);
    }

    public class PackageContainerService : AbstractDlc, IPackageContainerService
    {
        public IPackageContainer GetPackageContainer(string name, PackageVersion version)
        {
            return new PackageContainer { Name = name };
        }

        private class PackageContainer : IPackageContainer
        {
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// The package containers an object points to.
    /// </summary>
    public class PackageContainerSupport : IPackageContainerSupport
    {
        public List<IPackageContainer> PackageContainers { get; } = new List<IPackageContainer>();

        public void Add(IPackageContainer packageContainer)
        {
            PackageContainers.Add(packageContainer);
        }
    }
}

namespace Siemens.Automation.Archiving
{
    public interface IFile
    {
        string Name { get; }

        Stream OpenRead();
    }

    public interface IDirectory
    {
        string Name { get; }

        IEnumerable<IFile> GetFiles();

        IEnumerable<IDirectory> GetDirectories();
    }
}
