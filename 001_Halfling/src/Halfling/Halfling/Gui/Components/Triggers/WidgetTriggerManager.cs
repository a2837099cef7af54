using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Gui.Components.Triggers
{
    /// <summary>
    ///     Manages the triggers (and other associated resources) of a widget.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTriggerManager : ICollection<IWidgetTrigger>, IGenericSerializable,
        IGenericContentDeserializable
    {
        /// <summary>
        ///     The number of objects in the set.
        /// </summary>
        public int Count => _triggers.Count;

        bool ICollection<IWidgetTrigger>.IsReadOnly => false;

        /// <summary>
        ///     Creates a new widget trigger manager.
        /// </summary>
        /// <param name="widget">The widget that this trigger manager will manage. Not null.</param>
        public WidgetTriggerManager(Widget widget)
        {
            _triggers = new List<IWidgetTrigger>();

            if (widget == null) throw new ArgumentNullException(nameof(widget));
            _widget = widget;
        }

        /// <summary>
        ///     Copies all triggers from the other trigger manager. This clears all existing triggers.
        /// </summary>
        /// <param name="other">The trigger manager to copy from. Not null.</param>
        public void CopyTriggersFrom(WidgetTriggerManager other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            Clear();
            foreach (var trigger in other) Add(trigger.Clone());
        }

        /// <summary>
        ///     Adds an object to the set.
        /// </summary>
        /// <param name="trigger">The object to add.</param>
        public void Add(IWidgetTrigger trigger)
        {
            if (trigger == null) throw new ArgumentNullException(nameof(trigger));

            _triggers.Add(trigger);
            trigger.OnAttached(_widget);
        }

        /// <summary>
        ///     Deletes an object from the set. If the method returns false, the set is unchanged.
        /// </summary>
        /// <param name="trigger">The object to delete.</param>
        public bool Remove(IWidgetTrigger trigger)
        {
            if (trigger == null) throw new ArgumentNullException(nameof(trigger));

            if (_triggers.Remove(trigger))
            {
                trigger.OnDetached(_widget);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Clears all elements of the set.
        /// </summary>
        public void Clear()
        {
            while (_triggers.Count > 0)
            {
                var trigger = _triggers[_triggers.Count - 1];
                _triggers.RemoveAt(_triggers.Count - 1);
                trigger.OnDetached(_widget);
            }
        }

        /// <inheritdoc />
        public IEnumerator<IWidgetTrigger> GetEnumerator()
        {
            return _triggers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        ///     Finds if an object is in the set.
        /// </summary>
        /// <param name="trigger">The object to find.</param>
        /// <returns>True if the element is in the set.</returns>
        public bool Contains(IWidgetTrigger trigger)
        {
            if (trigger == null) throw new ArgumentNullException(nameof(trigger));
            return _triggers.Contains(trigger);
        }

        void ICollection<IWidgetTrigger>.CopyTo(IWidgetTrigger[] array, int arrayIndex)
        {
            _triggers.CopyTo(array, arrayIndex);
        }

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(this, typeof(ICollection<IWidgetTrigger>), WriteFlags.None);
        }

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            reader.ReadContent(this, typeof(ICollection<IWidgetTrigger>), ReadFlags.None);
        }
    }
}
