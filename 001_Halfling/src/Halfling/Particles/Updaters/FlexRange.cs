/*
 * Holds one min/max range whose element type is picked at run time from the ten particle data
 * types handled here, and Type records which typed range field is live. Each public constructor
 * zero-fills the struct, sets Type and fills the one matching field. Every other member switches
 * on Type and touches only that field. The generic serializer writes Type under ValueType,
 * followed by FromValue and ToValue, and the private reader constructor reads them back in the
 * same shape. Equality, hashing and the editor GUI all follow the same switch, so a new data type
 * needs a case in each of them.
 */
using System;
using System.Runtime.InteropServices;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Particles.Updaters
{
    /// <summary>
    /// An explicit union of the Range struct for each of the explicity supported particle data types.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public partial struct FlexRange : IGenericSerializable, IEditable
    {
        /// <summary>
        /// The this() call zero-fills every field first, which a struct constructor needs before it
        /// may assign members; any range not set here keeps its default value.
        /// </summary>
        public FlexRange(Range<float> floatRange):this()
        {
            // Type must name the field written on the next line, because every later switch reads
            // only the field that Type selects.
            Type = ParticleDataType.Float;
            FloatRange = floatRange;
        }

        public FlexRange(Range<Angle> angleRange):this()
        {
            Type = ParticleDataType.Angle;
            AngleRange = angleRange;
        }

        public FlexRange(Range<Vector2D> vector2DRange):this()
        {
            Type = ParticleDataType.Vector2D;
            Vector2DRange = vector2DRange;
        }

        public FlexRange(Range<Vector3D> vector3DRange):this()
        {
            Type = ParticleDataType.Vector3D;
            Vector3DRange = vector3DRange;
        }

        public FlexRange(Range<Vector4D> vector4DRange):this()
        {
            Type = ParticleDataType.Vector4D;
            Vector4DRange = vector4DRange;
        }

        public FlexRange(Range<Color> colorRange):this()
        {
            Type = ParticleDataType.Color;
            ColorRange = colorRange;
        }

        public FlexRange(Range<int> intRange):this()
        {
            Type = ParticleDataType.Int;
            IntRange = intRange;
        }

        public FlexRange(Range<IntVector2D> intVector2DRange):this()
        {
            Type = ParticleDataType.IntVector2D;
            IntVector2DRange = intVector2DRange;
        }

        public FlexRange(Range<IntVector3D> intVector3DRange):this()
        {
            Type = ParticleDataType.IntVector3D;
            IntVector3DRange = intVector3DRange;
        }

        public FlexRange(Range<IntVector4D> intVector4DRange):this()
        {
            Type = ParticleDataType.IntVector4D;
            IntVector4DRange = intVector4DRange;
        }

        /// <summary>
        /// The generic serializer calls this to rebuild a value from the paths WriteTo emits; it
        /// starts from this() so that only Min and Max of the selected range need filling.
        /// </summary>
        [GenericConstructor]
        private FlexRange(GenericSerialReader reader):this()
        {
            // ValueType is read before anything else because it decides which typed read, and
            // which field, takes FromValue and ToValue.
            Type = reader.ReadFromPath<ParticleDataType>("ValueType");
            switch (Type)
            {
                case ParticleDataType.Float:
                    // FromValue fills Min and ToValue fills Max, mirroring WriteTo; swapping the
                    // keys in only one of the two places would invert every loaded range.
                    FloatRange.Min = reader.ReadFromPath<float>("FromValue");
                    FloatRange.Max = reader.ReadFromPath<float>("ToValue");
                    break;
                case ParticleDataType.Angle:
                    AngleRange.Min = reader.ReadFromPath<Angle>("FromValue");
                    AngleRange.Max = reader.ReadFromPath<Angle>("ToValue");
                    break;
                case ParticleDataType.Vector2D:
                    Vector2DRange.Min = reader.ReadFromPath<Vector2D>("FromValue");
                    Vector2DRange.Max = reader.ReadFromPath<Vector2D>("ToValue");
                    break;
                case ParticleDataType.Vector3D:
                    Vector3DRange.Min = reader.ReadFromPath<Vector3D>("FromValue");
                    Vector3DRange.Max = reader.ReadFromPath<Vector3D>("ToValue");
                    break;
                case ParticleDataType.Vector4D:
                    Vector4DRange.Min = reader.ReadFromPath<Vector4D>("FromValue");
                    Vector4DRange.Max = reader.ReadFromPath<Vector4D>("ToValue");
                    break;
                case ParticleDataType.Color:
                    ColorRange.Min = reader.ReadFromPath<Color>("FromValue");
                    ColorRange.Max = reader.ReadFromPath<Color>("ToValue");
                    break;
                case ParticleDataType.Int:
                    IntRange.Min = reader.ReadFromPath<int>("FromValue");
                    IntRange.Max = reader.ReadFromPath<int>("ToValue");
                    break;
                case ParticleDataType.IntVector2D:
                    IntVector2DRange.Min = reader.ReadFromPath<IntVector2D>("FromValue");
                    IntVector2DRange.Max = reader.ReadFromPath<IntVector2D>("ToValue");
                    break;
                case ParticleDataType.IntVector3D:
                    IntVector3DRange.Min = reader.ReadFromPath<IntVector3D>("FromValue");
                    IntVector3DRange.Max = reader.ReadFromPath<IntVector3D>("ToValue");
                    break;
                case ParticleDataType.IntVector4D:
                    IntVector4DRange.Min = reader.ReadFromPath<IntVector4D>("FromValue");
                    IntVector4DRange.Max = reader.ReadFromPath<IntVector4D>("ToValue");
                    break;
                // A stored ValueType outside these ten cases stops loading with
                // ArgumentOutOfRangeException rather than producing a range of unknown type.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only a boxed FlexRange can compare equal; any other object, null included, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FlexRange range && Equals(range);
        }

        /// <summary>
        /// Two values are equal only when Type matches and the live range matches; the other fields
        /// are never compared, so leftover data in them has no effect.
        /// </summary>
        public bool Equals(FlexRange other)
        {
            if (Type != other.Type)
                return false;
            switch (Type)
            {
                case ParticleDataType.Float:
                    return FloatRange.Equals(other.FloatRange);
                case ParticleDataType.Angle:
                    return AngleRange.Equals(other.AngleRange);
                case ParticleDataType.Vector2D:
                    return Vector2DRange.Equals(other.Vector2DRange);
                case ParticleDataType.Vector3D:
                    return Vector3DRange.Equals(other.Vector3DRange);
                case ParticleDataType.Vector4D:
                    return Vector4DRange.Equals(other.Vector4DRange);
                case ParticleDataType.Color:
                    return ColorRange.Equals(other.ColorRange);
                case ParticleDataType.Int:
                    return IntRange.Equals(other.IntRange);
                case ParticleDataType.IntVector2D:
                    return IntVector2DRange.Equals(other.IntVector2DRange);
                case ParticleDataType.IntVector3D:
                    return IntVector3DRange.Equals(other.IntVector3DRange);
                case ParticleDataType.IntVector4D:
                    return IntVector4DRange.Equals(other.IntVector4DRange);
                // Both sides have the same Type at this point, so an unrecognised value throws
                // instead of being compared.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Combines Type with the hash of the live range only, the same parts that Equals compares,
        /// so equal values always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap on overflow instead of throwing if the build
            // enables overflow checking.
            unchecked
            {
                // Example: a Type whose integer value is 3 gives 3 * 397 = 1191, which is then
                // XORed with the range's hash.
                var hashCode = (int) Type;
                switch (Type)
                {
                    case ParticleDataType.Float:
                        return (hashCode * 397) ^ FloatRange.GetHashCode();
                    case ParticleDataType.Angle:
                        return (hashCode * 397) ^ AngleRange.GetHashCode();
                    case ParticleDataType.Vector2D:
                        return (hashCode * 397) ^ Vector2DRange.GetHashCode();
                    case ParticleDataType.Vector3D:
                        return (hashCode * 397) ^ Vector3DRange.GetHashCode();
                    case ParticleDataType.Vector4D:
                        return (hashCode * 397) ^ Vector4DRange.GetHashCode();
                    case ParticleDataType.Color:
                        return (hashCode * 397) ^ ColorRange.GetHashCode();
                    case ParticleDataType.Int:
                        return (hashCode * 397) ^ IntRange.GetHashCode();
                    case ParticleDataType.IntVector2D:
                        return (hashCode * 397) ^ IntVector2DRange.GetHashCode();
                    case ParticleDataType.IntVector3D:
                        return (hashCode * 397) ^ IntVector3DRange.GetHashCode();
                    case ParticleDataType.IntVector4D:
                        return (hashCode * 397) ^ IntVector4DRange.GetHashCode();
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// ValueType is written first so the reader constructor can pick its case before it reads
        /// FromValue and ToValue; these path strings must stay identical to the ones read there.
        /// </summary>
        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.WriteToPath("ValueType", Type);
            switch (Type)
            {
                case ParticleDataType.Float:
                    writer.WriteToPath("FromValue", FloatRange.Min);
                    writer.WriteToPath("ToValue", FloatRange.Max);
                    break;
                case ParticleDataType.Angle:
                    writer.WriteToPath("FromValue", AngleRange.Min);
                    writer.WriteToPath("ToValue", AngleRange.Max);
                    break;
                case ParticleDataType.Vector2D:
                    writer.WriteToPath("FromValue", Vector2DRange.Min);
                    writer.WriteToPath("ToValue", Vector2DRange.Max);
                    break;
                case ParticleDataType.Vector3D:
                    writer.WriteToPath("FromValue", Vector3DRange.Min);
                    writer.WriteToPath("ToValue", Vector3DRange.Max);
                    break;
                case ParticleDataType.Vector4D:
                    writer.WriteToPath("FromValue", Vector4DRange.Min);
                    writer.WriteToPath("ToValue", Vector4DRange.Max);
                    break;
                case ParticleDataType.Color:
                    writer.WriteToPath("FromValue", ColorRange.Min);
                    writer.WriteToPath("ToValue", ColorRange.Max);
                    break;
                case ParticleDataType.Int:
                    writer.WriteToPath("FromValue", IntRange.Min);
                    writer.WriteToPath("ToValue", IntRange.Max);
                    break;
                case ParticleDataType.IntVector2D:
                    writer.WriteToPath("FromValue", IntVector2DRange.Min);
                    writer.WriteToPath("ToValue", IntVector2DRange.Max);
                    break;
                case ParticleDataType.IntVector3D:
                    writer.WriteToPath("FromValue", IntVector3DRange.Min);
                    writer.WriteToPath("ToValue", IntVector3DRange.Max);
                    break;
                case ParticleDataType.IntVector4D:
                    writer.WriteToPath("FromValue", IntVector4DRange.Min);
                    writer.WriteToPath("ToValue", IntVector4DRange.Max);
                    break;
                // An unrecognised Type throws here instead of writing a ValueType with no values
                // after it.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Always asks for the editor to be placed Below, whatever member, path or flags are
        /// passed.
        /// </summary>
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member,
            string curPath, EditorFlags flags)
        {
            return EditorFormFactor.Below;
        }

        /// <summary>
        /// Draws three labelled rows: the Type selector first, then From Value and To Value for
        /// whatever Type holds after that first row.
        /// </summary>
        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            using (gui.InlineLabelLayout("Type"))
                Type = (ParticleDataType) ef.OnEditorGui(gui, typeof(ParticleDataType), Type, $"{curPath}/Type", flags);
            using (gui.InlineLabelLayout("From Value"))
            {
                // Each branch passes the current Min to the factory and casts the returned object
                // back, so the factory has to return the same type it was given or the cast
                // throws.
                switch (Type)
                {
                    case ParticleDataType.Float:
                        FloatRange.Min = (float) ef.OnEditorGui(gui, typeof(float), FloatRange.Min,
                            $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.Angle:
                        AngleRange.Min = (Angle) ef.OnEditorGui(gui, typeof(Angle), AngleRange.Min,
                            $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.Vector2D:
                        Vector2DRange.Min = (Vector2D) ef.OnEditorGui(gui, typeof(Vector2D), Vector2DRange.Min,
                            $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.Vector3D:
                        Vector3DRange.Min = (Vector3D) ef.OnEditorGui(gui, typeof(Vector3D), Vector3DRange.Min,
                            $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.Vector4D:
                        Vector4DRange.Min = (Vector4D) ef.OnEditorGui(gui, typeof(Vector4D), Vector4DRange.Min,
                            $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.Color:
                        ColorRange.Min = (Color) ef.OnEditorGui(gui, typeof(Color), ColorRange.Min,
                            $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.Int:
                        IntRange.Min =
                            (int) ef.OnEditorGui(gui, typeof(int), IntRange.Min, $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.IntVector2D:
                        IntVector2DRange.Min = (IntVector2D) ef.OnEditorGui(gui, typeof(IntVector2D),
                            IntVector2DRange.Min, $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.IntVector3D:
                        IntVector3DRange.Min = (IntVector3D) ef.OnEditorGui(gui, typeof(IntVector3D),
                            IntVector3DRange.Min, $"{curPath}/FromValue", flags);
                        break;
                    case ParticleDataType.IntVector4D:
                        IntVector4DRange.Min = (IntVector4D) ef.OnEditorGui(gui, typeof(IntVector4D),
                            IntVector4DRange.Min, $"{curPath}/FromValue", flags);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Mirrors the From Value switch for Max, under the ToValue path.
            using (gui.InlineLabelLayout("To Value"))
            {
                switch (Type)
                {
                    case ParticleDataType.Float:
                        FloatRange.Max = (float)ef.OnEditorGui(gui, typeof(float), FloatRange.Max,
                            $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.Angle:
                        AngleRange.Max = (Angle)ef.OnEditorGui(gui, typeof(Angle), AngleRange.Max,
                            $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.Vector2D:
                        Vector2DRange.Max = (Vector2D)ef.OnEditorGui(gui, typeof(Vector2D), Vector2DRange.Max,
                            $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.Vector3D:
                        Vector3DRange.Max = (Vector3D)ef.OnEditorGui(gui, typeof(Vector3D), Vector3DRange.Max,
                            $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.Vector4D:
                        Vector4DRange.Max = (Vector4D)ef.OnEditorGui(gui, typeof(Vector4D), Vector4DRange.Max,
                            $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.Color:
                        ColorRange.Max = (Color)ef.OnEditorGui(gui, typeof(Color), ColorRange.Max,
                            $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.Int:
                        IntRange.Max =
                            (int)ef.OnEditorGui(gui, typeof(int), IntRange.Max, $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.IntVector2D:
                        IntVector2DRange.Max = (IntVector2D)ef.OnEditorGui(gui, typeof(IntVector2D),
                            IntVector2DRange.Max, $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.IntVector3D:
                        IntVector3DRange.Max = (IntVector3D)ef.OnEditorGui(gui, typeof(IntVector3D),
                            IntVector3DRange.Max, $"{curPath}/ToValue", flags);
                        break;
                    case ParticleDataType.IntVector4D:
                        IntVector4DRange.Max = (IntVector4D)ef.OnEditorGui(gui, typeof(IntVector4D),
                            IntVector4DRange.Max, $"{curPath}/ToValue", flags);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // The edits were made to this struct instance, so returning this hands the updated
            // value back for the caller to store.
            return this;
        }
        
        /// <summary>
        /// Both operators defer to Equals(FlexRange), so they follow its rule of comparing only
        /// Type and the live range.
        /// </summary>
        public static bool operator ==(FlexRange left, FlexRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FlexRange left, FlexRange right)
        {
            return !left.Equals(right);
        }
    }
}
