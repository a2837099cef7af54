/*
 * Maps a per-particle float input onto a configured range and writes the result into another
 * particle data stream, one slice of particles at a time. UpdateParticles reads the LerpIn stream
 * as floats, then branches on Range.Type to a typed helper. That helper fetches DataOut with the
 * matching element type and fills count entries starting at startIndex. Each helper computes
 * origin + away * t, where origin and away come from Range's Min and Max, and Invert swaps their
 * roles. The explicit IEditable members let the editor draw Range as its own sub-editor next to
 * the serialized properties.
 */
using System;
using System.Numerics;
using System.Reflection;
using DotNetFix.System.Numerics.Unsafe;
using Halfling.Core;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Serialization;
using Halfling.View;
using Color=Halfling.Graphics.Color;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "Lerp")]
    public partial class ParticleLerp : BaseParticleDataUpdater
    {
        /// <summary>
        /// Stream holding the interpolation factor for each particle; it is always read as floats,
        /// whatever Range.Type is.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID LerpIn { get; set; }

        /// <summary>
        /// Stream that receives the interpolated values; the helpers reinterpret it through a
        /// pointer of the type chosen by Range.Type, so its element type has to match.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID DataOut { get; set; }

        /// <summary>
        /// When true, an input of 0 maps to Range's Max and an input of 1 maps to its Min.
        /// </summary>
        [Serialize(Optional = true)]
        public bool Invert { get; set; }

        /// <summary>
        /// Processes particles startIndex through startIndex + count - 1; the pointers are offset
        /// by startIndex so every helper indexes its slice from zero.
        /// </summary>
        protected override unsafe void UpdateParticles(ParticleSystemState state,
                                                          float dt, int startIndex,
                                                          int count)
        {
            float* lerpInPtr = (float*) state.GetParticleData(LerpIn, ParticleDataType.Float) + startIndex;
            // Float and Angle share the scalar path, and Vector4D and Color share the
            // four-component path; any other type throws ArgumentOutOfRangeException.
            switch(Range.Type)
            {
                case ParticleDataType.Float:
                case ParticleDataType.Angle:
                    DoFloat(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.Vector2D:
                    DoVector2D(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.Vector3D:
                    DoVector3D(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.Vector4D:
                case ParticleDataType.Color:
                    DoVector4DColor(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.Int:
                    DoInt(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.IntVector2D:
                    DoIntVector2D(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.IntVector3D:
                    DoIntVector3D(state, lerpInPtr, startIndex, count);
                    break;
                case ParticleDataType.IntVector4D:
                    DoIntVector4D(state, lerpInPtr, startIndex, count);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private unsafe void DoFloat(ParticleSystemState state, float* lerpInPtr,
                                      int startIndex, int count)
        {
            // DataOut is fetched as Float and viewed as floats starting at this slice.
            float* dataOutPtr =
                ((float*) ((int*) state.GetParticleData(DataOut, ParticleDataType.Float)) +
                 startIndex);
            // origin is the value at t = 0 and away is the full span, so t = 1 reaches the other
            // end. Example: Min 2, Max 10, t 0.25 gives 2 + 8 * 0.25 = 4; with Invert it gives 10
            // + (-8) * 0.25 = 8.
            float origin, away;
            if(Invert)
            {
                origin = Range.FloatRange.Max;
                away = Range.FloatRange.Min - Range.FloatRange.Max;
            }
            else
            {
                origin = Range.FloatRange.Min;
                away = Range.FloatRange.Max - Range.FloatRange.Min;
            }
            // The factor is not clamped, so inputs outside 0..1 go past the range ends: with Min
            // 2, Max 10 and t 1.5 the result is 14.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + away*lerpInPtr[i];
        }

        private unsafe void DoVector2D(ParticleSystemState state,
                                         float* lerpInPtr, int startIndex, int count)
        {
            Vector2* dataOutPtr =
                ((Vector2*) state.GetParticleData(DataOut, ParticleDataType.Vector2D)) +
                startIndex;
            // Same origin and span scheme as DoFloat, applied to each component after converting
            // the range ends to System.Numerics.Vector2.
            Vector2 origin, away;
            if(Invert)
            {
                origin = (Vector2) Range.Vector2DRange.Max;
                away = (Vector2) (Range.Vector2DRange.Min - Range.Vector2DRange.Max);
            }
            else
            {
                origin = (Vector2) Range.Vector2DRange.Min;
                away = (Vector2) (Range.Vector2DRange.Max - Range.Vector2DRange.Min);
            }
            // Every component is scaled by the same factor, so the result moves along the straight
            // segment between the two ends.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + away*lerpInPtr[i];
        }

        private unsafe void DoVector3D(ParticleSystemState state,
                                         float* lerpInPtr, int startIndex, int count)
        {
            Vector3* dataOutPtr =
                ((Vector3*) state.GetParticleData(DataOut, ParticleDataType.Vector3D)) +
                startIndex;
            // Three-component version of the same mapping, using System.Numerics.Vector3.
            Vector3 origin, away;
            if(Invert)
            {
                origin = (Vector3) Range.Vector3DRange.Max;
                away = (Vector3) (Range.Vector3DRange.Min - Range.Vector3DRange.Max);
            }
            else
            {
                origin = (Vector3) Range.Vector3DRange.Min;
                away = (Vector3) (Range.Vector3DRange.Max - Range.Vector3DRange.Min);
            }
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + away*lerpInPtr[i];
        }

        private unsafe void DoVector4DColor(ParticleSystemState state,
                                              float* lerpInPtr, int startIndex, int count)
        {
            Vector4* dataOutPtr =
                ((Vector4*) state.GetParticleData(DataOut, ParticleDataType.Vector4D)) +
                startIndex;
            // Both Vector4D and Color ranges are read through Vector4DRange, and the output is
            // always fetched as Vector4D.
            Vector4 origin, away;
            if(Invert)
            {
                origin = (Vector4) Range.Vector4DRange.Max;
                away = (Vector4) (Range.Vector4DRange.Min - Range.Vector4DRange.Max);
            }
            else
            {
                origin = (Vector4) Range.Vector4DRange.Min;
                away = (Vector4) (Range.Vector4DRange.Max - Range.Vector4DRange.Min);
            }
            // All four components are interpolated with the same factor.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + away*lerpInPtr[i];
        }

        private unsafe void DoInt(ParticleSystemState state,
                                    float* lerpInPtr, int startIndex, int count)
        {
            int* dataOutPtr =
                ((int*) state.GetParticleData(DataOut, ParticleDataType.Int)) +
                startIndex;
            // The span is computed in integers, and multiplying it by the float factor yields a
            // float before the final cast.
            int origin, away;
            if(Invert)
            {
                origin = Range.IntRange.Max;
                away = Range.IntRange.Min - Range.IntRange.Max;
            }
            else
            {
                origin = Range.IntRange.Min;
                away = Range.IntRange.Max - Range.IntRange.Min;
            }
            // The cast to int truncates toward zero. Example: Min 0, Max 5, t 0.5 gives 2.5,
            // stored as 2; inverted, 5 + (-5) * 0.5 = 2.5 is also stored as 2.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = (int) (origin + away*lerpInPtr[i]);
        }

        private unsafe void DoIntVector2D(ParticleSystemState state,
                                            float* lerpInPtr, int startIndex, int count)
        {
            IntVector2D* dataOutPtr =
                ((IntVector2D*) state.GetParticleData(DataOut, ParticleDataType.IntVector2D)) +
                startIndex;
            // The integer ends stay exact in origin; only the span is converted to the float
            // Vector2D for scaling.
            IntVector2D origin, away;
            if(Invert)
            {
                origin = Range.IntVector2DRange.Max;
                away = Range.IntVector2DRange.Min - Range.IntVector2DRange.Max;
            }
            else
            {
                origin = Range.IntVector2DRange.Min;
                away = Range.IntVector2DRange.Max - Range.IntVector2DRange.Min;
            }
            // The scaled span is converted back to IntVector2D before it is added, so conversion
            // only affects the offset from origin and never origin itself.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + (IntVector2D) ((Vector2D) away*lerpInPtr[i]);
        }

        private unsafe void DoIntVector3D(ParticleSystemState state,
                                            float* lerpInPtr, int startIndex, int count)
        {
            IntVector3D* dataOutPtr =
                ((IntVector3D*) state.GetParticleData(DataOut, ParticleDataType.IntVector3D)) +
                startIndex;
            // Same scheme as DoIntVector2D, with three components.
            IntVector3D origin, away;
            if(Invert)
            {
                origin = Range.IntVector3DRange.Max;
                away = Range.IntVector3DRange.Min - Range.IntVector3DRange.Max;
            }
            else
            {
                origin = Range.IntVector3DRange.Min;
                away = Range.IntVector3DRange.Max - Range.IntVector3DRange.Min;
            }
            // The span is scaled as a Vector3D, converted to IntVector3D, then added to the exact
            // origin.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + (IntVector3D) ((Vector3D) away*lerpInPtr[i]);
        }

        private unsafe void DoIntVector4D(ParticleSystemState state,
                                            float* lerpInPtr, int startIndex, int count)
        {
            IntVector4D* dataOutPtr =
                ((IntVector4D*) state.GetParticleData(DataOut, ParticleDataType.IntVector4D)) +
                startIndex;
            // Four-component version of the integer vector mapping.
            IntVector4D origin, away;
            if(Invert)
            {
                origin = Range.IntVector4DRange.Max;
                away = Range.IntVector4DRange.Min - Range.IntVector4DRange.Max;
            }
            else
            {
                origin = Range.IntVector4DRange.Min;
                away = Range.IntVector4DRange.Max - Range.IntVector4DRange.Min;
            }
            // The span is scaled as a Vector4D, converted to IntVector4D, then added to the exact
            // origin.
            for(int i = 0; i < count; i++)
                dataOutPtr[i] = origin + (IntVector4D) ((Vector4D) away*lerpInPtr[i]);
        }

        /// <summary>
        /// Asks the factory for a form factor that inlines neither this updater nor its members.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory factory,
                                                       MemberInfo member,
                                                       string curPath,
                                                       EditorFlags flags)
        {
            return factory.GetEditorFormFactor(GetType(), member, this, curPath, flags,
                                               inlineItself: false,
                                               inlineMembers: false);
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory factory,
                                     MemberInfo member,
                                     string curPath, EditorFlags flags)
        {
            // Range is drawn first as a separate FlexRange editor under curPath + "/Range", and
            // the edited value is assigned back before the remaining members are drawn.
            Range = (FlexRange) factory.OnEditorGui(gui, typeof(FlexRange), null,
                                                    Range, curPath + "/Range",
                                                    flags,
                                                    inlineItself: false,
                                                    inlineMembers: false);
            // The other members are then drawn inline under curPath, and the factory's result is
            // returned to the caller.
            return factory.OnEditorGui(gui, GetType(), member, this, curPath, flags,
                                       inlineItself: false,
                                       inlineMembers: true);
        }
    }
}
