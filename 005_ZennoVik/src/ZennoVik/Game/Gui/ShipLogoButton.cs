/*
 * Draws a button whose face shows a ghost silhouette of a ship, tinted by the button's input
 * state, with the label on top. The constructor styles the text for all four states as white bold
 * size 14, grey when disabled. It then inserts a delegated renderer just ahead of the normal-state
 * text renderer. OnRender fits the ship's intact and destroyed parts into the widget and overlays
 * the destroyed parts in red.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Timing;
using System;
using System.Drawing;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Gui
{
    class ShipLogoButton : Button
    {
        public Ships.Ship Ship { get; set; }

        public ShipLogoButton(Ships.Ship ship)
        {
            Ship = ship;

            StateNormalTextRenderer.VAlignment = VAlignment.Middle;
            StateNormalTextRenderer.Color = new Color(1.0f, 1.0f, 1.0f, 1f);
            StateNormalTextRenderer.FontStyle = FontStyle.Bold;
            StateNormalTextRenderer.FontSize = 14;

            StateHighlightedTextRenderer.VAlignment = VAlignment.Middle;
            StateHighlightedTextRenderer.Color = new Color(1.0f, 1.0f, 1.0f, 1f);
            StateHighlightedTextRenderer.FontStyle = FontStyle.Bold;
            StateHighlightedTextRenderer.FontSize = 14;

            StatePressedTextRenderer.VAlignment = VAlignment.Middle;
            StatePressedTextRenderer.Color = new Color(1.0f, 1.0f, 1.0f, 1f);
            StatePressedTextRenderer.FontStyle = FontStyle.Bold;
            StatePressedTextRenderer.FontSize = 14;

            StateDisabledTextRenderer.VAlignment = VAlignment.Middle;
            StateDisabledTextRenderer.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
            StateDisabledTextRenderer.FontStyle = FontStyle.Bold;
            StateDisabledTextRenderer.FontSize = 14;

            // Inserting at the text renderer's own index puts the ship drawing before it in
            // component order, so the label is painted over the ship.
            Components.Insert(Components.IndexOf(StateNormalTextRenderer), new WidgetDelegatedRenderer(OnRender, StateNormalNineSlice));
        }

        private void OnRender(GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Color colorScale)
        {
            // Nothing is drawn when there is no ship or the ship no longer exists.
            if (Ship == null || !Ship.Exists) return;

            Color color;
            Color dcolor;

            // Normal, highlighted and pressed share the same green and red tints at alpha 0.75,
            // while disabled uses dimmer tints at alpha 0.25.
            switch (InputStateController.InputState)
            {
                case InputState.Normal: color = new Color(0, 1, 0, 0.75f); dcolor = new Color(1, 0, 0, 0.75f); break;
                case InputState.Highlighted: color = new Color(0, 1, 0, 0.75f); dcolor = new Color(1, 0, 0, 0.75f); break;
                case InputState.Pressed: color = new Color(0, 1, 0, 0.75f); dcolor = new Color(1, 0, 0, 0.75f); break;
                case InputState.Disabled: color = new Color(0, 0.5f, 0, 0.25f); dcolor = new Color(0.5f, 0, 0, 0.25f); break;
                default: throw new Exception("Unexpected input state.");
            }

            color *= colorScale;
            
            Rect bounds = Ship.Parts.BoundingRect.Value;

            if (Ship.DestroyedParts.Count > 0)
            {
                // Widening the bounds to include destroyed parts keeps them inside the fitted
                // area.
                bounds = Rect.BoundRects(bounds, Ship.DestroyedParts.BoundingRect.Value);
            }

            // Taking the smaller ratio keeps the aspect ratio, e.g. a 100x50 rect and 20x20 bounds
            // give min(5, 2.5) = 2.5, fitting the height.
            float scale = Math.Min(uiScreenRect.Width / bounds.Width, uiScreenRect.Height / bounds.Height);
            // Passing bounds.Center with uiScreenRect.Center places the middle of the fitted
            // bounds at the middle of the widget.
            Ship.Renderer.DrawShipGhost(uiScreenRect.Center, Direction.Zero, color, scale, bounds.Center);

            if (Ship.DestroyedParts.Count > 0)
            {
                // Drawn after the intact ship, so the red redprints lie on top of it.
                Ship.RedprintRenderer.DrawRedprintsGhost(uiScreenRect.Center, Direction.Zero, dcolor, scale, bounds.Center);
            }
        }
    }
}
