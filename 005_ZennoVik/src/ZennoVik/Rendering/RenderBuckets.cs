using System;

namespace ZennoVik
{
    /// <summary>
    /// <para>Defines shortcuts for various rendering layer depth buckets where the most common things are rendered.</para>
    /// <para>Using these has the added advantage that code that needs to be aware of certain "levels" of rendering can just check the buckets instead of needing to duplicate lists everywhere.</para>
    /// </summary>
    static class RenderBuckets
    {
        public const int Background = -40;
        public const int Grid = -30;
        public const int Underlays = -20;

        public const int Debris = -10;

        public const int CullShips = 0;
        public const int ParticlesLower = 5;

        public const int ShipsLower = 10;

        public const int Armaments = 20;

        public const int ParticlesMiddle = 30;

        public const int ShipsUpper = 40;

        public const int ParticlesUpper = 45;

        public const int Blueprints = 50;
        public const int Overlays = 60;
        public const int Gui = 70;

        public static int Get( ParticleBucket bucket )
        {
            switch( bucket )
            {
                case ParticleBucket.Lower:
                    return ParticlesLower;

                case ParticleBucket.Middle:
                    return ParticlesMiddle;

                case ParticleBucket.Upper:
                    return ParticlesUpper;

                default:
                    throw new NotSupportedException( "Unknown " + nameof( ParticleBucket ) + " '" + bucket.ToString() + "'." );
            }
        }
    }
}
