using System;
using System.Globalization;
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	internal static partial class ExpressionEvaluator
	{
		#region Fields

		/// <summary>
		/// Evaluates the field's number or math (its references to other fields included) as a number of type T.
		/// Integral types take the nearest whole number.
		/// </summary>
		public static T Evaluate<T>(OTFieldNode field)
		{
			if (field == null)
				throw new ArgumentNullException(nameof(field));

			double value;
			try
			{
				value = field.Evaluate();
			}
			catch (FormatException e)
			{
				throw new DeserializeException($"\"{field.Value}\" at path \"{field.PathWithFile}\" is not a number.", e);
			}

			try
			{
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (OverflowException e)
			{
				throw new DeserializeException($"{value} at path \"{field.PathWithFile}\" is out of range of {typeof(T).Name}.", e);
			}
		}

		#endregion
	}
}
