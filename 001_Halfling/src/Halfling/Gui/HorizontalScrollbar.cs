/*
 * Lays out a horizontal scrollbar and maps its value to the paddle's x position. The base class
 * calls these overrides in a chain: the button positions bound the paddle area, the area sets the
 * paddle size, and the size narrows the valid area. That valid area places the paddle and is read
 * along the X axis of the mouse. When the paddle is hidden, or the bar is no more than twice as
 * wide as tall, the two buttons split the width in half and leave no track.
 */
using Halfling.Geometry;

namespace Halfling.Gui
{
    public class HorizontalScrollbar : Scrollbar
    {
        public HorizontalScrollbar()
            : base()
        {
            
        }

        public HorizontalScrollbar(ScrollbarSettings settings)
            : base(settings)
        {
            
        }

        protected override IntRect GetAbsoluteUnscaledPaddleArea()
        {
            var absInnerPos = AbsoluteInnerPosition;
            IntRect lessPos, morePos;
            // The first out argument is the left button at x 0 and lands in morePos, while lessPos
            // gets the right button. The track therefore runs from the left button's right edge to
            // the right button's left edge. For example, inner width 100 and height 10 give x 10
            // to 90, before the absolute offset is added.
            GetButtonPositions(out morePos, out lessPos);
            lessPos.X += absInnerPos.X;
            morePos.X += absInnerPos.X;
            lessPos.Y += absInnerPos.Y;
            morePos.Y += absInnerPos.Y;
            return IntRect.FromEdges(morePos.Right, absInnerPos.Top, lessPos.Left, absInnerPos.Bottom);
        }

        protected override IntVector2D GetUnscaledPaddleSize(IntRect unscaledPaddleArea)
        {
            // With square ends and a track wider than tall, the paddle is height by height.
            // Otherwise PaddleSize sets its width.
            return (unscaledPaddleArea.Width > unscaledPaddleArea.Height && PaddleShape == ScrollbarPaddleShape.SquareEnds) ?
                new IntVector2D(unscaledPaddleArea.Height, unscaledPaddleArea.Height) :
                new IntVector2D(PaddleSize, unscaledPaddleArea.Height);
        }

        protected override IntVector2D GetScaledPaddleSize(IntVector2D unscaledPaddleSize, IntRect scaledPaddleArea, Vector2D scale)
        {
            return new IntVector2D((int)(unscaledPaddleSize.X * scale.X), scaledPaddleArea.Height);
        }

        protected override IntRect GetScaledValidArea(IntRect scaledPaddleArea, IntVector2D scaledPaddleSize)
        {
            // Half the paddle width is trimmed from each side, so the paddle's full travel stays
            // inside the track.
            return IntRect.FromEdges(scaledPaddleArea.Left + (scaledPaddleSize.X / 2), scaledPaddleArea.Top, scaledPaddleArea.Right - (scaledPaddleSize.X / 2), scaledPaddleArea.Bottom);
        }

        protected override IntRect GetScaledPaddlePos(IntRect scaledPaddleArea, IntRect scaledValidArea, IntVector2D scaledPaddleSize)
        {
            var range = MaxValue - MinValue;
            // For example, MinValue 0, MaxValue 100, Value 50 and valid width 60 put the paddle's
            // left edge 30 pixels into the area. An empty or reversed range pins it to the left.
            var x = (range > 0) ?
                scaledPaddleArea.Left + ((Value - MinValue) * scaledValidArea.Width / range) :
                scaledPaddleArea.Left;
            
            return new IntRect(x, scaledPaddleArea.Y, scaledPaddleSize.X, scaledPaddleSize.Y);
        }

        protected override int GetScaledValidOffset(IntRect scaledValidArea)
        {
            return scaledValidArea.X;
        }

        protected override int GetScaledValidLength(IntRect scaledValidArea)
        {
            return scaledValidArea.Width;
        }

        protected override int GetMouseCooord(IntVector2D mouseLoc)
        {
            return mouseLoc.X;
        }

        protected override bool CheckTooShort()
        {
            var innerPos = InnerPosition;
            // For example, width 20 and height 10 count as too short: two square buttons would
            // leave no track, so GetButtonPositions splits the width.
            return (innerPos.Width <= innerPos.Height * 2);
        }

        protected override void GetButtonPositions(out IntRect lessPos, out IntRect morePos)
        {
            var innerPos = InnerPosition;
            if (ShowPaddle && !CheckTooShort())
            {
                lessPos = new IntRect(0, 0, innerPos.Height, innerPos.Height);
                morePos = new IntRect(innerPos.Width - innerPos.Height, 0, innerPos.Height, innerPos.Height);
            }
            else
            {
                lessPos = new IntRect(0, 0, innerPos.Width / 2, innerPos.Height);
                morePos = new IntRect(innerPos.Width / 2, 0, innerPos.Width / 2, innerPos.Height);
            }
        }
    }
}
