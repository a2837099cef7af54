/*
 * Creates cursors from an OS cursor kind, an image file, a bitmap or a texture, and serializes and
 * deserializes them in generic and object-text forms.
 */
using System.Drawing;

using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Geometry;
using Halfling.Graphics;

using Cursor = Halfling.Windows.Cursor;

namespace Halfling.Factories
{
	public interface ICursorFactory : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		/// <summary>
		/// Returns the cursor provided by the operating system.
		/// </summary>
		Cursor GetOSCursor(Windows.OSCursor osCursor);

		/// <summary>
		/// Omitting hotSpot passes default(IntVector2D) in every overload.
		/// </summary>
		Cursor Create(string filepath, IntVector2D hotSpot = default(IntVector2D));

		Cursor Create(Bitmap bmp, IntVector2D hotSpot = default(IntVector2D));

		Cursor Create(Texture tex, IntVector2D hotSpot = default(IntVector2D));
	}
}
