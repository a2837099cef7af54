/*
 * Allocates named, typed shader constant slots once, when the class is first used. Rendering code
 * can then set each value by a stored ID instead of by its string name. Each name is paired with a
 * constant type: texture, vectors, a 3x3 matrix or a Float4.
 */
using Halfling.Graphics;

namespace ZennoVik {

    /// <summary>
    /// Shader constant IDs for this project.
    /// </summary>
    internal static class ShaderConstantIDs {
        /// <summary>
        /// The three stencil constants go together: a texture target plus Vector3 ratio and offset
        /// values.
        /// </summary>
        public static readonly ShaderConstantID StencilTarget = ShaderConstantID.Allocate("_stencilTarget", ShaderConstantType.Texture);
        public static readonly ShaderConstantID StencilTargetRatio = ShaderConstantID.Allocate("_stencilTargetRatio", ShaderConstantType.Vector3);
        public static readonly ShaderConstantID StencilTargetOffset = ShaderConstantID.Allocate("_stencilTargetOffset", ShaderConstantType.Vector3);
        public static readonly ShaderConstantID CamScale = ShaderConstantID.Allocate("_camScale", ShaderConstantType.Vector2);
        public static readonly ShaderConstantID InvShipRotMatrix = ShaderConstantID.Allocate("_invShipRotMatrix", ShaderConstantType.Matrix3x3);
        public static readonly ShaderConstantID AllegianceColor = ShaderConstantID.Allocate("_allegianceColor", ShaderConstantType.Float4);
        public static readonly ShaderConstantID RandomWaveTimeOffset = ShaderConstantID.Allocate("_randomWaveTimeOffset", ShaderConstantType.Vector2);
        public static readonly ShaderConstantID RandomWaveUOffset = ShaderConstantID.Allocate("_randomWaveUOffset", ShaderConstantType.Vector2);
        /// <summary>
        /// PowerLevel, Length, BgDimFactor and CrewTime are all registered with the Vector2 type.
        /// </summary>
        public static readonly ShaderConstantID PowerLevel = ShaderConstantID.Allocate("_powerLevel", ShaderConstantType.Vector2);
        public static readonly ShaderConstantID Length = ShaderConstantID.Allocate("_length", ShaderConstantType.Vector2);
        public static readonly ShaderConstantID BgDimFactor = ShaderConstantID.Allocate("_bgDimFactor", ShaderConstantType.Vector2);
        public static readonly ShaderConstantID CrewTime = ShaderConstantID.Allocate("_crewTime", ShaderConstantType.Vector2);
    }
}
