/*
 * A shader that is never compiled and declares no constants. GetConstant always throws, while
 * TryGetConstant and DefinesConstant always report absence. As a result,
 * MaterialInterfaceSerializer writes no shader constants for it.
 */
using System;
using System.Collections.Generic;
using Halfling.IO;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// A shader of <see cref="NullGraphicsManager"/>: it is never compiled and declares no constants.
	/// </summary>
	public class NullShader : Shader
	{
		/// <summary>
		/// A single empty list shared by every instance.
		/// </summary>
		private static readonly IReadOnlyList<ShaderConstant> NoConstants = new ShaderConstant[0];

		private readonly NullGraphicsManager _gfx;

		public override IReadOnlyList<ShaderConstant> Constants => NoConstants;

		internal NullShader(NullGraphicsManager gfx, AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
			: base(new CreationParameters(filepath, vertexEntryPoint, pixelEntryPoint))
		{
			_gfx = gfx ?? throw new ArgumentNullException(nameof(gfx));
		}

		public override ShaderConstant GetConstant(ShaderConstantID id, ShaderConstantType type)
		{
			throw new KeyNotFoundException($"The shader declares no constant {id} of type {type}.");
		}

		public override bool TryGetConstant(ShaderConstantID id, ShaderConstantType type, out ShaderConstant sc)
		{
			sc = null;
			return false;
		}

		public override bool DefinesConstant(ShaderConstantID id, ShaderConstantType type)
		{
			return false;
		}

		protected override GraphicsManager GetGraphicsManager()
		{
			return _gfx;
		}
	}
}
