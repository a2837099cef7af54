using System;

namespace Halfling.Events
	{
	/// <summary>
	/// Represents event data used when a value has changed (with the previous and new value).
	/// </summary>
	public partial class ValueChangedEventArgs<TValue> : EventArgs
		{
		/// <summary>
		/// Initializes a new instance of the <see cref="ValueChangedEventArgs{TValue}" /> class.
		/// </summary>
		public ValueChangedEventArgs(TValue oldValue, TValue newValue)
			{
			this.OldValue = oldValue;
			this.NewValue = newValue;
			}
		}
	}
