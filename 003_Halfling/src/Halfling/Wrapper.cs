/*
 * Holds a single value and raises ValueChanged with the old and new values whenever an assignment
 * changes it, as judged by object.Equals. The attributes mark Value as the member that is
 * serialized and hashed.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;

namespace Halfling
{
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	public class Wrapper<TValue>
	{
		public event EventHandler<ValueChangedEventArgs<TValue>> ValueChanged;

		[Serial(Alias = "")]
		[PortableHash]
		public TValue Value
		{
			get
			{
				return p_value;
			}
			set
			{
				if(!Equals(p_value, value))
				{
					var oldValue = p_value;
					p_value = value;
					InvokeValueChanged(oldValue);
				}
			}
		}

		private TValue p_value;

		public Wrapper()
		{
		}

		public Wrapper(TValue value)
		{
			// This goes through the setter, so a non-default value takes the change path, though
			// no handler can be subscribed yet.
			Value = value;
		}

		private void InvokeValueChanged(TValue oldValue)
		{
			if(ValueChanged != null)
			{
				ValueChanged(this, new ValueChangedEventArgs<TValue>(oldValue, Value));
			}
		}

		public static implicit operator TValue(Wrapper<TValue> rpcv)
		{
			return rpcv.Value;
		}
	}
}
