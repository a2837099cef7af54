using System;

namespace Halfling.Gui.Quick.WidgetModifiers
{
	/// <summary>
	/// Provides a base class for all quick widget modifiers.
	/// </summary>
	/// <typeparam name="TWidget">The type of widget that the provided value applies to.</typeparam>
	/// <typeparam name="TValue">The type of value that is stored.</typeparam>
	/// <typeparam name="TConcreteClass">The type of the widget modifier class.</typeparam>
	public abstract partial class BaseQuickWidgetModifier<TWidget, TValue, TConcreteClass> : IQuickWidgetModifier<TWidget>
		where TWidget : class
		where TConcreteClass : BaseQuickWidgetModifier<TWidget, TValue, TConcreteClass>
	{
		#region Constructors

		/// <summary>
		/// Creates a new widget modifier.
		/// </summary>
		/// <param name="value">The value to provide to the modifier method.</param>
		protected BaseQuickWidgetModifier(TValue value)
		{
			_value = value;
		}

		#endregion
		#region Interface Implementations

		void IQuickWidgetModifier.Modify(Object widget)
		{
			if (widget is TWidget tWidget)
				Modify(tWidget, _value);
			else
				throw new InvalidOperationException($"Cannot specify a {GetType().Name} on a widget of type {widget.GetType()}.");
		}

		void IQuickWidgetModifier<TWidget>.Modify(TWidget widget)
		{
			Modify(widget, _value);
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Determines whether two widget modifiers are equal.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>true if the objects are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is TConcreteClass other)
				return ValuesEqual(_value, ((BaseQuickWidgetModifier<TWidget, TValue, TConcreteClass>)other)._value);

			return false;
		}

		/// <summary>
		/// Gets a generated hash code for this object.
		/// </summary>
		/// <returns>The hash code for this object.</returns>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = (hash * 23) + typeof(TConcreteClass).GetHashCode();
			hash = (hash * 23) + (_value?.GetHashCode() ?? 0);
			return hash;
		}

		/// <summary>
		/// Determines whether the values of two modifiers are equal.
		/// </summary>
		/// <param name="val1">The first value.</param>
		/// <param name="val2">The second value.</param>
		/// <returns>true if the parameters are equal, false otherwise.</returns>
		protected virtual bool ValuesEqual(TValue val1, TValue val2)
		{
			return object.Equals(val1, val2);
		}

		#endregion
	}
}
