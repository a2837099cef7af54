/*
 * Erases a rectangle of parts from a player ship near the mouse. DrawOverlay and Input both find
 * the closest ship for the eraser size, move the world mouse point into ship-local coordinates and
 * snap it with GetPartLoc to a part-grid rectangle of EraserSize. When no ship is near,
 * DrawOverlay draws a hint rectangle in world space; for player ships it draws the snapped
 * rectangle in ship space. While the left button is held, Input removes parts in that rectangle if
 * CanRemoveParts allows it.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Input;
using ZennoVik.Ships;

namespace ZennoVik.Game.SelectionStates
{
    class RemovePartState : BaseShipDesignState
    {
        #region Properties

        public IntVector2D EraserSize { get; set; }

        #endregion

        #region Constructors

        public RemovePartState(GameState game, bool matchPhysicalToBlueprints, IntVector2D eraserSize)
            : base(game, matchPhysicalToBlueprints)
        {
            EraserSize = eraserSize;
        }

        #endregion

        #region Methods

        protected override void DrawOverlay()
        {
            Ship ship = GetCloseShip(_worldMouseLoc, EraserSize);
            if (ship == null)
            {
                //Show placement hint
                var rect = Rect.CenteredOn(_worldMouseLoc, (Vector2D)EraserSize);
                DrawEraseRect(rect);
                return;
            }

            if (ship.IsPlayerShip)
            {
                // The renderer's transform is swapped for the ship's so the rectangle is drawn in
                // ship-local part coordinates. It is restored afterwards so later world-space
                // drawing is not affected.
                Matrix lastMatrix = App.Renderer.WorldTransform;
                App.Renderer.WorldTransform = ship.WorldTransform;

                Vector2D localEraserLoc = ship.TransformPointFromWorld(_worldMouseLoc);
                IntVector2D myLoc = GetPartLoc(localEraserLoc, EraserSize);
                var rect = new Rect(myLoc, EraserSize);
                DrawEraseRect(rect);

                App.Renderer.WorldTransform = lastMatrix;
            }
        }

        protected override void Input()
        {
            Ship ship = GetCloseShip(_worldMouseLoc, EraserSize);
            if (ship == null || ship.IsPlayerShip == false) return;

            if (App.Mouse.ButtonIsDown(MouseButton.Left))
            {
                Vector2D localEraserLoc = ship.TransformPointFromWorld(_worldMouseLoc);
                IntVector2D myLoc = GetPartLoc(localEraserLoc, EraserSize);
                var rect = new IntRect(myLoc, EraserSize);

                if( CanRemoveParts( ship, rect ) )
                {
                    // When blueprint matching is on and the ship's physical state differs from its
                    // blueprints, the repair-or-reset dialog is shown and no parts are removed.
                    if (_matchPhysicalToBlueprints && !ship.PhysicalMatchesBlueprints)
                    {
                        _game.Sandbox.ShowRepairOrResetDialog( ship );
                        return;
                    }

                    RemoveParts( ship, rect );
                    _game.SelectSingleShip( ship ); //NOTE: Do this after removing parts from a ship, and HAS to be done before anything else so that the ship doesn't get sucked out of game when no longer valid.  Don't really like it.
                }
            }
        }

        #endregion
    }
}
