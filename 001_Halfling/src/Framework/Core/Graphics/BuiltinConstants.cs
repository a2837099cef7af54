/*
 * Allocates a shader constant ID for each built-in name, pairs it with its value type and stores
 * it in a static property of this class.
 */
using Halfling.Geometry;
using Halfling.Resources;

namespace Halfling.Graphics
{
    /// <summary>
    /// Has static properties for built-in IDs.
    /// </summary>
    public static partial class BuiltinShaderConstantIDs
    {
        #region Public Static Constructors

        /// <summary>
        /// Runs once, before any static member is first used, so every ID is allocated before it
        /// can be read.
        /// </summary>
        static BuiltinShaderConstantIDs()
        {
            Texture = ShaderConstantID.Allocate("_texture", ShaderConstantType.Texture);
            Color = ShaderConstantID.Allocate("_color", ShaderConstantType.Float4);
            Transform = ShaderConstantID.Allocate("_transform", ShaderConstantType.Matrix);
            Time = ShaderConstantID.Allocate("_time", ShaderConstantType.Float);
            GameTime = ShaderConstantID.Allocate("_gameTime", ShaderConstantType.Float);
            InnerRadius = ShaderConstantID.Allocate("_innerRadius", ShaderConstantType.Float);
            Thickness = ShaderConstantID.Allocate("_thickness", ShaderConstantType.Float);
        }

        #endregion Public Static Constructors
    }
}
