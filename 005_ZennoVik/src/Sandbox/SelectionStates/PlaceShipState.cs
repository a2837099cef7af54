/*
 * Selection state that draws a ship prototype's blueprints under the mouse and adds a clone of it
 * to the game when the left button is released. Holding the left button turns the prototype toward
 * the cursor. Releasing places it only if its bounding circle at that spot touches no ship.
 * Subclasses set the prototype through SetShipPrototype and can override the owning player index
 * and what happens after placement.
 */
using System;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Selection;
using Halfling.Input;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    class PlaceShipState : ISelectionState
    {
        readonly SandboxEditor _editor;
        Vector2D _worldMouseLoc;
        Vector2D _shipLoc;

        public event EventHandler<EventArgs> Executed;
        public Direction Rotation {get; set;}
        public Ship ShipPrototype {get; private set;}
        
        bool ISelectionState.ShowRotators => false;
        bool ISelectionState.ClearOnEscape => true;
        Func<bool> ISelectionState.ExecuteInteraction { get; set; }
        string ISelectionState.HudInfo => null;

        public PlaceShipState(SandboxEditor editor, Ship shipPrototype)
        {
            if(editor == null) throw new ArgumentNullException(nameof(editor));

            _editor = editor;
            SetShipPrototype(shipPrototype, false);
        }

        public void SetShipPrototype(Ship ship, bool disposeOld)
        {
            // Setting the same ship again does nothing, so it is neither disposed nor reset.
            // Otherwise the old prototype is disposed only when disposeOld is true, and rotation
            // returns to zero.
            if(ShipPrototype != ship)
            {
                if(disposeOld)
                    ShipPrototype?.Dispose();
                ShipPrototype = ship;
                ShipPrototype?.UpdateBlueprintValidity();
                Rotation = Direction.Zero;
            }
        }

        void ISelectionState.OnSelected()
        {
        }

        void ISelectionState.OnDeselected()
        {
        }

        public virtual void DrawUnderlay(Halfling.Scene.Dim2.DrawEventArgs e)
        {
        }

        public virtual void DrawOverlay(Halfling.Scene.Dim2.DrawEventArgs e)
        {
            if(ShipPrototype == null) return;

            ShipPrototype.BlueprintRenderer.DrawBlueprintsAt(_shipLoc, Rotation, IsShipLocValid(_shipLoc), true);
            // Asks the camera to fit 1.5 times the blueprint bounds, so a 40 by 20 box asks for 60
            // by 30; skipped when there are no blueprint parts.
            if(ShipPrototype.BlueprintParts.Count > 0)
                _editor.GameState.Camera.ViewController.ZoomOutToFit((Vector2D)ShipPrototype.BlueprintParts.BoundingRect.Value.Size * 1.5f);
        }

        public virtual void Input(Halfling.Scene.Dim2.InputEventArgs e)
        {
            App.Mouse.Enable();
            // The world mouse position is refreshed on every input, even when there is no
            // prototype.
            _worldMouseLoc = _editor.GameState.Viewport.TransformScreenPointToWorld(App.Mouse.Location);
            App.Mouse.Disable();

            if(ShipPrototype == null) 
                return;

            if(App.Mouse.ButtonIsDown(MouseButton.Left) && !App.Mouse.IsDisabled)
            {
                // Rotation changes only when the cursor is more than one world unit from the ship
                // spot (squared distance over 1). A quarter turn is added to the direction toward
                // the cursor.
                if(_worldMouseLoc.DistanceSquaredTo(_shipLoc) > 1f) 
                    Rotation = _shipLoc.DirectionTo(_worldMouseLoc) + (float)Math.PI / 2;
            }
            else if(App.Mouse.ButtonWasReleased(MouseButton.Left) && !App.Mouse.IsDisabled)
            {
                if(IsShipLocValid(_shipLoc))
                {
                    Ship ship = Ship.CloneFromBlueprints(ShipPrototype, GetShipPlayerIndex(), false, true);
                    // The location is _shipLoc minus the rotated bounding-circle center, so the
                    // circle's center, not the ship origin, lands on the chosen spot.
                    Vector2D offsetToCenter = ShipPrototype.BlueprintParts.BoundingCircle.Value.Center;
                    offsetToCenter = offsetToCenter.Rotate(Rotation);
                    ship.Location = _shipLoc - offsetToCenter;
                    ship.Rotation = Rotation;

                    _editor.GameState.GameRoot.AddShip(ship, setSunkenState: true);
                    OnShipPlaced(ship);

                    Executed?.Invoke(this, EventArgs.Empty);
                }
            }
            else 
                _shipLoc = _worldMouseLoc;
        }

        protected virtual int GetShipPlayerIndex()
        {
            int ret = _editor.GameState.GameRoot.PlayerState.LocalPlayerIndex;
            // A negative local player index falls back to player 0.
            return ret >= 0 ? ret : 0;
        }

        bool IsShipLocValid(Vector2D loc)
        {
            // A prototype with no bounding circle falls back to Circle.Zero moved to loc.
            Circle testCircle = ShipPrototype.BlueprintParts.BoundingCircle ?? Circle.Zero;
            testCircle.Center = loc;
            return !_editor.GameState.GameRoot.FindShipsIntersectingWith(testCircle).Any();
        }

        protected virtual void OnShipPlaced(Ship ship)
        {
            if(App.Keyboard.KeyIsDown(Key.LeftShift))
                _editor.GameState.SelectedShips.Add(ship);
            else
            {
                _editor.GameState.SelectSingleShip(ship);
                // Without Shift, the state selection is cleared after placing, so this state stops
                // being selected; with Shift, it stays active for further placements.
                _editor.GameState.StateSelectionManager.ClearSelected();
            }
        }
    }
}
