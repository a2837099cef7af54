/*
 * Declares one typed dictionary for each shader constant type, keyed by ShaderConstantID, plus
 * shader-language aliases for the vector dictionaries. Each dictionary keeps its ID map alongside
 * a ShaderConstantType tag, and has a nested struct proxy that points back to it.
 */
using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	// The typed constant dictionaries and state of the collection whose members are in
	// HalflingCore/Graphics/ShaderConstantCollection.cs.
	public partial class ShaderConstantCollection
	{
		/// <summary>
		/// The setters are private, so only this class can swap a dictionary out; other code
		/// reaches them only to read or change entries.
		/// </summary>
		public ShaderConstantDictionary<bool> BoolConstants { get; private set; }
		public ShaderConstantDictionary<int> IntConstants { get; private set; }
		public ShaderConstantDictionary<float> FloatConstants { get; private set; }
		public ShaderConstantDictionary<Vector2D> Vector2DConstants { get; private set; }
		public ShaderConstantDictionary<Vector3D> Vector3DConstants { get; private set; }
		public ShaderConstantDictionary<Vector4D> Vector4DConstants { get; private set; }
		public ShaderConstantDictionary<Color> ColorConstants { get; private set; }
		public ShaderConstantDictionary<Matrix> MatrixConstants { get; private set; }
		public ShaderConstantDictionary<Texture> TextureConstants { get; private set; }

		// Shader-language names of the vector dictionaries (GraphicsManager uses them).
		public ShaderConstantDictionary<Vector2D> Float2Constants { get { return Vector2DConstants; } }
		/// <summary>
		/// Float2Constants, Float3Constants and Float4Constants return the very same dictionary
		/// instances, so a write through either name lands in one place, like the
		/// Float2/Float3/Float4 aliases in ShaderConstantType.
		/// </summary>
		public ShaderConstantDictionary<Vector3D> Float3Constants { get { return Vector3DConstants; } }
		public ShaderConstantDictionary<Vector4D> Float4Constants { get { return Vector4DConstants; } }

		public partial class ShaderConstantDictionary<T>
		{
			private readonly Dictionary<ShaderConstantID, T> _dict;
			/// <summary>
			/// An ID alone does not name a constant, because Shader lookups take an ID and a type
			/// together; this is the type that goes with every key of this dictionary.
			/// </summary>
			private readonly ShaderConstantType _type;

			public partial struct FastEnumerableProxy
			{
				private readonly ShaderConstantDictionary<T> _scd;
			}
		}
	}
}
