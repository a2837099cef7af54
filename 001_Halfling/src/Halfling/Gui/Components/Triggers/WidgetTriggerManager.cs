/*
 * Holds the IWidgetTrigger objects attached to one Widget and keeps each trigger's attach state in
 * step with membership: Add calls OnAttached with the owning widget, while Remove and Clear call
 * OnDetached. CopyTriggersFrom replaces the contents with clones of another manager's triggers,
 * and serialization writes and reads this object as an ICollection<IWidgetTrigger>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Gui.Components.Triggers
{
	[SerializeContent(Explicit = true)]
	public partial class WidgetTriggerManager : ICollection< IWidgetTrigger >, IGenericSerializable, IGenericContentDeserializable
	{
		public int Count => _triggers.Count;
		bool ICollection<IWidgetTrigger>.IsReadOnly => false;

		public WidgetTriggerManager(Widget widget)
		{
			_triggers = new List< IWidgetTrigger >();
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));
			_widget = widget;
		}
		
		//////////////////////////////////
		// Copying and Cloning         //

		public void CopyTriggersFrom(WidgetTriggerManager other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			
			// Existing triggers are detached first; each clone then goes through Add, so it is
			// attached to this manager's widget.
			Clear();
			foreach (var trigger in other)
				Add(trigger.Clone());
		}
		
		////////////////////////
		// Add/Remove methods //
		
		public void Add(IWidgetTrigger trigger)
		{
			if (trigger == null)
				throw new ArgumentNullException(nameof(trigger));
			// Duplicates are not checked: adding the same trigger twice stores it twice and calls
			// OnAttached twice, and each Remove call takes out one copy.
			_triggers.Add(trigger);
			trigger.OnAttached(_widget);
		}
		public bool Remove(IWidgetTrigger trigger)
		{
			if (trigger == null)
				throw new ArgumentNullException(nameof(trigger));
			// OnDetached runs only when the trigger was in the list, so removing an unknown
			// trigger returns false with no other effect.
			if (_triggers.Remove(trigger))
			{
				trigger.OnDetached(_widget);
				return true;
			}
			return false;
		}
		
		public void Clear()
		{
			// Works from the back, taking each trigger out of the list before detaching it, so a
			// detach handler sees a list that no longer holds it.
			while (_triggers.Count > 0)
			{
				var trigger = _triggers[ _triggers.Count - 1 ];
				_triggers.RemoveAt( _triggers.Count - 1 );
				trigger.OnDetached(_widget);
			}
		}
		
		///////////////////////////
		// Collection operations //

		public IEnumerator<IWidgetTrigger> GetEnumerator() { return _triggers.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public bool Contains(IWidgetTrigger trigger)
		{
			if (trigger == null)
				throw new ArgumentNullException(nameof(trigger));
			return _triggers.Contains(trigger);
		}

		void ICollection<IWidgetTrigger>.CopyTo(IWidgetTrigger[] array, int arrayIndex) { _triggers.CopyTo(array, arrayIndex); }
		
		/////////////////////////////////////
		// IGenericSerializable interfaces //
		
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.Write(this, typeof(ICollection<IWidgetTrigger>), WriteFlags.None, null);
		}

		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
		{
			reader.ReadContent(this, typeof(ICollection<IWidgetTrigger>), ReadFlags.None, null);
		}
	}
}
