namespace Halfling.Graphics
{
    /// <summary>
    /// The built-in constant identifiers usable with all shaders.
    /// User-defined constants cannot start with an underscore, so they don't collide with these.
    /// </summary>
    public static partial class BuiltinShaderConstantIDs
    {
        static BuiltinShaderConstantIDs()
        {
            Texture = ShaderConstantID.Allocate("_texture", ShaderConstantType.Texture);
            Color = ShaderConstantID.Allocate("_color", ShaderConstantType.Color);
            Transform = ShaderConstantID.Allocate("_transform", ShaderConstantType.Matrix);
            ScreenSize = ShaderConstantID.Allocate("_screenSize", ShaderConstantType.Vector2D);
            Time = ShaderConstantID.Allocate("_time", ShaderConstantType.Float);
            GameTime = ShaderConstantID.Allocate("_gameTime", ShaderConstantType.Float);
            InnerRadius = ShaderConstantID.Allocate("_innerRadius", ShaderConstantType.Float);
            Thickness = ShaderConstantID.Allocate("_thickness", ShaderConstantType.Float);
            BaseSize = ShaderConstantID.Allocate("_baseSize", ShaderConstantType.Vector2D);
            Mode = ShaderConstantID.Allocate("_mode", ShaderConstantType.Int);
        }
    }
}
