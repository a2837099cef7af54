using System;
using System.Collections;
using System.Collections.Generic;

using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.MathExtensions;
using Halfling.Events;

namespace Halfling.Gui.Components.Triggers
{
    /// <summary>
    /// An object which manages a group of widget triggers by conveniently activating
    /// and deactivating them as needed and allowing for easy attachment and detachment on
    /// specific widgets.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTriggerManager : ICollection<IWidgetTrigger>, IGenericSerializable, IGenericContentDeserializable
    {
        /// <summary>
        /// The number of triggers currently contained
        /// </summary>
        public int Count => _triggers.Count;

        /// <summary>
        /// Creates a new widget trigger manager that operates on the
        /// given widget.
        /// </summary>
        public WidgetTriggerManager(Widget widget)
        {
            _triggers = new List<IWidgetTrigger>();
            if (widget == null) throw new ArgumentNullException("widget");
            _widget = widget;
        }

        /// <summary>
        /// Copies all the triggers from the other trigger manager.
        /// The triggers are cloned from the other manager.
        /// </summary>
        public void CopyTriggersFrom(WidgetTriggerManager other)
        {
            if (other == null) throw new ArgumentNullException("other");
            Clear();
            foreach (IWidgetTrigger trigger in other)
                Add(trigger.Clone());
        }

        /// <summary>
        /// Adds a new trigger to this manager.
        /// </summary>
        public void Add(IWidgetTrigger trigger)
        {
            if (trigger == null) throw new ArgumentNullException("trigger");
            _triggers.Add(trigger);
            trigger.OnAttached(_widget);
        }

        /// <summary>
        /// Removes the given trigger from this manager.
        /// Returns true if it was contained and removed, false otherwise.
        /// </summary>
        public bool Remove(IWidgetTrigger trigger)
        {
            if (trigger == null) throw new ArgumentNullException("trigger");
            if (_triggers.Remove(trigger))
            {
                trigger.OnDetached(_widget);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes all triggers from this manager.
        /// </summary>
        public void Clear()
        {
            while (_triggers.Count > 0)
            {
                IWidgetTrigger trigger = _triggers[_triggers.Count - 1];
                _triggers.RemoveAt(_triggers.Count - 1);
                trigger.OnDetached(_widget);
            }
        }

        public IEnumerator<IWidgetTrigger> GetEnumerator()
        {
            return _triggers.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(IWidgetTrigger trigger)
        {
            if (trigger == null) throw new ArgumentNullException("trigger");
            return _triggers.Contains(trigger);
        }

        void ICollection<IWidgetTrigger>.CopyTo(IWidgetTrigger[] array, int arrayIndex)
        {
            _triggers.CopyTo(array, arrayIndex);
        }

        bool ICollection<IWidgetTrigger>.IsReadOnly => false;

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(this, typeof(ICollection<IWidgetTrigger>));
        }

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            reader.ReadContent(this, typeof(ICollection<IWidgetTrigger>));
        }
    }
}
