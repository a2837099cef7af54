/*
 * Names common anchor rectangles, given as X, Y, W, H fractions of the parent, and lets a Rect be
 * serialized by one of those names. On write, the nested serializer compares the value against
 * each public static field of AnchorPresets through reflection and writes the first matching
 * field's name, or else the plain Rect. On read, a field node's text is looked up as a field name
 * and that preset is returned, while any other node is read as an ordinary Rect.
 */
using System;
using System.Reflection;

using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Gui
{
    public static class AnchorPresets
    {
        static AnchorPresets()
        {
        }

        //                             X    Y    W    H
        public static Rect TopLeft = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        public static Rect TopCenter = new Rect(0.5f, 0.0f, 0.0f, 0.0f);
        public static Rect TopRight = new Rect(1.0f, 0.0f, 0.0f, 0.0f);

        public static Rect LeftCenter = new Rect(0.0f, 0.5f, 0.0f, 0.0f);
        public static Rect Center = new Rect(0.5f, 0.5f, 0.0f, 0.0f);
        public static Rect RightCenter = new Rect(1.0f, 0.5f, 0.0f, 0.0f);

        public static Rect BottomLeft = new Rect(0.0f, 1.0f, 0.0f, 0.0f);
        public static Rect BottomCenter = new Rect(0.5f, 1.0f, 0.0f, 0.0f);
        public static Rect BottomRight = new Rect(1.0f, 1.0f, 0.0f, 0.0f);

        /// <summary>
        /// Stretch presets set W or H to 1, so the anchor spans that whole side of the parent.
        /// </summary>
        public static Rect LeftStretch = new Rect(0.0f, 0.0f, 0.0f, 1.0f);
        public static Rect RightStretch = new Rect(1.0f, 0.0f, 0.0f, 1.0f);
        public static Rect TopStretch = new Rect(0.0f, 0.0f, 1.0f, 0.0f);
        public static Rect BottomStretch = new Rect(0.0f, 1.0f, 1.0f, 0.0f);
        public static Rect Fill = new Rect(0.0f, 0.0f, 1.0f, 1.0f);  // Fill the entire parent
        
        public class Serializer : ISerializer
        {
            public bool CanWrite(Type type)
            {
                return type == typeof(Rect);
            }

            public void Write(ObjectTextSerializer s, Halfling.ObjectText.IOTNode dest, object obj, Type type, ProgressTracker progressTracker)
            {
                // Check presets for the value & write it instead if the value is a preset
                var rect = (Rect)obj;
                // Every public static field is treated as a preset, so a field added here becomes
                // a serializable name, and the cast below expects each one to be a Rect.
                foreach (var field in typeof(AnchorPresets).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var presetRect = (Rect)field.GetValue(null);
                    if (rect.Equals(presetRect))
                    {
                        // For example, Rect(0.5, 0.5, 0, 0) is written as Center.
                        s.Write(dest, field.Name);
                        return;
                    }
                }
                s.Write(dest, obj);
            }

            public bool CanRead(Type type)
            {
                return type == typeof(Rect);
            }

            public object Read(ObjectTextSerializer s, Halfling.ObjectText.IOTNode source, Type type, ProgressTracker progressTracker)
            {
                // Check if value is a preset first, and if so return the preset
                if (source is Halfling.ObjectText.OTFieldNode fieldNode)
                {
                    // The node text must match a field name exactly, case included.
                    var field = typeof(AnchorPresets).GetField(fieldNode.Value, BindingFlags.Static | BindingFlags.Public);
                    return field.GetValue(null);
                }
                // Otherwise, parse the source node normally
                return s.Read<Rect>(source);
            }
        }
    }
}
