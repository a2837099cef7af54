using System;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Scene.Dim2;
using ZennoVik.Game.Gui;
using ZennoVik.Networking;
using ZennoVik.Ships;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Game.Sandbox.SelectionStates
{
    /// <summary>
    /// A state that allows the user to place a ship in the sandbox editor.
    /// </summary>
    internal class PlaceShipState : ISelectionState
    {
        #region Fields

        /// <summary>
        /// Gets the editor this state belongs to.
        /// </summary>
        private readonly SandboxEditor _editor;

        /// <summary>
        /// The ship to place.
        /// </summary>
        private Ship _shipPrototype;

        /// <summary>
        /// When drawing, this is the screen mouse location, in world space.
        /// </summary>
        private Vector2D _worldMouseLoc;

        /// <summary>
        /// Ship location being built.
        /// </summary>
        private Vector2D _shipLoc;

        public Direction Rotation { get; set; }

        #endregion

        #region Constructors

        public PlaceShipState(SandboxEditor editor, Ship shipPrototype)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));

            _editor = editor;

            SetShipPrototype(shipPrototype);
        }

        #endregion

        #region Methods

        public void SetShipPrototype(Ship ship)
        {
            if (_shipPrototype != ship)
            {
                // Dispose of the old ship, which serves no longer any purpose to us.
                if (_shipPrototype != null)
                    _shipPrototype.Dispose();

                _shipPrototype = ship;

                if (_shipPrototype != null)
                {
                    // Ensure we have valid blueprint data.
                    _shipPrototype.BlueprintParts.UpdateValidity();
                }

                Rotation = Direction.Zero;
            }
        }

        /// <summary>
        /// Draws any under-scene (under ships) logic for this state.
        /// </summary>
        public virtual void DrawUnderlay(DrawEventArgs e)
        {
        }

        /// <summary>
        /// Draws any over-scene (over ships) logic for this state.
        /// </summary>
        public virtual void DrawOverlay(DrawEventArgs e)
        {
            if (_shipPrototype == null)
                return;

            _shipPrototype.BlueprintRenderer.DrawBlueprintsAt((Vector2D)_shipLoc, Rotation, isValid: IsShipLocValid(_shipLoc));

            // Set camera zoom to fit ship.
            if (_shipPrototype.BlueprintParts.Count > 0)
            {
                _editor.GameState.Camera.ViewController.ZoomOutToFit(_shipPrototype.BlueprintParts.BoundingRect.Value.Size);
            }
        }

        /// <summary>
        /// Processes input events.
        /// </summary>
        public virtual void Input(InputEventArgs e)
        {
            App.Mouse.Enable();
            _worldMouseLoc = _editor.GameState.Viewport.TransformScreenPointToWorld(App.Mouse.Location);
            App.Mouse.Disable();
            
            if (_shipPrototype == null)
                return;

            if (App.Mouse.ButtonIsDown(MouseButton.Left) && !App.Mouse.IsDisabled)
            {
                float distSq = _worldMouseLoc.DistanceSquaredTo(_shipLoc);
                if (distSq > 1)
                    Rotation = _shipLoc.DirectionTo(_worldMouseLoc) + MathHelper.HalfPi;
            }
            else if (App.Mouse.ButtonWasReleased(MouseButton.Left) && !App.Mouse.IsDisabled)
            {
                if (IsShipLocValid(_shipLoc))
                {
                    // Place it.
                    var newShip = Ship.CloneFromBlueprints(_shipPrototype, (OwnerID)_editor.GameState.Messenger.UniqueID, GetShipPlayerIndex(), placeParts: false);

                    Vector2D centerOfMassOffset = _shipPrototype.BlueprintParts.BoundingCircle.Value.Center;
                    centerOfMassOffset = centerOfMassOffset.Rotate((float)Rotation);

                    newShip.Location = _shipLoc - centerOfMassOffset;
                    newShip.Rotation = Rotation;

                    _editor.GameState.GameRoot.AddShip(newShip, true, false);
                    OnShipPlaced(newShip);
                }
            }
            else
            {
                _shipLoc = _worldMouseLoc;
            }
        }

        /// <summary>
        /// Gets the desired ownership value for the newly placed ship.
        /// </summary>
        protected virtual int GetShipPlayerIndex()
        {
            int playerIndex = _editor.GameState.GameRoot.LocalPlayerIndex;

            if (playerIndex < 0)
                return 0;

            return playerIndex;
        }

        private bool IsShipLocValid(Vector2D loc)
        {
            Circle bounds = _shipPrototype.BlueprintParts.BoundingCircle ?? Circle.Zero;

            // Can only place ship if bounds doesn't intersect other ships.
            bounds.Center = loc;
            return !_editor.GameState.GameRoot.FindShipsIntersectingWith(bounds, false).Any();
        }

        /// <summary>
        /// Occurs when the selected ship is placed.
        /// </summary>
        protected virtual void OnShipPlaced(Ship ship)
        {
            if (App.Keyboard.KeyIsDown(Key.ControlLeft))
            {
                _editor.GameState.SelectedShips.Add(ship);
            }
            else
            {
                _editor.GameState.SelectSingleShip(ship);
                _editor.GameState.ClearSelectionState();
            }
        }

        #endregion
    }
}
