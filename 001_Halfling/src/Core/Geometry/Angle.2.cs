/*
 * Angle wraps one float of radians, and every member reads or writes only that value. Degrees
 * appear only at the edges: ToDegrees and FromDegrees convert through a full turn of 6.2831855
 * radians, ToString and the object-text writer emit degrees, and the editor can show either unit.
 * Binary and object-bits serialization both write the raw radian float and read it back through
 * the BinaryReader constructor, so those two layouts must stay in step.
 */
using Halfling.Developer.Editing;
using Halfling.Geometry.CoordinateGeometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Widgets;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry
{
    /// <summary>
    /// Angle controls how objects in a particular space rotate. It can exist in two mutually-exclusive
    /// spaces: radians and degrees. Halfling always stores angles internally as radians, but provides
    /// convenience accessors to convert to/from degrees.
    /// </summary>
    public partial struct Angle : IComparable, IBinarySerializable, IObjectBitsSerializable, IEditable, IFormattable
    {
        /// <summary>
        /// These constants are in radians; Ninety is a quarter of ThreeSixty, the 6.2831855 full
        /// turn that the degree conversions use.
        /// </summary>
        public static readonly Angle Zero = new Angle( 0 );
        public static readonly Angle Ninety = new Angle( 1.5707964f );
        public static readonly Angle OneEighty = new Angle( 3.1415927f );
        public static readonly Angle ThreeSixty = new Angle( 6.2831855f );

        #region Properties
        /// <summary>
        /// True only when the stored radians equal exactly 0 under operator==, so -0 also counts as
        /// empty while a full turn does not.
        /// </summary>
        public bool IsEmpty
        {
            [MethodImpl( MethodImplOptions.AggressiveInlining )]
            get { return this == Zero; }
        }
        #endregion Properties

        #region Constructor
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public Angle( float radians )
        {
            _radians = radians;
        }

        /// <summary>
        /// Deserializes an Angle.
        /// <strong>
        /// This constructor needs to be declared here so it will be used,
        /// but don't use it. Instead, use ObjectText.Read( &lt;Type>, ... )
        /// </strong>
        /// </summary>
        /// <param name="s">The serializer.</param>
        /// <param name="node">The node to deserialize from.</param>
        [ObjectTextConstructor]
        Angle(ObjectTextSerializer s, IOTNode node)
        {
            // Only a field node carries a value. A plain number such as 1.5 is read as radians
            // using the invariant culture, and any other text, including the degrees-with-d form
            // that WriteTo produces, goes to ExpressionEvaluator.
            if (node is OTFieldNode fieldNode)
            {
                if (!float.TryParse(fieldNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _radians))
                {
                    _radians = ExpressionEvaluator.Evaluate<float>(fieldNode);
                }
            }
            else
            {
                // Any other kind of node is rejected, and the message includes the node's path so
                // the bad entry can be found.
                throw new DeserializeException( $"Cannot read Angle from non-Field node at path \"{node.PathWithFile}\"." );
            }
        }

        /// <summary>
        /// Deserializes an Angle from a stream of binary data.
        /// <strong>
        /// This constructor needs to be declared here so it will be used,
        /// but don't use it. Instead, use Binary.Read( &lt;Type>, ... )
        /// </strong>
        /// </summary>
        /// <param name="reader">The stream reader.</param>
        /// <exception cref="DeserializeException">If there is a problem reading the data.</exception>
        [BinaryConstructor]
        [ObjectBitsConstructor]
        Angle( BinaryReader reader )
        {
            // Reads the single float that both binary WriteTo methods write, so the Binary and
            // ObjectBits formats share this one layout.
            _radians = reader.ReadSingle();
        }
        #endregion Constructor

        #region Public Methods

        #region Hash & Compare
        /// <summary>
        /// Objects that are not Angles, including null and boxed floats, are never equal.
        /// </summary>
        public override bool Equals( object obj ) => ( obj is Angle a ) ? Equals( a ) : false;
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public bool Equals( Angle a ) => _radians.Equals( a._radians );
        /// <summary>
        /// Unboxing throws when obj is null or is not an Angle.
        /// </summary>
        int IComparable.CompareTo( object obj ) => CompareTo( (Angle)obj );
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public int CompareTo( Angle a )
        {
            // When either side is NaN, both tests fail, so NaN compares as equal to everything.
            if( _radians > a._radians ) return 1;
            if( _radians < a._radians ) return -1;
            return 0;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public override int GetHashCode() => _radians.GetHashCode();
        #endregion Hash & Compare

        #region Conversions
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public float ToRadians() => _radians;

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public float ToDegrees()
        {
            // Takes the fraction of a full turn and multiplies by 360: 3.1415927 is 0.5 of a turn,
            // giving 180.
            return ( _radians / 6.2831855f * 360 );
        }

        /// <summary>
        /// Text is always in degrees followed by a degree sign; the no-argument form formats with
        /// the current culture.
        /// </summary>
        public override string ToString() => $"{ToDegrees()}°";
        public string ToString(string format) => $"{ToDegrees().ToString(format)}°";
        public string ToString(IFormatProvider provider) => $"{ToDegrees().ToString(provider)}°";
        public string ToString(string format, IFormatProvider provider) => $"{ToDegrees().ToString(format, provider)}°";
        #endregion Conversions
        #endregion Public Methods

        #region Serialization
        void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
        {
            // Writes the raw radians as four bytes, which the BinaryReader constructor reads back.
            writer.Write( _radians );
        }

        void IBaseSerializable<ObjectBitsSerializer, OBNode>.WriteTo(ObjectBitsSerializer s, OBNode node, ProgressTracker progressTracker)
        {
            // Writes the same single float as the binary form into the node's data; the using
            // block disposes the writer once it is written.
            using (BinaryWriter writer = node.GetDataWriter())
            {
                writer.Write( _radians );
            }
        }

        void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker pt)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));

            // The text form is stored in degrees with a d suffix and the invariant culture, so
            // OneEighty is written like 180d. The constructor's TryParse fails on that suffix, so
            // such text comes back through the ExpressionEvaluator path.
            float degrees = ToDegrees();

            s.Write(node, $"{degrees.ToString( System.Globalization.CultureInfo.InvariantCulture )}d", WriteFlags.None);
        }
        #endregion Serialization

        #region Static Methods
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Angle FromDegrees( float degrees )
        {
            // This is the inverse of ToDegrees: 90 / 360 is 0.25 of a turn, and times 6.2831855
            // that gives about 1.5708 radians. The result goes through the implicit float
            // conversion.
            return (Angle)( degrees / 360 * 6.2831855f );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Angle Lerp( Angle from, Angle to, float t ) => Mathx.Lerp( from, to, t );
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Angle EaseIn( Angle from, Angle to, float t ) => Mathx.EaseIn( from, to, t );
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Angle EaseOut( Angle from, Angle to, float t ) => Mathx.EaseOut( from, to, t );
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static Angle EaseInOut( Angle from, Angle to, float t ) => Mathx.EaseInOut( from, to, t );
        #endregion Static Methods

        #region Operators
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator==( Angle a1, Angle a2 ) => a1._radians == a2._radians;

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool operator!=( Angle a1, Angle a2 ) => a1._radians != a2._radians;

        /// <summary>
        /// Both conversions are implicit, so any float is taken as radians, never as degrees.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static implicit operator float( Angle a ) => a._radians;

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static implicit operator Angle( float radians ) => new Angle( radians );
        #endregion Operators

        #region Editing
        EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            return EditorFormFactor.Inline;
        }

        object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, System.Reflection.MemberInfo member, string curPath, EditorFlags flags)
        {
            // The unit and widget choices are kept in gui variables keyed by curPath, so each
            // edited member remembers its own settings. isRadians has no explicit default, while
            // useSlider starts false.
            QuickVar<bool> isRadians = gui.GetVariable<bool>($"{curPath}.isRadians");
            QuickVar<bool> useSlider = gui.GetVariable<bool>($"{curPath}.useSlider", false);

            // Put the right-click menu on here and not the scrollbar/edit-field so it
            // can control radians/useSlider.
            ContextMenuRef contextMenu;
            // contextMenu is captured here and passed to whichever widget is drawn below.
            using (gui.ContextMenu(out contextMenu))
            {
                bool radians = isRadians;
                // Each radio item writes its variable only when it is picked while the other mode
                // is active, so clicking the current mode changes nothing.
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Degrees", !radians) && radians)
                {
                    isRadians.Value = false;
                }
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Radians", radians) && !radians)
                {
                    isRadians.Value = true;
                }
                gui.MenuSeparator();
                bool slider = useSlider;
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Text", !slider ) && slider )
                {
                    useSlider.Value = false;
                }
                if (gui.MenuToggleItem(ToggleButton.Style.Radio, "Slider", slider ) && !slider )
                {
                    useSlider.Value = true;
                }
            }

            if (useSlider)
            {
                // The radian slider spans 0 to a full turn, stepping by a hundredth of a turn and
                // paging by a tenth.
                if (isRadians) return (Angle)gui.HorizontalScrollBar(_radians, contextMenu, QuickWidgetModifiers.MinValue(0f), QuickWidgetModifiers.MaxValue(6.2831855f), QuickWidgetModifiers.IncrementAmount(0.06283186f), QuickWidgetModifiers.PageSize(0.62831855f), QuickWidgetModifiers.ShowValueText, QuickWidgetModifiers.ValueTextFormat("0.00"));
                else return FromDegrees( gui.HorizontalScrollBar(ToDegrees(), contextMenu, QuickWidgetModifiers.MinValue(0f), QuickWidgetModifiers.MaxValue(360f), QuickWidgetModifiers.IncrementAmount(1f), QuickWidgetModifiers.PageSize(10f), QuickWidgetModifiers.ShowValueText, QuickWidgetModifiers.ValueTextFormat("0.0")) );
            }
            else
            {
                // For radians the text field edits the Angle itself, while the degree branch edits
                // a float and converts it back. Both branches honour the read-only flag through
                // EditorHelpers.ReadOnly.
                if (isRadians) return (Angle)gui.SingleEditField(this, contextMenu, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags));
                else return FromDegrees( gui.SingleEditField(ToDegrees(), contextMenu, EditorHelpers.ContextMenuTooltip, EditorHelpers.ReadOnly(flags)) );
            }
        }
        #endregion Editing
    }
}
