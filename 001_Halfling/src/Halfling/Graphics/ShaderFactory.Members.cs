using Halfling.IO;

namespace Halfling.Graphics
{
	public abstract partial class ShaderFactory
	{
		/// <summary>Creates a shader from a shader file.</summary>
		protected abstract Shader LoadShader(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint);

		/// <summary>Creates a shader from the text of a shader file.</summary>
		protected abstract Shader CreateShader(byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint);
	}
}
