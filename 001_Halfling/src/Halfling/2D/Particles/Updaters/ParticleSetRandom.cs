/*
 * Updaters that write per-particle values into one particle data channel for particles startIndex
 * through startIndex+count-1: random values from a FlexRange, random HSV colors, a fixed
 * FlexValue, random points in or on a circle, and random velocities from speed and direction
 * ranges. Each one gets a typed pointer from state.GetParticleData, offsets it by startIndex and
 * overwrites count elements. The random-based updaters use the updater's Rand when it is set and
 * App.Rand otherwise. ParticleSetRandom and ParticleSetValue also implement IEditable, so their
 * range or value editor is drawn before the remaining members.
 */
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Graphics;
using Halfling.Random;
using Halfling.Serialization;
using System;
using System.Reflection;

namespace Halfling.Particles.Updaters
{
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetRandom")]
    public partial class ParticleSetRandom : BaseParticleDataUpdater, IEditable
    {
        /// <summary>
        /// Channel that receives the random values; it is requested with the data type chosen by
        /// Range.Type.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID DataOut { get; set; }

        /// <summary>
        /// Range.Type selects both the branch in UpdateParticles and which typed sub-range
        /// (FloatRange, Vector2DRange and so on) is sampled.
        /// </summary>
        [Serialize(Optional = true)]
        public FlexRange Range { get; set; }

        protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var r = Rand ?? App.Rand;
            switch (Range.Type)
            {
                // Angle values share the float path: they are sampled from FloatRange and stored
                // as floats.
                case ParticleDataType.Float:
                case ParticleDataType.Angle:
                    DoFloat(state, r, startIndex, count);
                    break;
                case ParticleDataType.Vector2D:
                    DoVector2D(state, r, startIndex, count);
                    break;
                case ParticleDataType.Vector3D:
                    DoVector3D(state, r, startIndex, count);
                    break;
                // Color values share the Vector4D path: they are sampled from Vector4DRange and
                // written through a Vector4D view of the channel.
                case ParticleDataType.Vector4D:
                case ParticleDataType.Color:
                    DoVector4DColor(state, r, startIndex, count);
                    break;
                case ParticleDataType.Int:
                    DoInt(state, r, startIndex, count);
                    break;
                case ParticleDataType.IntVector2D:
                    DoIntVector2D(state, r, startIndex, count);
                    break;
                case ParticleDataType.IntVector3D:
                    DoIntVector3D(state, r, startIndex, count);
                    break;
                case ParticleDataType.IntVector4D:
                    DoIntVector4D(state, r, startIndex, count);
                    break;
                // Any other Range.Type is rejected with ArgumentOutOfRangeException before any
                // particle is written.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each Do method draws one independent sample per particle; with count 0 nothing is
        /// written.
        /// </summary>
        private unsafe void DoFloat(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            // Because outData is offset by startIndex, index i addresses particle startIndex + i,
            // so the caller's range must fit inside the channel.
            var outData = (float*)state.GetParticleData(DataOut, ParticleDataType.Float) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.Single(Range.FloatRange);
        }

        private unsafe void DoVector2D(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (Vector2D*)state.GetParticleData(DataOut, ParticleDataType.Vector2D) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.Vector2D(Range.Vector2DRange);
        }

        private unsafe void DoVector3D(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (Vector3D*)state.GetParticleData(DataOut, ParticleDataType.Vector3D) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.Vector3D(Range.Vector3DRange);
        }

        private unsafe void DoVector4DColor(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (Vector4D*)state.GetParticleData(DataOut, ParticleDataType.Vector4D) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.Vector4D(Range.Vector4DRange);
        }

        private unsafe void DoInt(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (int*)state.GetParticleData(DataOut, ParticleDataType.Int) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.Int32(Range.IntRange);
        }

        private unsafe void DoIntVector2D(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (IntVector2D*)state.GetParticleData(DataOut, ParticleDataType.IntVector2D) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.IntVector2D(Range.IntVector2DRange);
        }

        private unsafe void DoIntVector3D(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (IntVector3D*)state.GetParticleData(DataOut, ParticleDataType.IntVector3D) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.IntVector3D(Range.IntVector3DRange);
        }

        private unsafe void DoIntVector4D(ParticleSystemState state, Rand r, int startIndex, int count)
        {
            var outData = (IntVector4D*)state.GetParticleData(DataOut, ParticleDataType.IntVector4D) + startIndex;
            for (int i = 0; i < count; ++i)
                outData[i] = r.IntVector4D(Range.IntVector4DRange);
        }
        /// <summary>
        /// Form factor comes from the editor factory's default for this type.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            return ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);
        }

