using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics.Text
{
	/// <summary>
	/// GenericApp registers the font deserializer with its ObjectTextSerializer; CanRead and Read (DynamicFont.cs)
	/// are the members of this interface.
	/// </summary>
	public partial class DynamicFontDeserializer : IObjectTextDeserializer
	{
	}
}
