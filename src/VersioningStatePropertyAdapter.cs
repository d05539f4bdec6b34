/*
 * Exposes a core object's "VersioningState" expando attribute as a read-only integer property
 * adapter. The value is read at construction and cached. It is refreshed from expando-attribute
 * change events whose Id matches the object, and for changes made during undo by rereading the
 * attribute. The first PropertyChanged subscriber makes the adapter hook both event sources, and
 * removing the last one unhooks them. Each refresh raises PropertyChanged as an external change.
 */
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using System;
using Siemens.Automation.ObjectFrame.Events;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    public class VersioningStatePropertyAdapter : IPropertyAdapter, IServiceProvider
    {
        /// <summary>
        /// Holds the object's Id as a string, because expando change events carry the Id in that
        /// form for matching.
        /// </summary>
        private readonly string m_CoreObjectId;
        /// <summary>
        /// Cached value returned by PropertyValue; 0 when the attribute is missing or empty, or
        /// when no object was given.
        /// </summary>
        private int m_VersioningState;
        private event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChangedEvent;
        private ICoreObject m_CoreObject;
        private ICoreObjectUtil m_CoreObjectUtil;
        /// <summary>
        /// With a null core object every field stays unset and the state stays 0.
        /// </summary>
        public VersioningStatePropertyAdapter(ICoreObject coreObject)
        {
            if (coreObject != null)
            {
                m_CoreObjectId = coreObject.Id.ToString();
                // Runs before the utility is assigned below, which is why GetVersioningState
                // creates the utility itself when it is still null.
                m_VersioningState = GetVersioningState(coreObject);
                m_CoreObject = coreObject;
                if (m_CoreObjectUtil == null)
                {
                    m_CoreObjectUtil = new CoreObjectUtil();
                }
            }
        }

        bool IPropertyAdapter.Browsable
        {
            get { return false; }
        }

        bool IPropertyAdapter.Enable
        {
            get { return true; }
        }

        event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
        {
            // The outside events are hooked only when the list goes from empty to one handler.
            // Further subscribers, including the same handler added twice, don't hook them again.
            add
            {
                PropertyChangedEvent += value;
                if (PropertyChangedEvent.GetInvocationList().Length == 1)
                {
                    CoreObjectUtil.ExpandoAttrChanged += ExpandoAttrChangedEventHandler;
                    (m_CoreObject as ICoreObjectEvents).ObjectChangedEvent += OnCoreObjectChange;
                }
            }
            remove
            {
                // Once the last handler is removed the delegate becomes null, and only then are
                // the outside events unhooked, so the adapter stays hooked while anyone listens.
                PropertyChangedEvent -= value;
                if (PropertyChangedEvent == null)
                {
                    CoreObjectUtil.ExpandoAttrChanged -= ExpandoAttrChangedEventHandler;
                    (m_CoreObject as ICoreObjectEvents).ObjectChangedEvent -= OnCoreObjectChange;
                }
            }
        }

        /// <summary>
        /// Only changes made during undo reread the cached state and raise a refresh.
        /// </summary>
        private void OnCoreObjectChange(object sender, ObjectChangedEventArgs e)
        {
            if (e.CreatedDuringUndo)
            {
                // Undo changes reread the attribute from the object rather than trusting any event
                // data.
                m_VersioningState = GetVersioningState(m_CoreObject);
                FirePropertyChangedEvent();
            }
        }

        private void ExpandoAttrChangedEventHandler(object sender, ExpandoAttrChangedEventArgs expandoAttrChangedEventArgs)
        {
            // The event fires for any object, so only matching Ids update this adapter; the new
            // state comes from the event arguments, not from rereading the attribute.
            if (expandoAttrChangedEventArgs.Id == m_CoreObjectId)
            {
                m_VersioningState = expandoAttrChangedEventArgs.State;
                FirePropertyChangedEvent();
            }
        }

        private void FirePropertyChangedEvent()
        {
            // With no subscribers the refresh only updates the cached value and raises nothing.
            if (PropertyChangedEvent != null)
            {
                PropertyAdapterUpdateEventArgs eventArgs = new PropertyAdapterUpdateEventArgs(PropertyChangedReason.ExternalChange, true, false);
                PropertyChangedEvent(this, eventArgs);
            }
        }

        string IPropertyAdapter.PropertyName
        {
            get { return "VersioningState"; }
        }

        object IPropertyAdapter.PropertyOwner
        {
            get { return this; }
        }

        Type IPropertyAdapter.PropertyType
        {
            get { return typeof(int); }
        }

        object IPropertyAdapter.PropertyValue
        {
            get
            {
                return m_VersioningState;
            }
            set
            {
                // Any write throws, matching the adapter's read-only report; the value changes
                // only through the two event paths.
                throw new InvalidOperationException();
            }
        }

        bool IPropertyAdapter.ReadOnly
        {
            get { return true; }
        }

        void IPropertyAdapter.SetValueWithoutCommand(object value)
        {
        }

        System.ComponentModel.TypeConverter IPropertyAdapter.TypeConverter
        {
            get
            {
                return System.ComponentModel.TypeDescriptor.GetConverter(typeof(int));
            }
        }

        object IPropertyAdapter.TypeEditor
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Answers only for IPropertyAdapter, returning itself; every other service type yields
        /// null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(IPropertyAdapter))
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Reads the attribute as text; for example "2" gives 2, and null or empty text gives 0.
        /// Convert.ToInt32 throws FormatException for non-numeric text.
        /// </summary>
        private int GetVersioningState(ICoreObject coreObject)
        {
            if (m_CoreObjectUtil == null)
            {
                m_CoreObjectUtil = new CoreObjectUtil();
            }
            string versioningState = m_CoreObjectUtil.GetExpandoAttributeValue(coreObject, "VersioningState");
            if (!string.IsNullOrEmpty(versioningState))
                return Convert.ToInt32(versioningState);
            return 0;
        }

    }
}
