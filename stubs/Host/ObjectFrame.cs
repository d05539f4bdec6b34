// Stand-in for the host's object store (namespaces Siemens.Automation.ObjectFrame.*): core objects
// with expandos, linked objects and attribute sets in the persistence of an opened project or
// global library folder. It is not the host; it does the least that lets the plug-in run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.Exceptions;
using Siemens.Automation.CommonServices.ReleaseManagement;
using Siemens.Automation.ObjectFrame.Events;
using Siemens.Automation.ObjectFrame.Meta;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// Base of every plug-in class the host loads; the DLC manager attaches it to its context.
    /// </summary>
    public abstract class AbstractDlc
    {
        public IWorkingContext WorkingContext { get; private set; }

        internal void Attach(IWorkingContext workingContext)
        {
            WorkingContext = workingContext;
            DoAttach();
        }

        protected virtual bool DoAttach()
        {
            return true;
        }

        protected virtual void DoDetach()
        {
        }
    }

    [Flags]
    public enum GetLinkedObjectsFlags
    {
        FollowAggregations = 1,
        FollowCompositions = 2,
    }

    public interface ICoreObject : IBrowsable
    {
        Guid Id { get; }

        string TypeName { get; }

        ICorePersistence Persistence { get; }

        ICoreContext Context { get; }

        object GetExpandoAttributeValue(string name);

        void SetExpandoAttributeValue(string name, object value);

        ICoreObjectCollection TryGetLinkedObjects(string relationName, GetLinkedObjectsFlags flags);

        object GetAttributeSet(Type attributeSetType);

        void Delete();
    }

    public interface ICoreObjectEvents
    {
        event EventHandler<ObjectChangedEventArgs> ObjectChangedEvent;
    }

    public interface ICoreObjectCollection : IEnumerable<ICoreObject>
    {
        int Count { get; }

        ICoreObject this[int index] { get; }
    }

    public interface IRootObjectCollection
    {
        int Count { get; }

        ICoreObject GetObject(string name, bool throwIfMissing);

        void Add(string name, ICoreObject rootObject);
    }

    /// <summary>
    /// The store of one opened project or global library.
    /// </summary>
    public interface ICorePersistence
    {
        string ProjectPath { get; }

        bool IsModified { get; }

        IRootObjectCollection RootObjects { get; }

        IMeta Meta { get; }

        ICoreObject CreateEnvironmentObject(IObjectTypeInfo objectType, ICreateParams createParams);
    }

    public interface ICoreContext
    {
        ICorePersistence Persistence { get; }

        ICoreObject EnvironmentRootObject { get; }

        ICoreObject CreateInstance(IObjectTypeInfo objectType, ICoreObject parent);
    }

    /// <summary>
    /// The project and the library context of a working context; the one not open there has a null
    /// root object and persistence.
    /// </summary>
    public interface ICorePersistenceContexts
    {
        ICoreContext ProjectContext { get; }

        ICoreContext LibraryContext { get; }
    }

    public interface ICreateParams
    {
        bool Transient { get; set; }
    }

    public class CreateParams : ICreateParams
    {
        public bool Transient { get; set; }
    }

    public class CoreMap : Hashtable
    {
    }

    public class CoreArray
    {
        protected CoreArray(object[] values)
        {
            Values = values;
        }

        protected object[] Values { get; }
    }

    public class CoreArrayString : CoreArray
    {
        public CoreArrayString(string[] values)
            : base(values)
        {
        }

        public string this[int index] => (string)Values[index];
    }

    internal class EmptyContext : ICoreContext
    {
        public ICorePersistence Persistence => null;

        public ICoreObject EnvironmentRootObject => null;

        public ICoreObject CreateInstance(IObjectTypeInfo objectType, ICoreObject parent)
        {
            throw new InvalidOperationException("Nothing is open in this context.");
        }
    }

    internal class CorePersistenceContexts : ICorePersistenceContexts
    {
        public ICoreContext ProjectContext { get; set; }

        public ICoreContext LibraryContext { get; set; }
    }

    /// <summary>
    /// Persistence of a folder opened in a working context; it is its own core context.
    /// </summary>
    public class CorePersistence : ICorePersistence, ICoreContext, IRootObjectCollection, IMeta
    {
        private readonly List<KeyValuePair<string, ICoreObject>> m_RootObjects = new List<KeyValuePair<string, ICoreObject>>();

        internal CorePersistence(WorkingContext workingContext, string projectPath, string rootTypeName)
        {
            WorkingContext = workingContext;
            ProjectPath = projectPath;
            EnvironmentRootObject = new CoreObject(this, rootTypeName, Path.GetFileName(projectPath), null);
        }

        public WorkingContext WorkingContext { get; }

        public string ProjectPath { get; }

        /// <summary>
        /// Set by the host's part when the user changes the project or library.
        /// </summary>
        public bool IsModified { get; set; }

        public IRootObjectCollection RootObjects => this;

        public IMeta Meta => this;

        public ICorePersistence Persistence => this;

        public ICoreObject EnvironmentRootObject { get; }

        int IRootObjectCollection.Count => m_RootObjects.Count;

        public ICoreObject CreateEnvironmentObject(IObjectTypeInfo objectType, ICreateParams createParams)
        {
            return new CoreObject(this, objectType.Name, objectType.Name.Split('.').Last(), null);
        }

        public ICoreObject CreateInstance(IObjectTypeInfo objectType, ICoreObject parent)
        {
            return new CoreObject(this, objectType.Name, objectType.Name.Split('.').Last(), (CoreObject)parent);
        }

        ICoreObject IRootObjectCollection.GetObject(string name, bool throwIfMissing)
        {
            var rootObject = m_RootObjects.FirstOrDefault(entry => entry.Key == name).Value;
            if (rootObject == null && throwIfMissing)
            {
                throw new ObjectNotFoundException(name);
            }
            return rootObject;
        }

        void IRootObjectCollection.Add(string name, ICoreObject rootObject)
        {
            m_RootObjects.Add(new KeyValuePair<string, ICoreObject>(name, rootObject));
        }

        IObjectTypeInfo IMeta.GetObjectType(string typeName)
        {
            return new ObjectTypeInfo(typeName);
        }

        internal void Remove(ICoreObject coreObject)
        {
            m_RootObjects.RemoveAll(entry => entry.Value == coreObject);
        }
    }

    /// <summary>
    /// A core object; a child created under a parent is found again under the relation named after
    /// its type ("&lt;TypeName&gt;Objects").
    /// </summary>
    public class CoreObject : ICoreObject, ICoreObjectEvents
    {
        private readonly Dictionary<string, object> m_Expandos = new Dictionary<string, object>();
        private readonly Dictionary<Type, object> m_AttributeSets = new Dictionary<Type, object>();
        private readonly List<ICoreObject> m_Children = new List<ICoreObject>();
        private readonly CorePersistence m_Persistence;
        private readonly CoreObject m_Parent;
        private PackageContainerSupport m_PackageContainerSupport;

        internal CoreObject(CorePersistence persistence, string typeName, string name, CoreObject parent)
        {
            m_Persistence = persistence;
            TypeName = typeName;
            Name = name;
            m_Parent = parent;
            m_Parent?.m_Children.Add(this);
        }

        public event EventHandler<ObjectChangedEventArgs> ObjectChangedEvent;

        public Guid Id { get; } = Guid.NewGuid();

        public string TypeName { get; }

        public string Name { get; }

        public ICorePersistence Persistence => m_Persistence;

        public ICoreContext Context => m_Persistence;

        public object GetExpandoAttributeValue(string name)
        {
            return m_Expandos.TryGetValue(name, out var value) ? value : null;
        }

        public void SetExpandoAttributeValue(string name, object value)
        {
            m_Expandos[name] = value;
            ObjectChangedEvent?.Invoke(this, new ObjectChangedEventArgs(false));
        }

        public ICoreObjectCollection TryGetLinkedObjects(string relationName, GetLinkedObjectsFlags flags)
        {
            var linked = new CoreObjectCollection();
            linked.AddRange(m_Children.Where(child => child.TypeName.Split('.').Last() + "Objects" == relationName));
            return linked.Count == 0 ? null : linked;
        }

        public object GetAttributeSet(Type attributeSetType)
        {
            object attributeSet;
            if (!m_AttributeSets.TryGetValue(attributeSetType, out attributeSet))
            {
                attributeSet = DispatchProxy.Create(attributeSetType, typeof(AttributeSetProxy));
                m_AttributeSets[attributeSetType] = attributeSet;
            }
            return attributeSet;
        }

        public void Delete()
        {
            m_Parent?.m_Children.Remove(this);
            m_Persistence.Remove(this);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWorkingContextProvider))
            {
                return m_Persistence.WorkingContext;
            }
            if (serviceType == typeof(IPackageContainerSupport))
            {
                return m_PackageContainerSupport ?? (m_PackageContainerSupport = new PackageContainerSupport());
            }
            return serviceType.IsInstanceOfType(this) ? this : null;
        }
    }

    internal class CoreObjectCollection : List<ICoreObject>, ICoreObjectCollection
    {
    }

    /// <summary>
    /// Attribute set of a core object: its properties keep what is written; a CoreMap reads as an
    /// empty map until set.
    /// </summary>
    public class AttributeSetProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name.Substring(4);
            if (targetMethod.Name.StartsWith("set_", StringComparison.Ordinal))
            {
                m_Values[name] = args[0];
                return null;
            }
            object value;
            if (!m_Values.TryGetValue(name, out value) && targetMethod.ReturnType == typeof(CoreMap))
            {
                value = m_Values[name] = new CoreMap();
            }
            return value;
        }
    }
}

namespace Siemens.Automation.ObjectFrame.Meta
{
    public interface IObjectTypeInfo
    {
        string Name { get; }
    }

    public interface IMeta
    {
        IObjectTypeInfo GetObjectType(string typeName);
    }

    internal class ObjectTypeInfo : IObjectTypeInfo
    {
        public ObjectTypeInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Siemens.Automation.ObjectFrame.Events
{
    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(bool createdDuringUndo)
        {
            CreatedDuringUndo = createdDuringUndo;
        }

        public bool CreatedDuringUndo { get; }
    }
}
