/*
 * Holds one particle parameter value of any of ten ParticleDataType kinds in a single tagged
 * struct: Type sits at offset 0 and every payload field overlaps at offset 8, so only the field
 * matching Type is meaningful. Each typed constructor zeroes the struct, sets Type and fills one
 * field. Equality, hashing, serialization and the editor all switch on Type and touch only that
 * field, throwing ArgumentOutOfRangeException for any other Type value. The stored form is a
 * "ValueType" entry plus a "Value" entry whose type depends on it, written by WriteTo and read
 * back by the private reader constructor.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace Halfling.Particles.Updaters
{
	/// <summary>
	/// Offsets are set by hand: offset 8 leaves room for Type ahead of the payload, and all payload
	/// fields share the same bytes, so the struct takes 8 bytes plus its largest payload, and
	/// writing one payload field overwrites the others.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct FlexValue : IGenericSerializable, IEditable
	{
		public FlexValue(float floatValue)
		{
			// Zeroing first meets the struct rule that every field is assigned before the
			// constructor ends, and clears the overlapped bytes beyond the chosen field so no
			// leftover data sits in the payload; the other typed constructors do the same.
			this = new FlexValue();
			Type = ParticleDataType.Float;
			FloatValue = floatValue;
		}

		public FlexValue(Angle angleValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.Angle;
			AngleValue = angleValue;
		}

		public FlexValue(Vector2D vector2DValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.Vector2D;
			Vector2DValue = vector2DValue;
		}

		public FlexValue(Vector3D vector3DValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.Vector3D;
			Vector3DValue = vector3DValue;
		}

		public FlexValue(Vector4D vector4DValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.Vector4D;
			Vector4DValue = vector4DValue;
		}

		public FlexValue(Color colorValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.Color;
			ColorValue = colorValue;
		}

		public FlexValue(int intValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.Int;
			IntValue = intValue;
		}

		public FlexValue(IntVector2D intVector2DValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.IntVector2D;
			IntVector2DValue = intVector2DValue;
		}

		public FlexValue(IntVector3D intVector3DValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.IntVector3D;
			IntVector3DValue = intVector3DValue;
		}

		public FlexValue(IntVector4D intVector4DValue)
		{
			this = new FlexValue();
			Type = ParticleDataType.IntVector4D;
			IntVector4DValue = intVector4DValue;
		}


		/// <summary>
		/// Called by the generic deserializer. It reads "ValueType" before "Value" because the tag
		/// decides which payload type to read, and a tag outside the ten handled kinds throws
		/// before any payload is read.
		/// </summary>
		[GenericConstructor]
		private FlexValue(GenericSerialReader reader)
		{
			this = new FlexValue();
			Type = reader.ReadFromPath<ParticleDataType>("ValueType");
			switch (Type)
			{
				case ParticleDataType.Float:
					FloatValue = reader.ReadFromPath<float>("Value");
					break;
				case ParticleDataType.Angle:
					AngleValue = reader.ReadFromPath<Angle>("Value");
					break;
				case ParticleDataType.Vector2D:
					Vector2DValue = reader.ReadFromPath<Vector2D>("Value");
					break;
				case ParticleDataType.Vector3D:
					Vector3DValue = reader.ReadFromPath<Vector3D>("Value");
					break;
				case ParticleDataType.Vector4D:
					Vector4DValue = reader.ReadFromPath<Vector4D>("Value");
					break;
				case ParticleDataType.Color:
					ColorValue = reader.ReadFromPath<Color>("Value");
					break;
				case ParticleDataType.Int:
					IntValue = reader.ReadFromPath<int>("Value");
					break;
				case ParticleDataType.IntVector2D:
					IntVector2DValue = reader.ReadFromPath<IntVector2D>("Value");
					break;
				case ParticleDataType.IntVector3D:
					IntVector3DValue = reader.ReadFromPath<IntVector3D>("Value");
					break;
				case ParticleDataType.IntVector4D:
					IntVector4DValue = reader.ReadFromPath<IntVector4D>("Value");
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		/// <summary>
		///     The Type of this parameter
		/// </summary>
		[FieldOffset(0)]
		public ParticleDataType Type;

		/// <summary>
		/// Payload fields are marked GenericIgnore; only the field picked by Type is stored,
		/// through WriteTo under the "Value" key.
		/// </summary>
		[FieldOffset(8), GenericIgnore]
		public float FloatValue;

		[FieldOffset(8), GenericIgnore]
		public Angle AngleValue;

		[FieldOffset(8), GenericIgnore]
		public Vector2D Vector2DValue;
		[FieldOffset(8), GenericIgnore]
		public Vector3D Vector3DValue;
		[FieldOffset(8), GenericIgnore]
		public Vector4D Vector4DValue;
		[FieldOffset(8), GenericIgnore]
		public Color ColorValue;
		[FieldOffset(8), GenericIgnore]
		public int IntValue;
		[FieldOffset(8), GenericIgnore]
		public IntVector2D IntVector2DValue;
		[FieldOffset(8), GenericIgnore]
		public IntVector3D IntVector3DValue;
		[FieldOffset(8), GenericIgnore]
		public IntVector4D IntVector4DValue;


		public override bool Equals(object obj)
		{
			return obj is FlexValue value && Equals(value);
		}

		/// <summary>
		/// Two values are equal only with the same Type, and then only the active field is
		/// compared. The rest of the overlapped bytes is ignored, which matters after the editor
		/// switches Type without clearing the payload.
		/// </summary>
		public bool Equals(FlexValue other)
		{
			if (Type != other.Type)
				return false;

			switch (Type)
			{
				case ParticleDataType.Float:
					return FloatValue.Equals(other.FloatValue);
				case ParticleDataType.Angle:
					return AngleValue.Equals(other.AngleValue);
				case ParticleDataType.Vector2D:
					return Vector2DValue.Equals(other.Vector2DValue);
				case ParticleDataType.Vector3D:
					return Vector3DValue.Equals(other.Vector3DValue);
				case ParticleDataType.Vector4D:
					return Vector4DValue.Equals(other.Vector4DValue);
				case ParticleDataType.Color:
					return ColorValue.Equals(other.ColorValue);
				case ParticleDataType.Int:
					return IntValue.Equals(other.IntValue);
				case ParticleDataType.IntVector2D:
					return IntVector2DValue.Equals(other.IntVector2DValue);
				case ParticleDataType.IntVector3D:
					return IntVector3DValue.Equals(other.IntVector3DValue);
				case ParticleDataType.IntVector4D:
					return IntVector4DValue.Equals(other.IntVector4DValue);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public override int GetHashCode()
		{
			// Scaling the Type hash by 397 before the XOR helps keep same-payload values of
			// different types apart; the product wraps silently in the default unchecked context.
			// For an Int value 5 and a Type hash of 2, the result is 794 ^ 5 = 799.
			var hash = Type.GetHashCode() * 397;
			switch (Type)
			{
				case ParticleDataType.Float:
					return hash ^ FloatValue.GetHashCode();
				case ParticleDataType.Angle:
					return hash ^ AngleValue.GetHashCode();
				case ParticleDataType.Vector2D:
					return hash ^ Vector2DValue.GetHashCode();
				case ParticleDataType.Vector3D:
					return hash ^ Vector3DValue.GetHashCode();
				case ParticleDataType.Vector4D:
					return hash ^ Vector4DValue.GetHashCode();
				case ParticleDataType.Color:
					return hash ^ ColorValue.GetHashCode();
				case ParticleDataType.Int:
					return hash ^ IntValue.GetHashCode();
				case ParticleDataType.IntVector2D:
					return hash ^ IntVector2DValue.GetHashCode();
				case ParticleDataType.IntVector3D:
					return hash ^ IntVector3DValue.GetHashCode();
				case ParticleDataType.IntVector4D:
					return hash ^ IntVector4DValue.GetHashCode();
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Mirror of the reader constructor: the tag goes under "ValueType" and the active field
		/// under "Value", so key names here and there must change together.
		/// </summary>
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			writer.WriteToPath("ValueType", Type);
			switch (Type)
			{
				case ParticleDataType.Float:
					writer.WriteToPath("Value", FloatValue);
					break;
				case ParticleDataType.Angle:
					writer.WriteToPath("Value", AngleValue);
					break;
				case ParticleDataType.Vector2D:
					writer.WriteToPath("Value", Vector2DValue);
					break;
				case ParticleDataType.Vector3D:
					writer.WriteToPath("Value", Vector3DValue);
					break;
				case ParticleDataType.Vector4D:
					writer.WriteToPath("Value", Vector4DValue);
					break;
				case ParticleDataType.Color:
					writer.WriteToPath("Value", ColorValue);
					break;
				case ParticleDataType.Int:
					writer.WriteToPath("Value", IntValue);
					break;
				case ParticleDataType.IntVector2D:
					writer.WriteToPath("Value", IntVector2DValue);
					break;
				case ParticleDataType.IntVector3D:
					writer.WriteToPath("Value", IntVector3DValue);
					break;
				case ParticleDataType.IntVector4D:
					writer.WriteToPath("Value", IntVector4DValue);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}


		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath,
			EditorFlags flags)
		{
			// Returns Below whatever member, path or flags are passed.
			return EditorFormFactor.Below;
		}

		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
		{
			// Type is edited first, so a newly picked kind already gets its own Value editor in
			// the same pass. The payload bytes are not cleared, so the new field starts out as the
			// old bytes read as the new type.
			using (gui.InlineLabelLayout("Type"))
				Type = (ParticleDataType) ef.OnEditorGui(gui, typeof(ParticleDataType), Type, curPath + "/Type", flags);

			using (gui.InlineLabelLayout("Value"))
				switch (Type)
				{
					case ParticleDataType.Float:
						FloatValue =
							(float) ef.OnEditorGui(gui, typeof(float), FloatValue, curPath + "/Value", flags);
						break;
					case ParticleDataType.Angle:
						AngleValue =
							(Angle) ef.OnEditorGui(gui, typeof(Angle), AngleValue, curPath + "/Value", flags);
						break;
					case ParticleDataType.Vector2D:
						Vector2DValue = (Vector2D) ef.OnEditorGui(gui, typeof(Vector2D), Vector2DValue,
							curPath + "/Value", flags);
						break;
					case ParticleDataType.Vector3D:
						Vector3DValue = (Vector3D) ef.OnEditorGui(gui, typeof(Vector3D), Vector3DValue,
							curPath + "/Value", flags);
						break;
					case ParticleDataType.Vector4D:
						Vector4DValue = (Vector4D) ef.OnEditorGui(gui, typeof(Vector4D), Vector4DValue,
							curPath + "/Value", flags);
						break;
					case ParticleDataType.Color:
						ColorValue =
							(Color) ef.OnEditorGui(gui, typeof(Color), ColorValue, curPath + "/Value", flags);
						break;
					case ParticleDataType.Int:
						IntValue =
							(int) ef.OnEditorGui(gui, typeof(int), IntValue, curPath + "/Value", flags);
						break;
					case ParticleDataType.IntVector2D:
						IntVector2DValue = (IntVector2D) ef.OnEditorGui(gui, typeof(IntVector2D), IntVector2DValue,
							curPath + "/Value", flags);
						break;
					case ParticleDataType.IntVector3D:
						IntVector3DValue = (IntVector3D) ef.OnEditorGui(gui, typeof(IntVector3D), IntVector3DValue,
							curPath + "/Value", flags);
						break;
					case ParticleDataType.IntVector4D:
						IntVector4DValue = (IntVector4D) ef.OnEditorGui(gui, typeof(IntVector4D), IntVector4DValue,
							curPath + "/Value", flags);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

			// Returned boxed as a copy of the struct; callers keep the edits only by storing this
			// return value.
			return this;
		}


		/// <summary>
		/// Matches Equals except in the comparisons used: float payloads use ==, so two Float
		/// values holding NaN are unequal here yet equal through Equals. Angle payloads are
		/// compared through Equals.
		/// </summary>
		public static bool operator ==(FlexValue left, FlexValue right)
		{
			var type = left.Type;
			if (type != right.Type)
				return false;

			switch (type)
			{
				case ParticleDataType.Float:
					return left.FloatValue == right.FloatValue;
				case ParticleDataType.Angle:
					return left.AngleValue.Equals(right.AngleValue);
				case ParticleDataType.Vector2D:
					return left.Vector2DValue == right.Vector2DValue;
				case ParticleDataType.Vector3D:
					return left.Vector3DValue == right.Vector3DValue;
				case ParticleDataType.Vector4D:
					return left.Vector4DValue == right.Vector4DValue;
				case ParticleDataType.Color:
					return left.ColorValue == right.ColorValue;
				case ParticleDataType.Int:
					return left.IntValue == right.IntValue;
				case ParticleDataType.IntVector2D:
					return left.IntVector2DValue == right.IntVector2DValue;
				case ParticleDataType.IntVector3D:
					return left.IntVector3DValue == right.IntVector3DValue;
				case ParticleDataType.IntVector4D:
					return left.IntVector4DValue == right.IntVector4DValue;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static bool operator !=(FlexValue left, FlexValue right)
		{
			return !(left == right);
		}
	}
}
