/*
 * Direct3D 11 shader factory: loading from a file path and building from text bytes both create a
 * D3D11Shader bound to the graphics manager given at construction, passing the vertex and pixel
 * entry points through. Created shaders are returned to the caller, which owns them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Halfling.IO;

namespace Halfling.Graphics.D3D11;

[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
internal class D3D11ShaderFactory : ShaderFactory
{
	private readonly D3D11GraphicsManager _gfx;

	public D3D11ShaderFactory(D3D11GraphicsManager gfx)
	{
		_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
	}

	protected override Shader LoadShader(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
	{
		return new D3D11Shader(_gfx, filepath, vertexEntryPoint, pixelEntryPoint);
	}

	protected override Shader CreateShader(byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint)
	{
		return new D3D11Shader(_gfx, textBytes, vertexEntryPoint, pixelEntryPoint);
	}
}
