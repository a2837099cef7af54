/*
 * Lets a fixed set of named anchor rectangles stand in for their Rect values in serialized text.
 * The static constructor fills the presets. The nested Serializer writes a Rect that equals a
 * preset as that preset's name, and reads the name back by looking up the same public static
 * member through reflection. Any other Rect goes through the serializer's ordinary Rect handling
 * in both directions.
 */
using System;
using System.Reflection;

namespace Halfling.Gui
{
    public static partial class AnchorPresets
    {
        static AnchorPresets()
        {
            TopLeft = new Geometry.Rect(0, 0, 0, 0);
            TopCenter = new Geometry.Rect(0.5f, 0, 0, 0);
            TopRight = new Geometry.Rect(1, 0, 0, 0);
            LeftCenter = new Geometry.Rect(0, 0.5f, 0, 0);
            Center = new Geometry.Rect(0.5f, 0.5f, 0, 0);
            RightCenter = new Geometry.Rect(1, 0.5f, 0, 0);
            BottomLeft = new Geometry.Rect(0, 1, 0, 0);
            BottomCenter = new Geometry.Rect(0.5f, 1, 0, 0);
            BottomRight = new Geometry.Rect(1, 1, 0, 0);

            // The stretch presets differ from the edge points by a 1 in the third or fourth
            // component, and Fill sets both. Every preset holds a distinct value, so no Rect can
            // match two names.
            LeftStretch = new Geometry.Rect(0, 0, 0, 1);
            RightStretch = new Geometry.Rect(1, 0, 0, 1);
            TopStretch = new Geometry.Rect(0, 0, 1, 0);
            BottomStretch = new Geometry.Rect(0, 1, 1, 0);
            Fill = new Geometry.Rect(0, 0, 1, 1);
        }

        public class Serializer
        {
            // We need to check for matches to our preset rects when writing
            public Boolean CanWrite(Type type)
            {
                return type == typeof(Geometry.Rect);
            }

            public void Write(Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode dest, Object obj, Type type, Serialization.ProgressTracker progressTracker)
            {
                Geometry.Rect rect = (Geometry.Rect)obj;

                // The first public static field whose value equals rect wins. For example, a Rect
                // of (0.5, 0.5, 0, 0) matches Center and is written as the text Center rather than
                // as four numbers.
                foreach (FieldInfo field in typeof(AnchorPresets).GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    Geometry.Rect presetRect = (Geometry.Rect)field.GetValue(null);
                    if (rect.Equals(presetRect))
                    {
                        s.Write(dest, field.Name);
                        return;
                    }
                }

                s.Write(dest, obj);
            }

            // We need to check for the existence of our preset rects when reading
            public Boolean CanRead(Type type)
            {
                return type == typeof(Geometry.Rect);
            }

            public Object Read(Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode source, Type type, Serialization.ProgressTracker progressTracker)
            {
                ObjectText.OTFieldNode fieldNode = source as ObjectText.OTFieldNode;
                if (fieldNode != null)
                {
                    // The node's value must be the name of a public static field of AnchorPresets,
                    // as produced by Write above.
                    FieldInfo field = typeof(AnchorPresets).GetField(fieldNode.Value, BindingFlags.Static | BindingFlags.Public);
                    return field.GetValue(null);
                }

                return s.Read<Geometry.Rect>(source);
            }
        }
    }
}
