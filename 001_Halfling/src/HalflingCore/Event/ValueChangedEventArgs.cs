/*
 * Event arguments carrying a value before and after a change, both fixed at construction.
 */
namespace Halfling.Events {
	public class ValueChangedEventArgs<TValue> : System.EventArgs {

		public ValueChangedEventArgs(TValue oldValue, TValue newValue) {
			OldValue = oldValue;
			NewValue = newValue;
		}

		public TValue OldValue { get; }

		public TValue NewValue { get; }

	}
}
