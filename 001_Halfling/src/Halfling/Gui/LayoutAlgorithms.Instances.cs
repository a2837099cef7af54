using Halfling.Gui.Components.Children;
using Halfling.Gui.Layout;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;
using System;
using System.Reflection;

namespace Halfling.Gui
{
    /// <summary>
    /// Class for holding instances of built-in layout algorithms.
    /// </summary>
    public static partial class LayoutAlgorithms
    {
        /// <summary>
        /// Static initializer. Initializes all of the children.
        /// </summary>
        static LayoutAlgorithms()
        {
            StretchTopToBottom = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.TopToBottom);
            StretchBottomToTop = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.BottomToTop);
            StretchLeftToRight = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.LeftToRight);
            StretchRightToLeft = new LayoutStretchAlgorithm(LayoutStretchAlgorithm.LayoutDirection.RightToLeft);

            TileTopLeftHorizontal = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftHorizontal, false, int.MaxValue);
            TileTopLeftVertical = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftVertical, false, int.MaxValue);
            TileTopRightHorizontal = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightHorizontal, false, int.MaxValue);
            TileTopRightVertical = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightVertical, false, int.MaxValue);
            TileBottomLeftHorizontal = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftHorizontal, false, int.MaxValue);
            TileBottomLeftVertical = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftVertical, false, int.MaxValue);
            TileBottomRightHorizontal = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightHorizontal, false, int.MaxValue);
            TileBottomRightVertical = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightVertical, false, int.MaxValue);

            TileTopLeftHorizontalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftHorizontal, true, int.MaxValue);
            TileTopLeftVerticalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopLeftVertical, true, int.MaxValue);
            TileTopRightHorizontalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightHorizontal, true, int.MaxValue);
            TileTopRightVerticalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopRightVertical, true, int.MaxValue);
            TileBottomLeftHorizontalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftHorizontal, true, int.MaxValue);
            TileBottomLeftVerticalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomLeftVertical, true, int.MaxValue);
            TileBottomRightHorizontalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightHorizontal, true, int.MaxValue);
            TileBottomRightVerticalWrap = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.BottomRightVertical, true, int.MaxValue);

            CenterMiddleByRow = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, false);
            CenterMiddleByColumn = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByColumn, false);
            CenterLeft = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Left, false);
            CenterRight = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Right, false);
            CenterTop = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Top, false);
            CenterBottom = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Bottom, false);

            CenterMiddleByRowWrap = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, true);
            CenterMiddleByColumnWrap = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByColumn, true);
            CenterLeftWrap = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Left, true);
            CenterRightWrap = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Right, true);
            CenterTopWrap = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Top, true);
            CenterBottomWrap = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.Bottom, true);
        }

        /// <summary>
        /// Serializer for layout algorithms that allows you to write the algorithm's name out as a field.
        /// </summary>
        public class Serializer : IObjectTextSerializer, IObjectTextDeserializer
        {
            /// <summary>
            /// Checks if this serializer can write out the given type.
            /// </summary>
            /// <param name="type">The type.</param>
            /// <returns>True if it can, false if not.</returns>
            public bool CanWrite(Type type)
            {
                return type == typeof(ILayoutAlgorithm);
            }

            /// <summary>
            /// Writes the object.
            /// </summary>
            /// <param name="s">The master serializer.</param>
            /// <param name="dest">The destination for the object.</param>
            /// <param name="obj">The object.</param>
            /// <param name="type">The type of the object.</param>
            /// <param name="progressTracker">An optional progress tracker to keep track of progress, or null if none.</param>
            public void Write(ObjectTextSerializer s, IOTNode dest, object obj, Type type, Serialization.ProgressTracker progressTracker)
            {
                foreach (FieldInfo field in typeof(LayoutAlgorithms).GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    if (field.GetValue(null) == obj)
                    {
                        s.Write(dest, field.Name);
                        return;
                    }
                }
                s.Write(dest, obj);
            }

            /// <summary>
            /// Checks if this serializer can read and construct the given type.
            /// </summary>
            /// <param name="type">The type.</param>
            /// <returns>True if it can, false if not.</returns>
            public bool CanRead(Type type)
            {
                return type == typeof(ILayoutAlgorithm);
            }

            /// <summary>
            /// Reads the object.
            /// </summary>
            /// <param name="s">The master serializer.</param>
            /// <param name="source">The source that is being read.</param>
            /// <param name="type">The expected type of object.</param>
            /// <param name="progressTracker">An optional progress tracker to keep track of progress, or null if none.</param>
            /// <returns>The read object.</returns>
            /// <exception cref="Serialization.DeserializeException">
            /// Thrown if there is no layout algorithm with that name.
            /// </exception>
            public object Read(ObjectTextSerializer s, IOTNode source, Type type, Serialization.ProgressTracker progressTracker)
            {
                var field = source as OTFieldNode;
                if (field != null)
                {
                    var fieldInfo = typeof(LayoutAlgorithms).GetField(field.Value, BindingFlags.Static | BindingFlags.Public);
                    if (fieldInfo != null)
                        return fieldInfo.GetValue(null);
                    else throw new Serialization.DeserializeException("There is no layout algorithm called '" + field.Value + "'.");
                }
                else return s.Read<ILayoutAlgorithm>(source);
            }
        }
    }
}
