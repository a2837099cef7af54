using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using ZennoVik.Game.Gui;
using ZennoVik.Ships.Crew;

namespace ZennoVik.Ships.Parts
{
    /// <summary>
    /// A class that provides some methods and properties that are common 
    /// to starship parts.
    /// </summary>
    [SerializationEnabled]
    internal abstract class CommonBasePart : ShipComponent, IGameObjectToolTip
    {
        const float PiOver2 = 1.5707964f;

        public PartRules Rules { get; }
        public IntVector2D Location { get; protected set; }
        int p_rotation;
        public int Rotation
        {
            get { return p_rotation; }
            private set
            {
                while (value < 0) value += 4;
                while (value >= 4) value -= 4;
                p_rotation = value;
            }
        }
        public Direction Direction => new Direction(Rotation * PiOver2);
        public IntVector2D Size => Rules.GetSize(Rotation);
        public IntVector2D PhysicalSize => Rules.GetPhysicalSize(Rotation);
        public IntVector2D SelectionSize => Rules.GetSelectionSize(Rotation);

        public float Mass => (Rules.GetPhysicalRect(Location, Rotation).Area * Rules.Density);

        /// <summary>
        /// Bounding rect in local ship coordinates.
        /// </summary>
        public IntRect Rect => Rules.GetRect(Location, Rotation);
        /// <summary>
        /// Physical rect in local ship coordinates.
        /// </summary>
        public IntRect PhysicalRect => Rules.GetPhysicalRect(Location, Rotation);
        /// <summary>
        /// Selection rect in local ship coordinates.
        /// </summary>
        public IntRect SelectionRect => Rules.GetSelectionRect(Location, Rotation);

        /// <summary>
        /// The center of the bounding rect in local ship coordinates.
        /// </summary>
        public Vector2D LocalCenter => ((Rect)Rect).Center;
        /// <summary>
        /// The center of the physical rect in local ship coordinates.
        /// </summary>
        public Vector2D LocalPhysicalCenter => ((Rect)PhysicalRect).Center;
        /// <summary>
        /// The center of the selection rect in local ship coordinates.
        /// </summary>
        public Vector2D LocalSelectionCenter => ((Rect)SelectionRect).Center;

        /// <summary>
        /// The center of the bounding rect in world coordinates.
        /// </summary>
        public Vector2D WorldCenter => Ship.TransformPointToWorld(LocalCenter);
        /// <summary>
        /// The center of the physical rect in world coordinates.
        /// </summary>
        public Vector2D WorldPhysicalCenter => Ship.TransformPointToWorld(LocalPhysicalCenter);
        /// <summary>
        /// The center of the selection rect in world coordinates.
        /// </summary>
        public Vector2D WorldSelectionCenter => Ship.TransformPointToWorld(LocalSelectionCenter);

        /// <summary>
        /// Called when another part is added adjacent to this one.
        /// </summary>
        public event Action<CommonBasePart> AdjacentPartAdded;
        /// <summary>
        /// Called when an adjacent part is removed from this one.
        /// </summary>
        public event Action<CommonBasePart> AdjacentPartRemoved;

        #region UI & Debugging
        string IGameObjectToolTip.ToolTipText => Rules.GetTooltipText();
        Rect IGameObjectToolTip.WorldRect => Ship.TransformShapeToWorld((Rect)Rect);
        bool IGameObjectToolTip.IsValid => Game != null;
        #endregion

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="rules">The rules object for the part.</param>
        /// <param name="loc">The location, in local ship coordinates.</param>
        /// <param name="rot">The rotation offset, in quarter turns to the right.</param>
        protected CommonBasePart(PartRules rules, IntVector2D loc, int rot)
        {
            if (rules == null) throw new ArgumentNullException(nameof(rules));
            if (!rules.IsRotateable && rot != 0)
                throw new InvalidOperationException($"Part is not rotateable but it was given a rotation of {rot}.");

            Rules = rules;
            Location = loc;
            Rotation = rot;
        }

        /// <summary>
        /// Gets one of the part's rects in local ship coordinates.
        /// </summary>
        /// <param name="rectType">The type of rect.</param>
        /// <returns>The requested rect.</returns>
        public IntRect GetRect(PartRectType rectType)
        {
            switch (rectType)
            {
            case PartRectType.Normal:
                return Rect;

            case PartRectType.Physical:
                return PhysicalRect;

            case PartRectType.Selection:
                return SelectionRect;

            default:
                throw new NotSupportedException($"Unknown {nameof(PartRectType)} '{rectType}'.");
            }
        }

        /// <summary>
        /// Gets the cells covered by one of the part's rects in local ship coordinates.
        /// </summary>
        /// <param name="rectType">The type of rect.</param>
        /// <returns>An enumerable of the covered cell locations.</returns>
        public IEnumerable<IntVector2D> GetCells(PartRectType rectType = PartRectType.Normal)
        {
            return GetRect(rectType);
        }

        /// <summary>
        /// Gets an enumerable of cells that are adjacent to this part in a certain way.
        /// </summary>
        /// <param name="rectToCheck">The type of rect to consider.</param>
        /// <param name="adjacency">The kind of adjacency to consider.</param>
        /// <returns>An enumerable of adjacent cell locations.</returns>
        public IEnumerable<IntVector2D> GetAdjacentCells(
            PartRectType rectToCheck = PartRectType.Normal,
            AdjacencyFlags adjacency = AdjacencyFlags.Sides)
        {
            return GetRect(rectToCheck).GetAdjacentCells(adjacency);
        }

        /// <summary>
        /// Gets an enumerable of the prohibited cells of this part.
        /// </summary>
        /// <returns>An enumerable of prohibited cell locations.</returns>
        public IEnumerable<IntVector2D> GetProhibitedCells()
        {
            return Rules.GetProhibitedCells(Location, Rotation);
        }

