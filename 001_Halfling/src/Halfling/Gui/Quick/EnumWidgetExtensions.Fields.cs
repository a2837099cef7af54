namespace Halfling.Gui.Quick
{
	// Fields of EnumInfo (EnumWidgetExtensions.cs): what its constructor reads from the enum type.

	public static partial class EnumWidgetExtensions
	{
		private partial class EnumInfo
		{
			#region Fields

			public readonly bool IsFlagsEnum;
			public readonly string[] Names;
			public readonly long[] Values;

			#endregion
		}
	}
}
