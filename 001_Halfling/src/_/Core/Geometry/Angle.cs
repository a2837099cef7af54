/*
 * A float value held in radians, with degree conversion, comparison and equality on that raw
 * float, and easing helpers that run Mathx on the radian values. Binary and object-bits streams
 * store the bare float, while object text writes degrees with a "d" suffix and reads back text
 * with a "d" suffix, an "r" suffix or no suffix. An inline editor lets the user switch between
 * degree and radian units and between a text field and a slider, keeping both choices in GUI
 * variables keyed by the member path.
 */
using Halfling.Developer.Editing;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry {
	/// <include file='Angle.docs.xml' path='Angle/Angle/*'/>
	public partial struct Angle : IBinarySerializable, IBaseSerializable<BinarySerializer, BinaryWriter>, IComparable {
		/// <summary>
		/// Uses float ==, so negative zero also counts as empty and NaN never does.
		/// </summary>
		public bool IsEmpty {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => this == Zero;
		}

		/// <summary>
		/// Fills the named constants as float radians: π/2, π and 2π.
		/// </summary>
		static Angle() {
			Zero = new Angle(0f);
			Ninety = new Angle(1.5707964f);
			OneEighty = new Angle(3.1415927f);
			ThreeSixty = new Angle(6.2831855f);
		}

		/// <include file='Angle.docs.xml' path='Angle/Angle/*[@name="special_Float"]'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Angle(float radians) {
			this._radians = radians;
		}

		/// <include file='Angle.docs.xml' path='Angle/Angle[@name="T_ctor_String"]/*'/>
		[ObjectTextConstructor]
		Angle(ObjectTextSerializer s, IOTNode node) {
			// Degrees go through FromDegrees, so "90d" gives about 1.5708. Text with an "r" suffix
			// or no suffix is read as radians. Text that float.Parse rejects makes it throw.
			string str = (string)s.Read(node, typeof(string), ReadFlags.None);
			if(str.EndsWith("d")) {
				this = FromDegrees(float.Parse(str.Substring(0, str.Length - 1), CultureInfo.InvariantCulture));
			} else if(str.EndsWith("r")) {
				// Assigning a float to this goes through the implicit float-to-Angle conversion.
				this = float.Parse(str.Substring(0, str.Length - 1), CultureInfo.InvariantCulture);
			} else {
				this = float.Parse(str, CultureInfo.InvariantCulture);
			}
		}

		[BinaryConstructor]
		[ObjectBitsConstructor]
		Angle(BinaryReader reader) {
			// Reads the four-byte float that the binary WriteTo writes.
			this._radians = reader.ReadSingle();
		}

		public override bool Equals(object obj)
			=> obj is Angle s && Equals(s);

		/// <summary>
		/// float.Equals treats NaN as equal to NaN, unlike the == operator, so Equals and == differ
		/// only on NaN. GetHashCode matches Equals.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(Angle a)
			=> _radians.Equals(a._radians);


		/// <summary>
		/// Unboxing throws if obj is null or is not an Angle.
		/// </summary>
		int IComparable.CompareTo(object obj)
			=> CompareTo((Angle)obj);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int CompareTo(Angle a) {
			// When either value is NaN, both tests fail and the result is 0.
			if(_radians > a._radians) { return 1; }
			if(_radians < a._radians) { return -1; }
			return 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
			=> _radians.GetHashCode();

		/// <include file='Angle.docs.xml' path='Angle/ToDegrees/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public float ToDegrees() {
			// π (3.1415927) gives 180.
			return _radians * 360f / 6.2831855f;
		}

		/// <include file='Angle.docs.xml' path='Angle/ToString/*'/>
		public override string ToString()
			=> _radians.ToString(CultureInfo.CurrentCulture);


		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(
			BinarySerializer s,
			BinaryWriter writer,
			ProgressTracker pt) {
			// BinaryWriter writes the float as four bytes, matching the BinaryReader constructor.
			writer.Write(_radians);
		}

		void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(
				ObjectBitsSerializer s,
				OBNode node,
				ProgressTracker progressTracker) {
			// Disposing the writer ends the node's data after the single float.
			using(var w = node.GetDataWriter()) {
				w.Write(_radians);
			}
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(
			ObjectTextSerializer s,
			IOTNode node,
			ProgressTracker pt) {
			// Only the object-text writer checks its serializer for null.
			if(s == null) { throw new ArgumentNullException(nameof(s)); }

			// The value goes out as degrees, so Ninety is written as about "90d". Reading it back
			// converts through FromDegrees, which may not restore the exact original float bits.
			float degrees = ToDegrees();
			s.Write(
				node,
				degrees.ToString(CultureInfo.InvariantCulture) + "d",
				WriteFlags.None);
		}

		/// <include file='Angle.docs.xml' path='Angle/FromDegrees/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Angle FromDegrees(float degrees) {
			// Exactly 360 returns the ThreeSixty constant, so it gets the same float as that
			// constant rather than the product of the multiply. All other values are scaled by
			// π/180.
			if(degrees.Equals(360f)) { return ThreeSixty; }
			return degrees * 0.017453292f;
		}

		/// <include file='Angle.docs.xml' path='Angle/Lerp/*[@name="degrees"]'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Angle Lerp(Angle from, Angle to, float t)
			=> Mathx.Lerp((float)from, (float)to, t);

		/// <include file='Angle.docs.xml' path='Angle/EaseIn/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Angle EaseIn(Angle from, Angle to, float t)
			=> Mathx.EaseIn((float)from, (float)to, t);

		/// <include file='Angle.docs.xml' path='Angle/EaseOut/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Angle EaseOut(Angle from, Angle to, float t)
			=> Mathx.EaseOut((float)from, (float)to, t);

		/// <include file='Angle.docs.xml' path='Angle/EaseInOut/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Angle EaseInOut(Angle from, Angle to, float t)
			=> Mathx.EaseInOut((float)from, (float)to, t);

		/// <include file='Angle.docs.xml' path='Angle/op_Equality/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(Angle a1, Angle a2)
			=> a1._radians == a2._radians;

		/// <include file='Angle.docs.xml' path='Angle/op_Inequality/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(Angle a1, Angle a2)
			=> a1._radians != a2._radians;

		/// <include file='Angle.docs.xml' path='Angle/op_Cast/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator float(Angle a)
			=> a._radians;

		/// <include file='Angle.docs.xml' path='Angle/op_Cast/*'/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator Angle(float radians)
			=> new Angle(radians);

		/// <summary>
		/// The editor draws the value on one line alongside its label row.
		/// </summary>
		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags)
			=> EditorFormFactor.Inline;

		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			// Both choices persist per member path, so each edited Angle keeps its own unit and
			// widget mode.
			var isRadians = gui.GetVariable<bool>(curPath + ".isRadians");
			var useSlider = gui.GetVariable<bool>(curPath + ".useSlider", false);

			var contextMenuScope = gui.ContextMenu(out var contextMenu);
			using(contextMenuScope) {
				bool radians = (bool)isRadians;
				// A radio item writes the variable only when it is picked and the state actually
				// changes.
				if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !radians) && radians) {
					isRadians.Value = false;
				}
				if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", radians) && !radians) {
					isRadians.Value = true;
				}

				gui.MenuSeparator();

				bool slider = (bool)useSlider;
				if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", !slider) && slider) {
					useSlider.Value = false;
				}
				if(gui.MenuToggleItem(ToggleButton.Style.Radio, "Slider", slider) && !slider) {
					useSlider.Value = true;
				}
			}

			if((bool)useSlider) {
				if((bool)isRadians) {
					// The radian slider spans 0 to 2π, with a step of 2π/100 (0.0628) and a page
					// of 2π/10.
					return (Angle)gui.HorizontalScrollBar(_radians,
						contextMenu,
						QuickWidgetModifiers.MinValue(0f),
						QuickWidgetModifiers.MaxValue(6.2831855f),
						QuickWidgetModifiers.IncrementAmount(0.06283186f),
						QuickWidgetModifiers.PageSize(0.62831855f),
						QuickWidgetModifiers.ShowValueText,
						QuickWidgetModifiers.ValueTextFormat("0.00"));
				} else {
					// The degree slider spans 0 to 360 in steps of 1 and pages of 10. The result
					// goes back through FromDegrees, so the top end becomes ThreeSixty.
					return FromDegrees(gui.HorizontalScrollBar(ToDegrees(),
						contextMenu,
						QuickWidgetModifiers.MinValue(0f),
						QuickWidgetModifiers.MaxValue(360f),
						QuickWidgetModifiers.IncrementAmount(1f),
						QuickWidgetModifiers.PageSize(10f),
						QuickWidgetModifiers.ShowValueText,
						QuickWidgetModifiers.ValueTextFormat("0.0")));
				}
			} else {
				if((bool)isRadians) {
					// The text field edits the raw radian float. The flags can make the field
					// read-only.
					return (Angle)gui.SingleEditField((float)this, contextMenu, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags));
				} else {
					return FromDegrees(gui.SingleEditField(ToDegrees(), contextMenu, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags)));
				}
			}
		}
	}
}
