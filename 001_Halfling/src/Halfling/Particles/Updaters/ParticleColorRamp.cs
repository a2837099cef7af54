/*
 * Colors particles by mapping a float per-particle value through a ramp of colors, blending the
 * two nearest entries linearly into ColorOut; Invert uses 1 minus the value.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Quick;
using Halfling.Serialization;
using Color=Halfling.Graphics.Color;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "ColorRamp")]
    public class ParticleColorRamp : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID LerpIn { get; set; }

        [Serialize(Optional = true)]
        public ParticleDataID ColorOut { get; set; }

        [Serialize(Optional = true)]
        public bool Invert { get; set; }

        /// <summary>
        /// The ramp stops, spaced evenly from 0 to 1.
        /// </summary>
        [Serialize(Optional = true)]
        public Color[] Colors { get; set; }

        protected override unsafe void UpdateParticles(ParticleSystemState state, float dt,
                                                          int startIndex,
                                                          int count)
        {
            float* lerpInPtr =
                ((float*) ((int*) state.GetParticleData(LerpIn, ParticleDataType.Float)) +
                 startIndex);
            // Colors are written as Vector4 so the blend works on all four channels at once.
            Vector4* colorOutPtr =
                ((Vector4*) state.GetParticleData(ColorOut, ParticleDataType.Color)) + startIndex;
            fixed (Color* colorsPtr = Colors)
            {
                Vector4* colors = (Vector4*) colorsPtr;
                if(Invert)
                {
                    for(int i = 0; i < count; i++)
                    {
                        // Invert turns a value of 0.25 into 0.75, reversing the ramp.
                        float t = 1 - lerpInPtr[i];
                        t *= Colors.Length - 1;
                        int index = (int) t;
                        int nextIndex = index + 1 < Colors.Length ? index + 1 : index;
                        t -= index;
                        colorOutPtr[i] = colors[index]*
                                         (1 - t) + colors[nextIndex]*t;
                    }
                }
                else
                {
                    for(int i = 0; i < count; i++)
                    {
                        float t = lerpInPtr[i];
                        // With three colors and a value of 0.75, t becomes 1.5, index 1, nextIndex
                        // 2 and t 0.5, giving the midpoint of colors[1] and colors[2]. A value of
                        // 1 gives index 2, and nextIndex is clamped to 2, so the last color
                        // results.
                        t *= Colors.Length - 1;
                        int index = (int) t;
                        int nextIndex = index + 1 < Colors.Length ? index + 1 : index;
                        t -= index;
                        colorOutPtr[i] = colors[index]*
                                         (1 - t) + colors[nextIndex]*t;
                    }
                }
            }
        }
    }
}
