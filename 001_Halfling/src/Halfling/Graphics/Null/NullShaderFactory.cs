/*
 * Creates NullShader objects. A shader loaded from a path requires the file to exist, but its
 * contents are never read.
 */
using System;
using Halfling.IO;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// The shader factory of <see cref="NullGraphicsManager"/>.
	/// </summary>
	public class NullShaderFactory : ShaderFactory
	{
		private readonly NullGraphicsManager _gfx;

		internal NullShaderFactory(NullGraphicsManager gfx)
		{
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
		}

		protected override Shader LoadShader(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
		{
			// Only checks that the file exists, and throws FileNotFoundException if it does not.
			if (!System.IO.File.Exists(filepath.ToString()))
				throw new System.IO.FileNotFoundException("Shader file not found.", filepath.ToString());
			return new NullShader(_gfx, filepath, vertexEntryPoint, pixelEntryPoint);
		}

		protected override Shader CreateShader(byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint)
		{
			if (textBytes == null) throw new ArgumentNullException(nameof(textBytes));
			// The bytes are only null-checked and then discarded. The resulting shader has a null
			// path.
			return new NullShader(_gfx, null, vertexEntryPoint, pixelEntryPoint);
		}
	}
}
