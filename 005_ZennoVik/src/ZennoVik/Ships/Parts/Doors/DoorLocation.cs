/*
 * Places a door on the edge between two grid cells and answers geometry questions about it. A
 * location is a Cell plus an Orientation: the other cell of the pair is OppositeCell, one step
 * lower in Y for Horizontal or in X for Vertical. That rule fixes which side the door edge lies
 * on, and Center and Direction follow from it. Given a part's rectangle, the struct finds the
 * inside and outside cells, can rotate a location about a point, and can build the door between a
 * rectangle and a neighbouring cell. Equality, ordering and hashing use Cell and then Orientation.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts.Doors
{
    [ReflectiveSerializable(Explicit = true)]
    internal struct DoorLocation : IEquatable<DoorLocation>, IComparable<DoorLocation>
    {
        [Serial]
        public IntVector2D Cell;
        [Serial]
        public DoorOrientation Orientation;

        /// <summary>
        /// Example: Horizontal at (2,3) gives (2,2); Vertical at (2,3) gives (1,3). Cell is
        /// therefore always the pair member with the larger coordinate.
        /// </summary>
        public IntVector2D OppositeCell
        {
            get
            {
                switch (this.Orientation)
                {
                    case DoorOrientation.Horizontal:
                        return new IntVector2D(this.Cell.X, this.Cell.Y - 1);
                    case DoorOrientation.Vertical:
                        return new IntVector2D(this.Cell.X - 1, this.Cell.Y);
                    default:
                        throw new NotSupportedException(string.Format("Unknown DoorOrientation '{0}'.", this.Orientation));
                }
            }
        }

        /// <summary>
        /// Midpoint of the shared edge: Horizontal at (2,3) gives (2.5,3), and Vertical gives
        /// (2,3.5).
        /// </summary>
        public Vector2D Center
        {
            get
            {
                switch (this.Orientation)
                {
                    case DoorOrientation.Horizontal:
                        return (Vector2D)this.Cell + new Vector2D(0.5f, 0f);
                    case DoorOrientation.Vertical:
                        return (Vector2D)this.Cell + new Vector2D(0f, 0.5f);
                    default:
                        throw new NotSupportedException(string.Format("Unknown DoorOrientation '{0}'.", this.Orientation));
                }
            }
        }

        /// <summary>
        /// The direction the door edge runs along: Right for Horizontal, Down for Vertical.
        /// </summary>
        public Direction Direction => this.Orientation == DoorOrientation.Horizontal ? Direction.Right : Direction.Down;

        public DoorLocation(IntVector2D cell, DoorOrientation orientation)
        {
            this.Cell = cell;
            this.Orientation = orientation;
        }

        /// <summary>
        /// Only Cell is tested against the rectangle; if it lies outside, OppositeCell is reported
        /// as inside without being checked.
        /// </summary>
        public void IdentifyCells(IntRect partRect, out IntVector2D insideCell, out IntVector2D outsideCell)
        {
            if (partRect.Contains(this.Cell))
            {
                insideCell = this.Cell;
                outsideCell = this.OppositeCell;
            }
            else
            {
                insideCell = this.OppositeCell;
                outsideCell = this.Cell;
            }
        }

        public IntVector2D IdentifyInsideCell(IntRect partRect)
        {
            if (partRect.Contains(this.Cell))
            {
                return this.Cell;
            }
            else
            {
                return this.OppositeCell;
            }
        }

        /// <summary>
        /// Mirror of IdentifyInsideCell, with the same single test on Cell.
        /// </summary>
        public IntVector2D IdentifyOutsideCell(IntRect partRect)
        {
            if (!partRect.Contains(this.Cell))
            {
                return this.Cell;
            }
            else
            {
                return this.OppositeCell;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is DoorLocation && this.Equals((DoorLocation)obj);
        }

        public bool Equals(DoorLocation other)
        {
            return this.Cell == other.Cell && this.Orientation == other.Orientation;
        }

        /// <summary>
        /// Orders by Cell first, so the two orientations at one cell sort next to each other.
        /// </summary>
        public int CompareTo(DoorLocation other)
        {
            int cellCompare = this.Cell.CompareTo(other.Cell);
            if (cellCompare != 0)
                return cellCompare;
            return this.Orientation.CompareTo(other.Orientation);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Standard 17/23 multiply-add combination; unchecked lets the multiplication wrap
                // instead of throwing on overflow.
                int hash = 17;
                hash = hash * 23 + this.Cell.GetHashCode();
                hash = hash * 23 + ((int)this.Orientation).GetHashCode();
                return hash;
            }
        }

        public DoorLocation RotateAround(IntVector2D point, int rotations)
        {
            // Negative or large counts wrap into 0..3, so -1 behaves like 3.
            rotations = Mathx.Wrap(rotations, 0, 3);
            switch (this.Orientation)
            {
                case DoorOrientation.Horizontal:
                    switch (rotations)
                    {
                        case 1:
                            // Odd counts swap the orientation. Each case rotates whichever of Cell
                            // or OppositeCell is chosen so the result can serve as the new Cell,
                            // meaning the pair member with the larger X for Vertical or the larger
                            // Y for Horizontal.
                            return new DoorLocation(this.OppositeCell.Rotate90Around(point, rotations), DoorOrientation.Vertical);
                        case 2:
                            return new DoorLocation(this.OppositeCell.Rotate90Around(point, rotations), DoorOrientation.Horizontal);
                        case 3:
                            return new DoorLocation(this.Cell.Rotate90Around(point, rotations), DoorOrientation.Vertical);
                        default:
                            // Zero rotations return the location unchanged and ignore point.
                            return new DoorLocation(this.Cell, DoorOrientation.Horizontal);
                    }
                case DoorOrientation.Vertical:
                    switch (rotations)
                    {
                        case 1:
                            return new DoorLocation(this.Cell.Rotate90Around(point, rotations), DoorOrientation.Horizontal);
                        case 2:
                            return new DoorLocation(this.OppositeCell.Rotate90Around(point, rotations), DoorOrientation.Vertical);
                        case 3:
                            return new DoorLocation(this.OppositeCell.Rotate90Around(point, rotations), DoorOrientation.Horizontal);
                        default:
                            return new DoorLocation(this.Cell, DoorOrientation.Vertical);
                    }
                default:
                    // Any other orientation value is rotated as if it were Horizontal.
                    switch (rotations)
                    {
                        case 1:
                            return new DoorLocation(this.OppositeCell.Rotate90Around(point, rotations), DoorOrientation.Vertical);
                        case 2:
                            return new DoorLocation(this.OppositeCell.Rotate90Around(point, rotations), DoorOrientation.Horizontal);
                        case 3:
                            return new DoorLocation(this.Cell.Rotate90Around(point, rotations), DoorOrientation.Vertical);
                        default:
                            return new DoorLocation(this.Cell, DoorOrientation.Horizontal);
                    }
            }
        }

        public override string ToString()
        {
            // Example output: {2,3,Horizontal}.
            return string.Format("{{{0},{1},{2}}}", this.Cell.X, this.Cell.Y, this.Orientation);
        }

        /// <summary>
        /// The branches are tested in order, so a cell diagonal to the rectangle gets a Vertical
        /// door. The cell is not checked to be adjacent to the rectangle.
        /// </summary>
        public static DoorLocation BetweenRectAndCell(IntRect rect, IntVector2D cell)
        {
            if (cell.X < rect.Left)
            {
                // The cell is left of the rectangle, so the door's Cell is the one to its right
                // and OppositeCell is the given cell. For example, cell (-1,2) gives Vertical at
                // (0,2).
                return new DoorLocation(new IntVector2D(cell.X + 1, cell.Y), DoorOrientation.Vertical);
            }
            else if (cell.X >= rect.Right)
            {
                return new DoorLocation(cell, DoorOrientation.Vertical);
            }
            else if (cell.Y < rect.Top)
            {
                return new DoorLocation(new IntVector2D(cell.X, cell.Y + 1), DoorOrientation.Horizontal);
            }
            else if (cell.Y >= rect.Bottom)
            {
                return new DoorLocation(cell, DoorOrientation.Horizontal);
            }
            else
            {
                // A cell inside the rectangle has no boundary edge with it.
                throw new Exception("Internal Error");
            }
        }

        public static bool operator ==(DoorLocation left, DoorLocation right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DoorLocation left, DoorLocation right)
        {
            return !left.Equals(right);
        }
    }
}
