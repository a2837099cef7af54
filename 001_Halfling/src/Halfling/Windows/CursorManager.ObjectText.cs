using Halfling.Serialization.ObjectText;

namespace Halfling.Windows
{
	/// <summary>
	/// CursorManager registers with an ObjectTextSerializer (RegisterCustomSerializer/RegisterCustomDeserializer) through these
	/// interfaces, whose members are its IBaseSerializer/IBaseDeserializer members for ObjectText.
	/// </summary>
	public abstract partial class CursorManager : IObjectTextSerializer, IObjectTextDeserializer
	{
	}
}
