namespace Halfling
{
    namespace Graphics
    {
        /// <summary>
        /// Built-in shader constant names.
        /// </summary>
        public static class BuiltinShaderConstantIDs
        {
            /// <summary>
            /// The texture that a shader is operating on
            /// </summary>
            public static readonly ShaderConstantID Texture;

            /// <summary>
            /// The color of the geometry being rendered
            /// </summary>
            public static readonly ShaderConstantID Color;

            /// <summary>
            /// The transformation matrix, projecting vertices into clip space
            /// </summary>
            public static readonly ShaderConstantID Transform;

            /// <summary>
            /// The size of the screen, in pixels
            /// </summary>
            public static readonly ShaderConstantID ScreenSize;

            /// <summary>
            /// The number of seconds since the last frame
            /// </summary>
            public static readonly ShaderConstantID Time;

            /// <summary>
            /// The number of seconds since the game began
            /// </summary>
            public static readonly ShaderConstantID GameTime;

            /// <summary>
            /// A percentage of a circle's radius that the thickness of the circle starts at,
            /// when the circle shader is selected to be in thickness mode.
            /// This value ranges from 0.0f to 1.0f.
            /// </summary>
            public static readonly ShaderConstantID InnerRadius;

            /// <summary>
            /// A percentage of a circle's radius that the thickness of the circle extends towards,
            /// when the circle shader is selected to be in thickness mode.
            /// This value ranges from 0.0f to 1.0f.
            /// </summary>
            public static readonly ShaderConstantID Thickness;

            /// <summary>
            /// The width and height of the base rectangle that the shader is applied to, in pixels.
            /// </summary>
            public static readonly ShaderConstantID BaseSize;

            /// <summary>
            /// The mode in which a shader is running in.
            /// For any given shader, different constants of this value
            /// will cause it to change the way it works.
            /// In the case of the circle shader, a value of 1 causes it to act
            /// in thickness mode where InnerRadius and Thickness have a meaning,
            /// while if the value of Mode is 0, it will act in any other mode.
            /// </summary>
            public static readonly ShaderConstantID Mode;

            static BuiltinShaderConstantIDs()
            {
                Texture = ShaderConstantID.Allocate("_texture", ShaderConstantType.Texture);
                Color = ShaderConstantID.Allocate("_color", ShaderConstantType.Float4);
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
}
