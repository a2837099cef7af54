namespace Halfling.Graphics {
	/// <summary>
	/// Defines <see cref="ShaderConstantID">ShaderConstantIDs</see> for some
	/// of the constants that are used by some of the shaders provided by
	/// the engine itself.
	/// </summary>
	public static partial class BuiltinShaderConstantIDs {
		static BuiltinShaderConstantIDs() {
			Texture = ShaderConstantID.Allocate("_texture", ShaderConstantType.Texture);
			Color = ShaderConstantID.Allocate("_color", ShaderConstantType.Color);
			Transform = ShaderConstantID.Allocate("_transform", ShaderConstantType.Matrix);
			Time = ShaderConstantID.Allocate("_time", ShaderConstantType.Float);
			GameTime = ShaderConstantID.Allocate("_gameTime", ShaderConstantType.Float);
			InnerRadius = ShaderConstantID.Allocate("_innerRadius", ShaderConstantType.Float);
			Thickness = ShaderConstantID.Allocate("_thickness", ShaderConstantType.Float);
			BaseSize = ShaderConstantID.Allocate("_baseSize", ShaderConstantType.Vector2D);
		}
	}
}