        /// <summary>
        /// Draws the FlexRange editor first under the path curPath/Range and stores the edited
        /// value back into Range. It then lets the factory draw this object's other members under
        /// curPath and returns this object as the edited value.
        /// </summary>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            Range = (FlexRange)ef.OnEditorGui(gui, typeof(FlexRange), null, Range, $"{curPath}/Range", flags);
            ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, false, true);
            return this;
        }
    }

    /// <summary>
    /// Fills a Color channel with colors built by Color.FromHSVA from a hue, saturation, value and
    /// alpha that are each sampled separately.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetRandomHsvColor")]
    public class ParticleSetRandomHsvColor : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID ColorOut { get; set; }

        /// <summary>
        /// Each of the four ranges is sampled on its own for every particle. For example, a
        /// HueRange with equal min and max gives a fixed hue, while saturation, value and alpha
        /// still vary.
        /// </summary>
        [Serialize(Optional = true)]
        public Range<float> HueRange { get; set; }

        [Serialize(Optional = true)]
        public Range<float> SaturationRange { get; set; }

        [Serialize(Optional = true)]
        public Range<float> ValueRange { get; set; }

        [Serialize(Optional = true)]
        public Range<float> AlphaRange { get; set; }

        protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // This updater requests the channel as ParticleDataType.Color and writes Color values
            // directly.
            var outData = (Color*)state.GetParticleData(ColorOut, ParticleDataType.Color) + startIndex;
            var r = Rand ?? App.Rand;
            for (int i = 0; i < count; ++i)
            {
                var h = r.Single(HueRange);
                var s = r.Single(SaturationRange);
                var v = r.Single(ValueRange);
                var a = r.Single(AlphaRange);
                outData[i] = Color.FromHSVA(h, s, v, a);
            }
        }
    }

    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetValue")]
    public partial class ParticleSetValue : BaseParticleDataUpdater, IEditable
    {
        /// <summary>
        /// Channel that receives the constant; it is requested with the data type given by
        /// Value.Type.
        /// </summary>
        [Serialize(Optional = true)]
        public ParticleDataID DataOut { get; set; }

        /// <summary>
        /// Value.Type selects the branch, and the matching typed field (FloatValue, Vector2DValue
        /// and so on) is copied into every particle in the range.
        /// </summary>
        [Serialize(Optional = true)]
        public FlexValue Value { get; set; }

        protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            // Uses the same type mapping as ParticleSetRandom: Angle is written as float, Color as
            // Vector4D, and any other type throws ArgumentOutOfRangeException.
            switch (Value.Type)
            {
                case ParticleDataType.Float:
                case ParticleDataType.Angle:
                    {
                        var outData = (float*)state.GetParticleData(DataOut, ParticleDataType.Float) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.FloatValue;
                    }
                    break;
                case ParticleDataType.Vector2D:
                    {
                        var outData = (Vector2D*)state.GetParticleData(DataOut, ParticleDataType.Vector2D) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.Vector2DValue;
                    }
                    break;
                case ParticleDataType.Vector3D:
                    {
                        var outData = (Vector3D*)state.GetParticleData(DataOut, ParticleDataType.Vector3D) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.Vector3DValue;
                    }
                    break;
                case ParticleDataType.Vector4D:
                case ParticleDataType.Color:
                    {
                        var outData = (Vector4D*)state.GetParticleData(DataOut, ParticleDataType.Vector4D) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.Vector4DValue;
                    }
                    break;
                case ParticleDataType.Int:
                    {
                        var outData = (int*)state.GetParticleData(DataOut, ParticleDataType.Int) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.IntValue;
                    }
                    break;
                case ParticleDataType.IntVector2D:
                    {
                        var outData = (IntVector2D*)state.GetParticleData(DataOut, ParticleDataType.IntVector2D) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.IntVector2DValue;
                    }
                    break;
                case ParticleDataType.IntVector3D:
                    {
                        var outData = (IntVector3D*)state.GetParticleData(DataOut, ParticleDataType.IntVector3D) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.IntVector3DValue;
                    }
                    break;
                case ParticleDataType.IntVector4D:
                    {
                        var outData = (IntVector4D*)state.GetParticleData(DataOut, ParticleDataType.IntVector4D) + startIndex;
                        for (int i = 0; i < count; ++i)
                            outData[i] = Value.IntVector4DValue;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Form factor comes from the editor factory's default for this type.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            return ef.GetEditorFormFactor(GetType(), member, this, curPath, flags);
        }

        /// <summary>
        /// Uses the same editor order as ParticleSetRandom: the FlexValue editor at curPath/Value
        /// first, stored back into Value, then the remaining members.
        /// </summary>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
        {
            Value = (FlexValue)ef.OnEditorGui(gui, typeof(FlexValue), null, Value, $"{curPath}/Value", flags);
            ef.OnEditorGui(gui, GetType(), member, this, curPath, flags, false, true);
            return this;
        }
    }

    /// <summary>
    /// Writes 2D positions taken from Circle: points inside it from r.PointInside, or points on its
    /// edge when Perimeter is set.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetRandomCircle")]
    public class ParticleSetRandomCircle : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID LocationOut { get; set; }

        [Serialize(Optional = true)]
        public Circle Circle { get; set; }

        [Serialize(Optional = true)]
        public bool Perimeter { get; set; }

        protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var outData = (Vector2D*)state.GetParticleData(LocationOut, ParticleDataType.Vector2D) + startIndex;
            var r = Rand ?? App.Rand;
            if (Perimeter)
            {
                for (int i = 0; i < count; ++i)
                {
                    var ang = r.Angle();
                    // A random angle is turned into a direction by Vector2D.FromAngle, scaled by
                    // Radius and offset by Center, which places the point on the circle's edge.
                    outData[i] = Circle.Center + Vector2D.FromAngle((float)ang) * Circle.Radius;
                }
            }
            else
            {
                for (int i = 0; i < count; ++i)
                    outData[i] = r.PointInside(Circle);
            }
        }
    }

    /// <summary>
    /// Builds a 2D velocity for each particle from a speed sampled from Speed and a direction
    /// sampled from Direction.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    [SerialDerivedType(TypeName = "SetRandomVelocity")]
    public class ParticleSetRandomVelocity : BaseParticleDataUpdater
    {
        [Serialize(Optional = true)]
        public ParticleDataID VelocityOut { get; set; }

        [Serialize(Optional = true)]
        public Range<float> Speed { get; set; }

        [Serialize(Optional = true)]
        public Range<Angle> Direction { get; set; }

        protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
        {
            var outData = (Vector2D*)state.GetParticleData(VelocityOut, ParticleDataType.Vector2D) + startIndex;
            var r = Rand ?? App.Rand;
            for (int i = 0; i < count; ++i)
            {
                var s = r.Single(Speed);
                // Direction is a Range<Angle> sampled with r.Angle and cast to float for
                // FromAngle.
                var d = r.Angle(Direction);
                // The direction vector is scaled by the sampled speed.
                outData[i] = Vector2D.FromAngle((float)d) * s;
            }
        }
    }
}
