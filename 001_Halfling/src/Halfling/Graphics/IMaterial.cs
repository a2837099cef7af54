namespace Halfling.Graphics
{
	/// <summary>
	/// How geometry is drawn: shader and its constants, texture, material color and blend mode.
	/// </summary>
	public interface IMaterial
	{
		Shader Shader { get; }
		ShaderConstantCollection ShaderConstants { get; }
		Texture Texture { get; }
		Color Color { get; }
		TargetBlendMode TargetBlendMode { get; }
	}
}
