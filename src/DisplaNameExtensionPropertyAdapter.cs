/*
 * Exposes one read-only string property whose value is read from an expando attribute of a given
 * project or library core object, and raises change notifications when that attribute changes for
 * that object. Reads go through a CoreObjectUtil created on first use, and every write path
 * throws. Adding the first PropertyChanged handler subscribes to the static
 * CoreObjectUtil.ExpandoAttrChanged event, and removing the last one unsubscribes. Incoming events
 * are forwarded only when their Id equals the object Id captured at construction.
 */
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Basics.Exceptions;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.TcGateway.Basic;
using System;
using System.ComponentModel;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class DisplaNameExtensionPropertyAdapter : IPropertyAdapter, IServiceProvider
    {
        private EventHandler<PropertyAdapterUpdateEventArgs> PropertyChangedEvent;

        private readonly string m_CoreObjectId;

        private readonly ICoreObject m_projectOrLibraryObject;

        private ICoreObjectUtil m_CoreObjectUtil;

        public DisplaNameExtensionPropertyAdapter(ICoreObject projectOrlibraryObject)
        {
            m_projectOrLibraryObject = projectOrlibraryObject;
            // The Id is captured once as a string so that each expando event can be matched by
            // plain string equality without touching the core object again.
            m_CoreObjectId = projectOrlibraryObject.Id.ToString();
        }

        /// <summary>
        /// Created on first access and then reused for every later read.
        /// </summary>
        private ICoreObjectUtil CoreObjectUtility => m_CoreObjectUtil ?? (m_CoreObjectUtil = new CoreObjectUtil());

        object IServiceProvider.GetService(Type serviceType)
        {
            return null;
        }

        object IPropertyAdapter.PropertyValue
        {
            get
            {
                // The key string must match the name the attribute is stored under, and the value
                // is returned without conversion even though PropertyType reports string.
                return CoreObjectUtility.GetExpandoAttributeValue(m_projectOrLibraryObject, "DisplayNameExtention");
            }
            set
            {
                // Writes always throw, which matches ReadOnly returning true.
                throw new InvalidOperationException();
            }
        }

        void IPropertyAdapter.SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("Setting value with command is not supported");
        }

        TypeConverter IPropertyAdapter.TypeConverter => null;

        object IPropertyAdapter.TypeEditor => null;

        bool IPropertyAdapter.ReadOnly => true;

        bool IPropertyAdapter.Browsable => true;

        bool IPropertyAdapter.Enable => true;

        string IPropertyAdapter.PropertyName => "TcGateway.ExternalIdentificationData.DisplayNameExtension";

        object IPropertyAdapter.PropertyOwner => null;

        Type IPropertyAdapter.PropertyType => typeof(string);

        event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
        {
            add
            {
                PropertyChangedEvent += value;
                // A list length of 1 means this is the first handler, and removing before adding
                // keeps the static event from ever holding this adapter's handler twice.
                if (PropertyChangedEvent.GetInvocationList().Length == 1)
                {
                    CoreObjectUtil.ExpandoAttrChanged -= ExpandoAttrChangedEventHandler;
                    CoreObjectUtil.ExpandoAttrChanged += ExpandoAttrChangedEventHandler;
                }
            }
            remove
            {
                PropertyChangedEvent -= value;
                // After the last handler is removed the delegate is null, so the static
                // subscription is dropped; otherwise the static event would keep this adapter
                // reachable.
                if (PropertyChangedEvent == null)
                {
                    CoreObjectUtil.ExpandoAttrChanged -= ExpandoAttrChangedEventHandler;
                }
            }
        }

        private void FirePropertyChangedEvent()
        {
            if (PropertyChangedEvent != null)
            {
                var eventArgs = new PropertyAdapterUpdateEventArgs(PropertyChangedReason.ServerPropertyChanged, true, false);
                PropertyChangedEvent(this, eventArgs);
            }
        }

        private void ExpandoAttrChangedEventHandler(object sender, ExpandoAttrChangedEventArgs expandoAttrChangedEventArgs)
        {
            // Changes on any other core object are ignored.
            if (expandoAttrChangedEventArgs.Id == m_CoreObjectId)
            {
                FirePropertyChangedEvent();
            }
        }
    }    
}
