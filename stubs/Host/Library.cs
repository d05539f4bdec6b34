// Stand-in for the host's library services (namespaces Siemens.Automation.CommonServices.Library.*):
// the library browser of a project's type versions and the events raised when the host copies a
// library type version into the project or deletes one. It is not the host; it does the least that
// lets the plug-in run.
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices.Library.Events;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.CommonServices.Library
{
    public interface IVersionObject
    {
        Guid Guid { get; }

        bool HasInstancesInProject();
    }

    /// <summary>
    /// A type version of a library, as the host's part describes it.
    /// </summary>
    public class VersionObject : IVersionObject
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public bool IsHidden { get; set; }

        public bool InstancesInProject { get; set; } = true;

        public bool HasInstancesInProject()
        {
            return InstancesInProject;
        }
    }

    public static class HiddenTypesHelper
    {
        public static bool IsHiddenType(IVersionObject version)
        {
            return (version as VersionObject)?.IsHidden == true;
        }
    }

    public interface ILibraryBrowser
    {
        bool TryGetVersionByGuid(Guid guid, out IVersionObject version);
    }

    /// <summary>
    /// The type versions in the project of its context.
    /// </summary>
    public class LibraryBrowserDlc : AbstractDlc, ILibraryBrowser
    {
        private readonly Dictionary<Guid, IVersionObject> m_Versions = new Dictionary<Guid, IVersionObject>();

        public bool TryGetVersionByGuid(Guid guid, out IVersionObject version)
        {
            return m_Versions.TryGetValue(guid, out version);
        }

        /// <summary>
        /// The host's part: copies a type version of the library whose root is given into this
        /// project and raises the copied event.
        /// </summary>
        public void CopyTypeVersion(VersionObject version, ICoreObject sourceLibraryRoot)
        {
            m_Versions[version.Guid] = version;
            var sourceContext = ((IWorkingContextProvider)sourceLibraryRoot.GetService(typeof(IWorkingContextProvider))).WorkingContext;
            var sourcePersistence = ((ICoreContextHandler)sourceContext.DlcManager.Load("Siemens.Automation.CommonServices.CoreContextHandler")).CorePersistence;
            Events.RaiseTypeVersionCopied(new TypeVersionCopiedEventArgs(sourcePersistence, version));
        }

        /// <summary>
        /// The host's part: deletes a type version from this project and raises the deleted event.
        /// </summary>
        public void DeleteTypeVersion(Guid guid)
        {
            m_Versions.Remove(guid);
            Events.RaiseTypeVersionDeleted(new TypeVersionDeletedEventArgs(guid));
        }

        private LibraryServiceEvents Events => (LibraryServiceEvents)WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.Library.Events.LibraryServiceEvents");
    }
}

namespace Siemens.Automation.CommonServices.Library.Events
{
    public class TypeVersionCopiedEventArgs : EventArgs
    {
        public TypeVersionCopiedEventArgs(ICorePersistenceContexts sourcePersistence, Library.IVersionObject versionObject)
        {
            SourcePersistence = sourcePersistence;
            VersionObject = versionObject;
        }

        public ICorePersistenceContexts SourcePersistence { get; }

        public Library.IVersionObject VersionObject { get; }
    }

    public class TypeVersionDeletedEventArgs : EventArgs
    {
        public TypeVersionDeletedEventArgs(Guid deletedVersionGuid)
        {
            DeletedVersionGuid = deletedVersionGuid;
        }

        public Guid DeletedVersionGuid { get; }
    }

    public interface ILibraryServiceEvents
    {
        event EventHandler<TypeVersionCopiedEventArgs> TypeVersionCopied;

        event EventHandler<TypeVersionDeletedEventArgs> TypeVersionDeleted;
    }

    public class LibraryServiceEvents : AbstractDlc, ILibraryServiceEvents
    {
        public event EventHandler<TypeVersionCopiedEventArgs> TypeVersionCopied;

        public event EventHandler<TypeVersionDeletedEventArgs> TypeVersionDeleted;

        internal void RaiseTypeVersionCopied(TypeVersionCopiedEventArgs e)
        {
            TypeVersionCopied?.Invoke(this, e);
        }

        internal void RaiseTypeVersionDeleted(TypeVersionDeletedEventArgs e)
        {
            TypeVersionDeleted?.Invoke(this, e);
        }
    }
}
