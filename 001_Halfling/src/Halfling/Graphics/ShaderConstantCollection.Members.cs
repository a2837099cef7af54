using System.Collections.Generic;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	public partial class ShaderConstantCollection
	{
		#region Properties

		public ShaderConstantDictionary<bool> BoolConstants { get; private set; }

		public ShaderConstantDictionary<int> IntConstants { get; private set; }

		public ShaderConstantDictionary<float> FloatConstants { get; private set; }

		public ShaderConstantDictionary<Vector2D> Vector2DConstants { get; private set; }

		public ShaderConstantDictionary<Vector3D> Vector3DConstants { get; private set; }

		public ShaderConstantDictionary<Vector4D> Vector4DConstants { get; private set; }

		public ShaderConstantDictionary<Color> ColorConstants { get; private set; }

		public ShaderConstantDictionary<Matrix> MatrixConstants { get; private set; }

		public ShaderConstantDictionary<Texture> TextureConstants { get; private set; }

		#endregion

		#region Methods

		/// <summary>Adds each of the given constants.</summary>
		public void AddRange(IEnumerable<KeyValuePair<(ShaderConstantID, ShaderConstantType), object>> constants)
		{
			foreach (var kv in constants)
				Add(kv.Key.Item1, kv.Key.Item2, kv.Value);
		}

		#endregion

		public partial class ShaderConstantDictionary<T>
		{
			private readonly ShaderConstantType _type;
			private readonly Dictionary<ShaderConstantID, T> _dict;

			public partial struct FastEnumerableProxy
			{
				private readonly ShaderConstantDictionary<T> _scd;
			}
		}
	}
}
