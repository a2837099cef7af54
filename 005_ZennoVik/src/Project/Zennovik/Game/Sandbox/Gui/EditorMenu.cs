/*
 * Builds a 100-wide editor menu whose height follows its contents. It holds a single Play As
 * button that opens a player menu on mouse-over.
 */
using Halfling.Geometry;
using Halfling.Gui;
using System;

namespace ZennoVik.Game.Sandbox.Gui {
    internal class EditorMenu : Box {
        public EditorMenu(SandboxEditor editor) {
            if (editor == null) {
                throw new ArgumentNullException(nameof(editor));
            }

            AutoHeight = true;
            // Height starts at 0 and AutoHeight grows it to fit the children.
            Size = new IntVector2D(100, 0);

            LayoutMode = LayoutMode.VerticalCenterTop;
            LayoutStretchedMode = LayoutStretchedMode.Horizontal;
            UseStencil = true;

            var playAs = new DropButton() {
                Size = new IntVector2D(0, 24),
                Text = "Play As >",
                DrawFlags = DrawFlags.DrawBoth,
                ShowOnMouseOver = true,
                TargetPositionMode = DropTargetPositionMode.EmptyCorner,
            };
            Add(playAs);

            var playerDropdown = new PlayerMenu(editor, this);
            playAs.Target = playerDropdown;
            // The dropdown is also registered as a drop target with the editor's game state.
            editor.GameState.AddDropTarget(playerDropdown);
        }
    }
}
