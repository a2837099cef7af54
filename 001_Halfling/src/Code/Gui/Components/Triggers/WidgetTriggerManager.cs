/*
 * Keeps an ordered list of triggers bound to the one widget given at construction. Add attaches
 * each trigger to that widget and Remove and Clear detach it, so every trigger in the list has
 * been attached. CopyTriggersFrom rebuilds the list from clones of another manager's triggers. For
 * serialization the manager is written and read through its trigger collection interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Gui.Components.Triggers
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetTriggerManager : ICollection<IWidgetTrigger>, IEnumerable,
                                        IGenericSerializable, IGenericContentDeserializable
    {
        public int Count
        {
            get { return _triggers.Count; }
        }

        #region ICollection<IWidgetTrigger>

        bool ICollection<IWidgetTrigger>.IsReadOnly
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// The widget is fixed here and never changes, so every attach and detach call goes to this
        /// same widget.
        /// </summary>
        public WidgetTriggerManager(Widget widget)
        {
            _triggers = new List<IWidgetTrigger>();
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }
            _widget = widget;
        }

        public void CopyTriggersFrom(WidgetTriggerManager other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Existing triggers are detached before the clones are added, so the result holds only
            // the copies.
            Clear();
            foreach (IWidgetTrigger trigger in other)
            {
                // Clones are added rather than the originals, so no trigger object is attached to
                // two widgets at once.
                Add(trigger.Clone());
            }
        }

        public void Add(IWidgetTrigger trigger)
        {
            if (trigger == null)
            {
                throw new ArgumentNullException("trigger");
            }
            _triggers.Add(trigger);
            // The trigger is added to the list before it is told it is attached.
            trigger.OnAttached(_widget);
        }

        public bool Remove(IWidgetTrigger trigger)
        {
            if (trigger == null)
            {
                throw new ArgumentNullException("trigger");
            }
            // A trigger that is not in the list returns false and is not detached.
            if (_triggers.Remove(trigger))
            {
                trigger.OnDetached(_widget);
                return true;
            }
            return false;
        }

        public void Clear()
        {
            // Triggers are removed from the back and each is detached after leaving the list; for
            // [A, B, C] the detach order is C, B, A.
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

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public bool Contains(IWidgetTrigger trigger)
        {
            if (trigger == null)
            {
                throw new ArgumentNullException("trigger");
            }
            // Unlike List.Contains, a null argument throws here instead of returning false.
            return _triggers.Contains(trigger);
        }

        void ICollection<IWidgetTrigger>.CopyTo(IWidgetTrigger[] array, int arrayIndex)
        {
            _triggers.CopyTo(array, arrayIndex);
        }

        #region IGenericSerializable

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            // The type argument asks the writer to treat this object as a collection of triggers.
            writer.Write(this, typeof(ICollection<IWidgetTrigger>), WriteFlags.None, null);
        }

        #endregion

        #region IGenericContentDeserializable

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            reader.ReadContent(this, typeof(ICollection<IWidgetTrigger>), ReadFlags.None, null);
        }

        #endregion
    }
}
