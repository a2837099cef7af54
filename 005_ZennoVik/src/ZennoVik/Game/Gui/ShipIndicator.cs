/*
 * Marks one ship at the edge of the game GUI with a direction arrow and a clickable ghost image of
 * the ship. Update runs the ray from the ship's on-screen position toward the GUI center and clips
 * it to the GUI bounds. It then places the arrow and the widget's ScreenRect along that ray, and
 * refreshes the distance and mouse-over texts. OnRender draws the arrow and ghost at the place the
 * last Update computed, plus a ring when the ship is selected. Left, right and middle clicks
 * select the ship or focus the camera on it, give commands to the selected ships, or focus the
 * camera.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.Graphics;
using Halfling.Input;
using ZennoVik.Game;
using ZennoVik.Ships;
using System;
using System.Drawing;
using System.Linq;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Gui
{
    class ShipIndicator : Button
    {
        private readonly GameGui _gui;

        /// <summary>
        /// Written by Update and read by OnRender, so the arrow is drawn wherever the most recent
        /// Update put it.
        /// </summary>
        private Vector2D _arrowLoc;
        private Direction _arrowRot;

        public Ship Ship { get; }

        public ShipIndicatorRules Rules => _gui.Rules.ShipIndicators;

        public ShipIndicator(GameGui gui, Ship ship)
        {
            if (gui == null) throw new ArgumentNullException(nameof(gui));

            _gui = gui;
            Ship = ship;

            // The widget is a GhostSize square, and ShapeFunc narrows hit testing to the circle
            // inside it.
            Size = new Vector2D(Rules.GhostSize, Rules.GhostSize);

            StateNormalNineSlice.Flags = NineSliceFlags.None;
            StateHighlightedNineSlice.Flags = NineSliceFlags.None;
            StatePressedNineSlice.Flags = NineSliceFlags.None;
            StateDisabledNineSlice.Flags = NineSliceFlags.None;

            // The normal state shows the distance; the highlighted and pressed states show the
            // bold, XML-formatted mouse-over text that Update fills in.
            StateNormalTextRenderer.AutoWrap = false;

            StateHighlightedTextRenderer.AutoWrap = false;
            StateHighlightedTextRenderer.XmlFormatting = true;
            StateHighlightedTextRenderer.FontStyle = FontStyle.Bold;

            StatePressedTextRenderer.AutoWrap = false;
            StatePressedTextRenderer.XmlFormatting = true;
            StatePressedTextRenderer.FontStyle = FontStyle.Bold;

            CustomShapeFunc = ShapeFunc;

            // Placed first in the component list, ahead of the button's own components.
            Components.Insert(0, new WidgetDelegatedRenderer(OnRender, this));

            Clicked += OnLeftClicked;
            ConfigureAltClick(MouseButton.Right, OnRightClicked);
            ConfigureAltClick(MouseButton.Middle, OnMiddleClicked);
        }

        /// <summary>
        /// guiBounds is in UI coordinates and worldBounds in world units. For example, with bounds
        /// 0..800 by 0..600 (center 400,300) and the ship at UI (-100,300), the ray meets the left
        /// edge at (0,300). The arrow then sits ArrowDistFromEdge to the right of that point.
        /// </summary>
        public void Update(Rect guiBounds, Rect worldBounds)
        {
            Vector2D guiCenter = guiBounds.Center;

            Vector2D shipWorldCenter = Ship.WorldCenter;
            // World position goes to screen space through the viewport and then to UI space
            // through the root.
            Vector2D shipUIoffset = Root.TransformToUI(_gui.Game.Viewport.TransformScreenPointFromWorld(shipWorldCenter));

            Segment shipRay = new Segment(shipUIoffset, guiCenter);

            Vector2D dir = guiCenter - shipUIoffset;
            Vector2D dirNorm = dir.Normalize();

            // When FindIntersection yields null, the unclipped ray is used as-is.
            Segment edgeRay = guiBounds.FindIntersection(shipRay) ?? shipRay;

            // The endpoint nearest the ship is the one on the side of the bounds facing the ship.
            Vector2D arrowEdge = shipUIoffset.FindClosest(edgeRay.Point1, edgeRay.Point2);
            _gui.AdjustShipIndicatorLocation(ref arrowEdge, guiCenter);
            _arrowLoc = arrowEdge + dirNorm * Rules.ArrowDistFromEdge;
            // Measured from the center out to the arrow, so the arrow points away from the center
            // toward the ship.
            _arrowRot = guiCenter.DirectionTo(_arrowLoc);

            // The ghost uses its own offset from the same edge point, so the arrow and ghost can
            // sit at different depths along the ray.
            Vector2D ghostEdge = arrowEdge + dirNorm * Rules.GhostDistFromEdge;
            ScreenRect = Rect.CenteredOn(ghostEdge, Size);

            string text = _gui.Game.Mode.GetShipMouseOverText(Ship, true);
            StateHighlightedTextRenderer.Text = text;
            StatePressedTextRenderer.Text = text;

            const float MIN_DIST = 0;

            float dist = shipWorldCenter.DistanceTo(worldBounds);
            // The distance is measured to the ship's hull rather than its center. When
            // BoundingCircle is null, the subtraction gives null and ?? turns it into 0. Example:
            // 2500 minus radius 300 gives 2200, which shows as "2.20km".
            dist = Math.Max(MIN_DIST, (dist - Ship.Parts.BoundingCircle?.Radius) ?? 0f);

            const float METERS_PER_KM = 1000.0f;
            float km = dist / METERS_PER_KM;

            StateNormalTextRenderer.Text = $"{km:0.00}km";

            // Owned takes priority over enemy, in the same order OnRender uses to pick the sprite
            // and ghost color.
            if (Ship.IsSelectableByLocalPlayer)
            {
                StateNormalTextRenderer.Color = Rules.OwnedDistanceColor;
            }
            else if (Ship.IsEnemiesWithLocalPlayer)
            {
                StateNormalTextRenderer.Color = Rules.EnemyDistanceColor;
            }
            else
            {
                StateNormalTextRenderer.Color = Rules.FriendlyDistanceColor;
            }
        }

        private void OnRender(GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Color colorScale)
        {
            ISprite arrowSprite;
            Color ghostColor;

            if (Ship.IsSelectableByLocalPlayer)
            {
                arrowSprite = Rules.OwnedArrowSprite;
                ghostColor = Rules.OwnedGhostColor;
            }
            else if (Ship.IsEnemiesWithLocalPlayer)
            {
                arrowSprite = Rules.EnemyArrowSprite;
                ghostColor = Rules.EnemyGhostColor;
            }
            else
            {
                arrowSprite = Rules.FriendlyArrowSprite;
                ghostColor = Rules.FriendlyGhostColor;
            }

            // The alpha that colorScale gives is replaced below by the alpha for the current input
            // state.
            ghostColor *= colorScale;

            switch (InputStateController.InputState)
            {
                case Halfling.Gui.Components.Input.InputState.Normal: ghostColor.A = Rules.NormalGhostAlpha; break;
                case Halfling.Gui.Components.Input.InputState.Highlighted: ghostColor.A = Rules.HighlightedGhostAlpha; break;
                case Halfling.Gui.Components.Input.InputState.Pressed: ghostColor.A = Rules.PressedGhostAlpha; break;
                // Only the three listed states are handled; any other state throws during
                // rendering.
                default: throw new Exception("Unexpected input state.");
            }

            Quad q = new Quad(Rect.CenteredOn(_arrowLoc, arrowSprite.Size),
                              _arrowRot,
                              arrowSprite.VertexColor,
                              arrowSprite.UVRect);

            gfx.SetToMaterial(arrowSprite);
            gfx.Draw(ref q);

            const float NORMALIZE_PIXEL_SIZE = 0.5f;
            // Fits the ship's bounding diameter to GhostSize. For example, GhostSize 64 with
            // BoundingRadius 32 gives 64/32*0.5 = 1.
            float scale = (Rules.GhostSize / Ship.Parts.BoundingRadius) * NORMALIZE_PIXEL_SIZE;

            Ship.Renderer.DrawShipGhost(uiScreenRect.Center, Ship.Rotation, ghostColor, scale);

            if (_gui.Game.PlayerInput.SelectedShips.Contains(Ship))
            {
                // The controllable ring is used only when the local player may command this ship
                // and player control is enabled.
                CircleRenderer circleRenderer = Ship.Commands.CanReceiveCommandsFromLocalPlayer && _gui.Game.PlayerInput.IsPlayerControlEnabled
                                                    ? _gui.Game.Rules.Overlays.SelectedShipCircle
                                                    : _gui.Game.Rules.Overlays.SelectedUncontrollableShipCircle;

                

                // The ring renderer comes from shared rules, so its thickness is scaled for the UI
                // only while drawing and then put back. Otherwise every later draw with it would
                // shrink.
                float prevSize = circleRenderer.Thickness;

                circleRenderer.InnerRadius = Rules.GhostSize * 0.5f;
                circleRenderer.Thickness /= ZennoVikApp.Rules.Game.Camera.PixelOrthographicFactor;
                circleRenderer.Draw(App.Graphics, uiScreenRect.Center, Color.White);


                circleRenderer.Thickness = prevSize;
            }
        }

        /// <summary>
        /// Focuses the camera if the ship can't be selected, or if it is already selected and is
        /// the only selection or append is held. Otherwise it selects the ship. Example: with two
        /// ships selected including this one and no append, the selection is cleared to just this
        /// ship.
        /// </summary>
        private void OnLeftClicked(object sender, EventArgs e)
        {
            if (!Ship.IsSelectableByLocalPlayer || ((_gui.Game.PlayerInput.SelectedShips.Count == 1 || Inputs.AppendShipSelection) && _gui.Game.PlayerInput.SelectedShips.Contains(Ship)))
            {
                _gui.Game.Camera.ViewController.FocusOn(Ship, false, true);
            }
            else
            {
                if (!Inputs.AppendShipSelection) _gui.Game.PlayerInput.SelectedShips.Clear();

                _gui.Game.PlayerInput.SelectedShips.Add(Ship);

                App.Audio.Play(_gui.Rules.ShipSelectSound, AudioGroups.Interface);
            }
        }

        /// <summary>
        /// Every selected ship able to execute commands gets a command aimed at this ship. The same
        /// order counter is passed by reference to each GiveCommand call.
        /// </summary>
        private void OnRightClicked(object sender, EventArgs e)
        {
            bool append = Inputs.AppendShipSelection;

            Ships.Commands.CommandContext ctx = new Ships.Commands.CommandContext.ShipContext(Ship);

            int order = 0;
            foreach (Ship ship in _gui.Game.PlayerInput.SelectedShips.Where(s => s.Commands.CanExecuteCommands))
            {
                Ships.Commands.Command cmd = ship.Commands.CreateCommand(ctx, append);
                if (cmd != null)
                {
                    // The time is stamped before IsValid is checked.
                    cmd.PlayerTimeGiven = App.Clock.Time;
                    if (cmd.IsValid()) ship.Commands.GiveCommand(cmd, append, ref order);
                }
            }
        }

        private void OnMiddleClicked(object sender, EventArgs e)
        {
            _gui.Game.Camera.ViewController.FocusOn(Ship, false, true);
        }

        /// <summary>
        /// Clicks in the square's corners outside the ghost circle don't hit the button.
        /// </summary>
        private bool ShapeFunc(Widget widget, Vector2D uiMouseLoc)
        {
            Circle circle = new Circle(ScreenRect.Center, Rules.GhostSize / 2);
            return circle.Contains(uiMouseLoc);
        }
    }
}
