// Stand-in for the engineering host framework (namespaces Siemens.Automation.Basics.*): working
// contexts, the DLC manager, command arguments and the property-adapter contracts. It is not the
// host; it does the least that lets the plug-in run.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Scope of work ("Project", "Library") with its own DLC instances and services.
    /// </summary>
    public interface IWorkingContext
    {
        string Scope { get; }

        IDlcManager DlcManager { get; }

        object GetService(string serviceName);
    }

    public interface IWorkingContextProvider
    {
        IWorkingContext WorkingContext { get; }
    }

    public interface IDlcManager
    {
        object Load(string dlcTypeName);
    }

    /// <summary>
    /// A working context; a project or global library opened in the host gets one of its own,
    /// holding that persistence.
    /// </summary>
    public class WorkingContext : IWorkingContext, IWorkingContextProvider
    {
        private DlcManager m_DlcManager;

        public WorkingContext(string scope)
        {
            Scope = scope;
        }

        public string Scope { get; }

        /// <summary>
        /// The project or global library open in this context; null when nothing is open.
        /// </summary>
        public CorePersistence Persistence { get; private set; }

        public IDlcManager DlcManager => m_DlcManager ?? (m_DlcManager = new DlcManager(this));

        IWorkingContext IWorkingContextProvider.WorkingContext => this;

        /// <summary>
        /// Host services are DLCs too: a service is the context's instance of the class of that name.
        /// </summary>
        public object GetService(string serviceName)
        {
            return DlcManager.Load(serviceName);
        }

        /// <summary>
        /// Opens a project folder in a new "Project" context and returns its root object.
        /// </summary>
        public static ICoreObject OpenProject(string projectFolder)
        {
            return Open("Project", projectFolder, "Siemens.Automation.DomainModel.ProjectData");
        }

        /// <summary>
        /// Opens a global library folder in a new "Library" context and returns its root object.
        /// </summary>
        public static ICoreObject OpenGlobalLibrary(string libraryFolder)
        {
            return Open("Library", libraryFolder, "Siemens.Automation.DomainModel.LibraryData.GlobalLib");
        }

        private static ICoreObject Open(string scope, string folder, string rootTypeName)
        {
            var context = new WorkingContext(scope);
            context.Persistence = new CorePersistence(context, Path.GetFullPath(folder), rootTypeName);
            return context.Persistence.EnvironmentRootObject;
        }
    }

    /// <summary>
    /// Creates one instance per context of the type with the given full name, found in the loaded
    /// assemblies or the DLLs beside the program, and attaches it when it is a DLC.
    /// </summary>
    internal class DlcManager : IDlcManager
    {
        private readonly Dictionary<string, object> m_Instances = new Dictionary<string, object>();
        private readonly WorkingContext m_WorkingContext;

        public DlcManager(WorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        public IEnumerable<object> LoadedDlcs => m_Instances.Values;

        public object Load(string dlcTypeName)
        {
            object instance;
            if (m_Instances.TryGetValue(dlcTypeName, out instance))
            {
                return instance;
            }
            var type = FindType(dlcTypeName);
            if (type == null)
            {
                return null;
            }
            instance = Activator.CreateInstance(type, true);
            m_Instances[dlcTypeName] = instance;
            var dlc = instance as AbstractDlc;
            if (dlc != null)
            {
                dlc.Attach(m_WorkingContext);
            }
            return instance;
        }

        private static Type FindType(string typeName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type != null)
            {
                return type;
            }
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.Location).ToList();
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Where(dll => !loaded.Contains(dll)))
            {
                try
                {
                    type = Assembly.LoadFrom(dll).GetType(typeName);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Named command arguments; a missing name reads as null.
    /// </summary>
    public class NameObjectCollection
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public bool HasKeys => m_Values.Count > 0;

        public object this[string name]
        {
            get { return m_Values.TryGetValue(name, out var value) ? value : null; }
            set { m_Values[name] = value; }
        }

        public void Add(string name, object value)
        {
            m_Values.Add(name, value);
        }
    }

    public class MultiLanguageString
    {
        public static readonly MultiLanguageString Empty = new MultiLanguageString(string.Empty);

        public MultiLanguageString(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static implicit operator MultiLanguageString(string text)
        {
            return new MultiLanguageString(text);
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// An error the user can recover from; commands report it in their result.
    /// </summary>
    public class RecoverableException : Exception
    {
        public RecoverableException()
        {
        }

        public RecoverableException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

namespace Siemens.Automation.Basics.Exceptions
{
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string name)
            : base(name + " not found.")
        {
        }
    }
}

namespace Siemens.Automation.Basics.Browsing
{
    /// <summary>
    /// Anything the host shows in its trees.
    /// </summary>
    public interface IBrowsable : IServiceProvider
    {
        string Name { get; }
    }
}

namespace Siemens.Automation.Basics.Extensions
{
    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider serviceProvider) where T : class
        {
            return serviceProvider.GetService(typeof(T)) as T;
        }
    }
}

namespace Siemens.Automation.Basics.DataBinding
{
    public enum PropertyChangedReason
    {
        ExternalChange,
        ServerPropertyChanged,
    }

    public class PropertyAdapterUpdateEventArgs : EventArgs
    {
        public PropertyAdapterUpdateEventArgs(PropertyChangedReason reason, bool valueChanged, bool attributesChanged)
        {
            Reason = reason;
            ValueChanged = valueChanged;
            AttributesChanged = attributesChanged;
        }

        public PropertyChangedReason Reason { get; }

        public bool ValueChanged { get; }

        public bool AttributesChanged { get; }
    }

    /// <summary>
    /// One property of a browsable as the host's property views bind it.
    /// </summary>
    public interface IPropertyAdapter
    {
        object PropertyValue { get; set; }

        void SetValueWithoutCommand(object value);

        TypeConverter TypeConverter { get; }

        object TypeEditor { get; }

        bool ReadOnly { get; }

        bool Browsable { get; }

        bool Enable { get; }

        string PropertyName { get; }

        object PropertyOwner { get; }

        Type PropertyType { get; }

        event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged;
    }

    public interface IGenericPropertyAdapterProvider
    {
        IPropertyAdapter GetPropertyAdapter(string propertyName, Siemens.Automation.Basics.Browsing.IBrowsable browsable);
    }
}