        /// <summary>
        /// Returns the prohibited rect to this part's left, if it has one.
        /// </summary>
        public IntRect GetProhibitedRectLeft()
        {
            return Rules.GetProhibitedRectLeft(Location, Rotation);
        }

        /// <summary>
        /// Returns the prohibited rect to this part's right, if it has one.
        /// </summary>
        public IntRect GetProhibitedRectRight()
        {
            return Rules.GetProhibitedRectRight(Location, Rotation);
        }

        /// <summary>
        /// Returns the prohibited rect above this part, if it has one.
        /// </summary>
        public IntRect GetProhibitedRectAbove()
        {
            return Rules.GetProhibitedRectAbove(Location, Rotation);
        }

        /// <summary>
        /// Returns the prohibited rect below this part, if it has one.
        /// </summary>
        public IntRect GetProhibitedRectBelow()
        {
            return Rules.GetProhibitedRectBelow(Location, Rotation);
        }

        /// <summary>
        /// Gets whether the given cell is walled against this part and another part.
        /// </summary>
        /// <param name="adjPart">The adjacent part to consider.</param>
        /// <param name="cell">The cell to consider.</param>
        public bool IsWalledAgainst(CommonBasePart adjPart, IntVector2D cell)
        {
            if (adjPart == null) throw new ArgumentNullException(nameof(adjPart));
            if (adjPart == this) return false;
            if (!Rules.IsWalled && !adjPart.Rules.IsWalled && Rules.IsExternal == adjPart.Rules.IsExternal) return false;

            if (cell.X < Rect.Left)
                return !ShipHasDoorAt(cell, TravelDirection.Right);
            if (cell.X >= Rect.Right)
                return !ShipHasDoorAt(cell, TravelDirection.Left);
            if (cell.Y < Rect.Top)
                return !ShipHasDoorAt(cell, TravelDirection.Down);
            if (cell.Y >= Rect.Bottom)
                return !ShipHasDoorAt(cell, TravelDirection.Up);

            throw new Exception("Internal error: Specified cell was not expected.");
        }

        /// <summary>
        /// Gets whether the given cell is walled against another part.
        /// </summary>
        /// <param name="adjPart">The adjacent part to consider.</param>
        /// <param name="cell">The cell to consider.</param>
        public bool IsWalledAgainst(PartRules adjPart, IntVector2D cell)
        {
            if (adjPart == null) throw new ArgumentNullException(nameof(adjPart));
            if (Rect.Contains(cell)) return false;
            if (!Rules.IsWalledAgainst(adjPart)) return false;

            if (cell.X < Rect.Left)
                return !ShipHasDoorAt(cell, TravelDirection.Right);
            if (cell.X >= Rect.Right)
                return !ShipHasDoorAt(cell, TravelDirection.Left);
            if (cell.Y < Rect.Top)
                return !ShipHasDoorAt(cell, TravelDirection.Down);
            if (cell.Y >= Rect.Bottom)
                return !ShipHasDoorAt(cell, TravelDirection.Up);

            throw new Exception("Internal error: Specified cell was not expected.");
        }

        /// <summary>
        /// Gets whether this part, as rotated on the ship, allows for a 
        /// door at its border in the given cell.
        /// </summary>
        /// <param name="cell">The cell to consider.</param>
        public bool AllowsDoorAt(IntVector2D cell) =>
            Rules.AllowsDoorAt(cell, Location, Rotation);

        /// <summary>
        /// Transforms a point from the perspective of this part's rules to its 
        /// actual location and rotation on the ship.
        /// </summary>
        /// <param name="rulesPoint">A point in coordinates relative to this part's rules.</param>
        /// <returns>The same point, but relative to the this part's location and rotation on a ship.</returns>
        public Vector2D TransformPointFromRules(Vector2D rulesPoint)
        {
            Vector2D offset = (Vector2D)Rules.Size / 2;
            Vector2D anchor = ((Rect)Rect).Center;
            Vector2D correctedPoint = anchor - offset;
            rulesPoint += correctedPoint;
            return rulesPoint.RotateAround(anchor, (float)Direction);
        }

        /// <summary>
        /// Transforms a given rotation from a perspective of this part's rules to the ship's perspective.
        /// </summary>
        /// <param name="rulesRot">The rotation to transform.</param>
        public Direction TransformRotationFromRules(Direction rulesRot)
        {
            return rulesRot + (Rotation * PiOver2);
        }

        /// <summary>
        /// Transforms a given rotation from the ship's perspective to a perspective of this part's rules.
        /// </summary>
        /// <param name="shipRot">The rotation to transform.</param>
        public Direction TransformRotationToRules(Direction shipRot)
        {
            return shipRot - (Rotation * PiOver2);
        }

        /// <summary>
        /// An internal method that is called by the ship manager when an adjacent part is added.
        /// </summary>
        public void OnAdjacentPartAdded(CommonBasePart adjPart)
        {
            AdjacentPartAdded?.Invoke(adjPart);
        }

        /// <summary>
        /// An internal method that is called by the ship manager when an adjacent part is removed.
        /// </summary>
        public void OnAdjacentPartRemoved(CommonBasePart adjPart)
        {
            AdjacentPartRemoved?.Invoke(adjPart);
        }

        /// <summary>
        /// Checks whether there is a door at the border in the specified location.
        /// </summary>
        /// <param name="cell">The cell to consider.</param>
        /// <param name="dir">The direction from the cell to the border to look at.</param>
        protected abstract bool ShipHasDoorAt(IntVector2D cell, TravelDirection dir);

        public override string ToString()
        {
            return $"{{{Rules.IDString}; Location={Location}; Rotation={Rotation}}}";
        }
    }
}
