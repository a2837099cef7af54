/*
 * Builds the ship editor's tool window. The title bar holds undo and redo buttons for the single
 * selected ship's blueprint history. Row 1 holds the grab and remove tools, the rotate buttons and
 * the trashcan, and row 2 holds ungrouped parts and doors. A scroll box below holds grouped parts
 * as collapsible categories, each created the first time one of its members appears. Each tool and
 * part button is registered with the game state's selection manager and mapped to a selection
 * state object. Other buttons are enabled or dimmed from the active selection state on each
 * UI-state update.
 */
using System;
using System.Collections.Generic;
using static Halfling.App;
using Halfling.Game;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Gui;
using ZennoVik.Game.Gui;
using ZennoVik.Game.Sandbox;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Parts.Weapons;

namespace ZennoVik.Game.Sandbox.Gui
{
    /// <summary>
    /// A tool window that exposes ship-editing features to the player's mouse.
    /// </summary>
    partial class ShipEditorToolbox : WindowBox
    {
        #region Fields

        readonly SandboxEditor _editor;

        readonly Button _undoBtn, _redoBtn;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds every widget once, in a fixed order. Rows 1 and 2 and the scroll box must exist
        /// before the part loops run, because GetPartGroup places buttons into them.
        /// </summary>
        public ShipEditorToolbox(SandboxEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");

            _editor = editor;
            TitleText = "Ship Editor";
            DockedChildren.BorderPadding = new Borders(0);
            DockedChildren.WidgetPadding = new Vector2D(10, 10);


            #region Header

            _undoBtn = new Button();
            _undoBtn.DockMode = DockMode.None;
            _undoBtn.StateNormalNineSlice.Flags = NineSliceFlags.Sides;
            _undoBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Sides;
            _undoBtn.StatePressedNineSlice.Flags = NineSliceFlags.Sides;
            _undoBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Sides;
            _undoBtn.AutoSize.AutoWidthMode = AutoSizeMode.FitChildren;
            _undoBtn.Text = " Undo ";
            _undoBtn.ToolTips.Text = "Undoes the last change made to the selected ship.\n\nHotkey: Ctrl-Z";
            _undoBtn.ToolTips.InputDisabledText = "Nothing to undo.";
            // Inserting at position 0 and then 1 puts Undo and Redo ahead of whatever the title
            // box already holds, with Undo first.
            TitleBox.DockedChildren.Insert(0, _undoBtn);
            _undoBtn.Clicked += (a, b) =>
            {
                // Both undo and redo act only when exactly one ship comes back from
                // GetSingleSelectedShip. A null result, or an empty history, makes the click do
                // nothing.
                Ship? ship = _editor.GameState.GetSingleSelectedShip();
                if (ship != null && ship.BlueprintHistory.CanUndo)
                    ship.BlueprintHistory.PerformUndo();
            };

            _redoBtn = new Button();
            _redoBtn.DockMode = DockMode.None;
            _redoBtn.StateNormalNineSlice.Flags = NineSliceFlags.Sides;
            _redoBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Sides;
            _redoBtn.StatePressedNineSlice.Flags = NineSliceFlags.Sides;
            _redoBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Sides;
            _redoBtn.AutoSize.AutoWidthMode = AutoSizeMode.FitChildren;
            _redoBtn.Text = " Redo ";
            _redoBtn.ToolTips.Text = "Redoes the last change made to the selected ship.\n\nHotkey: Ctrl-Y";
            _redoBtn.ToolTips.InputDisabledText = "Nothing to redo.";
            TitleBox.DockedChildren.Insert(1, _redoBtn);
            _redoBtn.Clicked += (a, b) =>
            {
                Ship? ship = _editor.GameState.GetSingleSelectedShip();
                if (ship != null && ship.BlueprintHistory.CanRedo)
                    ship.BlueprintHistory.PerformRedo();
            };

            #endregion

            #region Row 1


            LayoutBox row1 = new LayoutBox();
            row1.DockMode = DockMode.FillTop;
            row1.NineSlice.Flags = NineSliceFlags.Bottom;
            row1.AutoSize.AutoHeightMode = AutoSizeMode.FitChildren;
            row1.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            row1.Children.BorderPadding = new Borders(10, 0, 10, 10);
            row1.Children.WidgetPadding = new Vector2D(10, 10);
            DockedChildren.Add(row1);

            // The call order sets the left-to-right order of row 1: grab, remove, the two
            // rotators, then the trashcan.
            AddGrabPartButton(row1);
            AddRemovePartButton(row1);
            AddRotators(row1);
            AddTrashcan(row1);

            #endregion

            #region Row 2

            // Row 2 has no heading. It is the default box that GetPartGroup returns for parts and
            // doors with no editor group.
            LayoutBox row2 = new LayoutBox();
            row2.DockMode = DockMode.FillTop;
            row2.NineSlice.Flags = NineSliceFlags.None;
            row2.AutoSize.AutoHeightMode = AutoSizeMode.FitChildren;
            row2.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            row2.Children.BorderPadding = new Borders(10, 0, 10, 10);
            row2.Children.WidgetPadding = new Vector2D(10, 10);
            DockedChildren.Add(row2);

            #endregion

            #region Parts Container

            ScrollBox partsScrollBox = new ScrollBox();
            partsScrollBox.AnchorRect = AnchorPresets.Fill;
            partsScrollBox.NineSlice.Flags = NineSliceFlags.None;
            // Group headers and their part boxes are added in pairs, so the top-to-bottom stretch
            // layout shows each header directly above its parts.
            partsScrollBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
            partsScrollBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenContentTooLarge;
            partsScrollBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
            partsScrollBox.Children.BorderPadding = new Borders(10, 0, 10, 10);
            partsScrollBox.Children.WidgetPadding = new Vector2D(10, 10);
            AddChild(partsScrollBox);

            #endregion

            #region Part Buttons

            // Used for each editor-groups to parts that are in each of those groups.
            var groupBoxes = new Dictionary<string, LayoutBox>();

            // Parts.
            foreach (PartRules rules in ShipRules.Player.Parts)
                AddPartButton(rules, GetPartGroup(groupBoxes, row2, rules.EditorGroup, partsScrollBox));

            // Doors.
            foreach (DoorRules rules in ShipRules.Player.Doors)
                AddDoorButton(rules, GetPartGroup(groupBoxes, row2, rules.EditorGroup, partsScrollBox));

            #endregion

            Activated += OnActivated;
            Deactivated += OnDeactivated;
        }

        /// <summary>
        /// Adds left and right rotate buttons. Each only steps the game state's PartRotation by
        /// one; the selection state decides how that value is used.
        /// </summary>
        private void AddRotators(LayoutBox box)
        {
            // Rotate left.
            Button rotateLeftBtn = new Button();
            rotateLeftBtn.Size = new IntVector2D(50, 50);
            rotateLeftBtn.Text = "↺";
            // Each of the four state renderers is tripled separately, so the arrow glyph stays
            // large whether the button is normal, highlighted, pressed or disabled.
            rotateLeftBtn.StateNormalTextRenderer.FontSize *= 3;
            rotateLeftBtn.StateHighlightedTextRenderer.FontSize *= 3;
            rotateLeftBtn.StatePressedTextRenderer.FontSize *= 3;
            rotateLeftBtn.StateDisabledTextRenderer.FontSize *= 3;
            rotateLeftBtn.ToolTips.Text = "Rotates the currently-selected part to the left.\n\nHotkey: &lt;";
            rotateLeftBtn.ToolTips.InputDisabledText = "The selected part can't be rotated.";
            rotateLeftBtn.Hotkey = Key.OemComma;
            box.AddChild(rotateLeftBtn);
            rotateLeftBtn.Clicked += (a, b) =>
            {
                _editor.GameState.PartRotation--;
            };

            // Rotate right.
            Button rotateRightBtn = new Button();
            rotateRightBtn.Size = new IntVector2D(50, 50);
            rotateRightBtn.Text = "↻";
            rotateRightBtn.StateNormalTextRenderer.FontSize *= 3;
            rotateRightBtn.StateHighlightedTextRenderer.FontSize *= 3;
            rotateRightBtn.StatePressedTextRenderer.FontSize *= 3;
            rotateRightBtn.StateDisabledTextRenderer.FontSize *= 3;
            rotateRightBtn.ToolTips.Text = "Rotates the currently-selected part to the right.\n\nHotkey: >";
            rotateRightBtn.ToolTips.InputDisabledText = "The selected part can't be rotated.";
            rotateRightBtn.Hotkey = Key.OemPeriod;
            box.AddChild(rotateRightBtn);
            rotateRightBtn.Clicked += (a, b) =>
            {
                _editor.GameState.PartRotation++;
            };

            // The subscription is never removed, so the lambda, and through it both buttons, stay
            // reachable from the game state for as long as that state lives.
            _editor.GameState.UpdatingUIState += (a, b) =>
            {
                // With no active selection state, the rotators count as hidden. Hidden rotators
                // are not removed: they stop taking input and are drawn at a quarter opacity.
                bool showRotators = _editor.GameState.GetSelectionState()?.ShowRotators ?? false;
                rotateLeftBtn.WidgetInputEnabled = showRotators;
                rotateRightBtn.WidgetInputEnabled = showRotators;
                rotateLeftBtn.RenderSettings.ColorScale = showRotators ? Color.White: new Color(1, 1, 1, 0.25f);;
                rotateRightBtn.RenderSettings.ColorScale = showRotators ? Color.White : new Color(1, 1, 1, 0.25f); ;
            };
        }

        /// <summary>
        /// Adds a button that drops the part currently held in the grab tool. It uses the Delete
        /// key as its hotkey.
        /// </summary>
        private void AddTrashcan(LayoutBox box)
        {
            ImageButton trashcanBtn = new ImageButton(_editor.GameState.Rules.Blueprints.TrashcanSprite);
            trashcanBtn.Size = new Vector2D(50, 50);
            trashcanBtn.ToolTips.Text = "Deletes the held part.\n\nHotkey: Del";
            trashcanBtn.Hotkey = Key.Delete;
            box.AddChild(trashcanBtn);
            trashcanBtn.Clicked += (a, b) =>
            {
                // Extra check to ensure the state is the right type.
                (_editor.GameState.GetSelectionState() as GrabPartState)?.ClearGrabbedObject();
            };

            _editor.GameState.UpdatingUIState += (a, b) =>
            {
                // Extra check to ensure the state is the right type.
                bool showTrashcan = (_editor.GameState.GetSelectionState() as GrabPartState)?.ShowTrashcan ?? false;
                trashcanBtn.WidgetInputEnabled = showTrashcan;
                trashcanBtn.RenderSettings.ColorScale = showTrashcan ? Color.White : new Color(1, 1, 1, 0.25f);
            };
        }

        /// <summary>
        /// Adds the grab tool as a selectable list item. Selecting it activates the GrabPartState
        /// it is mapped to in SelectionStates.
        /// </summary>
        private void AddGrabPartButton(LayoutBox box)
        {
            ImageListItem grabPartButton = new ImageListItem(_editor.GameState.Rules.Blueprints.GrabPartSprite);
            grabPartButton.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.FillInner;
            grabPartButton.ImageSprite.ScaleMode = SpriteScaleMode.Fit;
            grabPartButton.Size = new Vector2D(50, 50);
            grabPartButton.ToolTips.Text = "When selected, clicking on a ship's part will grab it and put it in hand so that you can place it elsewhere.\n\nHotkey: G";
            grabPartButton.StateNormalNineSlice.Flags = NineSliceFlags.All;
            grabPartButton.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            grabPartButton.StatePressedNineSlice.Flags = NineSliceFlags.All;
            grabPartButton.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            grabPartButton.Hotkey = Key.G;
            // Sharing StateSelectionManager with the other tools and part buttons is meant to make
            // them mutually exclusive. EnableDeselect lets a second press turn the tool off, and
            // DeselectWhenDeactivated clears it when the button is deactivated.
            grabPartButton.SelectionController.SelectionManager = _editor.GameState.StateSelectionManager;
            grabPartButton.SelectionController.DeselectWhenDeactivated = true;
            grabPartButton.SelectionController.EnableDeselect = true;
            // The map from button to state object is how the game state finds which mode to run
            // for the selected button.
            _editor.GameState.SelectionStates.Add(grabPartButton, new GrabPartState(_editor.GameState, isShipEditor: true, true));
            box.AddChild(grabPartButton);
        }

        /// <summary>
        /// Adds the remove tool. It is wired like the grab tool but mapped to a RemovePartState.
        /// </summary>
        private void AddRemovePartButton(LayoutBox box)
        {
            ImageListItem removePartButton = new ImageListItem(_editor.GameState.Rules.Blueprints.RemovePartSprite);
            removePartButton.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.FillInner;
            removePartButton.ImageSprite.ScaleMode = SpriteScaleMode.Fit;
            removePartButton.Size = new IntVector2D(50, 50);
            removePartButton.ToolTips.Text = "When selected, clicking on a ship's part will destroy that part.\n\nWhen a part is selected, hold alt and click to do the same.\n\nHotkey: E";
            removePartButton.StateNormalNineSlice.Flags = NineSliceFlags.All;
            removePartButton.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            removePartButton.StatePressedNineSlice.Flags = NineSliceFlags.All;
            removePartButton.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            removePartButton.Hotkey = Key.E;
            removePartButton.SelectionController.SelectionManager = _editor.GameState.StateSelectionManager;
            removePartButton.SelectionController.DeselectWhenDeactivated = true;
            removePartButton.SelectionController.EnableDeselect = true;
            _editor.GameState.SelectionStates.Add(removePartButton, new RemovePartState(_editor.GameState, isShipEditor: true));
            box.AddChild(removePartButton);
        }

        /// <summary>
        /// Returns the box that a part or door button should go into. A null group name means the
        /// ungrouped default row, and a known name returns its existing box.
        /// </summary>
        private static LayoutBox GetPartGroup(Dictionary<string, LayoutBox> groupBoxes, LayoutBox defaultBox, string? groupName, ScrollBox scrollBox)
        {
            if (groupName == null) return defaultBox;

            // Check if we already know about this group.
            if (!groupBoxes.TryGetValue(groupName, out LayoutBox? group))
                groupBoxes.Add(groupName, group = AddPartGroup(groupName, scrollBox));
            return group;
        }

        /// <summary>
        /// Adds a selectable header plus a wrapping box for its members to the scroll box. It
        /// returns the box so callers can fill it.
        /// </summary>
        private static LayoutBox AddPartGroup(string groupName, ScrollBox scrollBox)
        {
            // Add a new selection item for the group.
            SelectableButton groupItem = new SelectableButton();
            groupItem.SelectionController.EnableDeselect = true;
            groupItem.StateNormalNineSlice.Flags = NineSliceFlags.Sides;
            groupItem.StateHighlightedNineSlice.Flags = NineSliceFlags.Sides;
            groupItem.StatePressedNineSlice.Flags = NineSliceFlags.Sides;
            groupItem.StateDisabledNineSlice.Flags = NineSliceFlags.Sides;
            groupItem.Height = 24;
            groupItem.Text = groupName;
            // The header starts selected, so the category begins marked as expanded. The Selected
            // handler is attached only afterwards, so it does not run for this initial state.
            groupItem.IsSelected = true;
            groupItem.ToolTips.Text = "A category. Click to expand or collapse.";
            scrollBox.AddChild(groupItem);

            // Create a sub-layout that holds all parts in the group. This
            // layout can be (de)activated to make the parts show and hide
            // when the group is deselected.
            LayoutBox partsBox = new LayoutBox();
            partsBox.NineSlice.Flags = NineSliceFlags.None;
            partsBox.AutoSize.AutoHeightMode = AutoSizeMode.FitChildren;
            partsBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            partsBox.Children.WidgetPadding = new Vector2D(10, 10);
            scrollBox.AddChild(partsBox);
            // Expanding or collapsing toggles the whole box's WidgetActive flag, which shows or
            // hides every member button at once.
            groupItem.Selected += (a, b) =>
            {
                partsBox.WidgetActive = true;
            };
            groupItem.Deselected += (a, b) =>
            {
                partsBox.WidgetActive = false;
            };

            return partsBox;
        }

        /// <summary>
        /// Adds a button that starts placing a part, using AddPartState for that part's rules. The
        /// part's own editor hotkey is assigned to the button.
        /// </summary>
        private void AddPartButton(PartRules part, LayoutBox box)
        {
            // Scale down properly sized images that belong to a subcategory.
            Sprite icon = new Sprite(part.EditorIcon);
            // With ScaleMode None the sprite's own size is used as-is. Grouped icons are therefore
            // halved here; for example, an icon of size 80 is drawn at 40 inside the 50-by-50
            // button.
            if (part.EditorGroup != null)
                icon.Size *= 0.5f;
            ImageListItem startDragButton = new ImageListItem(icon);
            startDragButton.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.FillInner;
            startDragButton.ImageSprite.ScaleMode = SpriteScaleMode.None;
            startDragButton.StateNormalNineSlice.Flags = NineSliceFlags.All;
            startDragButton.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            startDragButton.StatePressedNineSlice.Flags = NineSliceFlags.All;
            startDragButton.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            startDragButton.Size = new IntVector2D(50, 50);
            startDragButton.ToolTips.Text = part.GetTooltipText();
            startDragButton.Hotkey = part.EditorHotkey;
            startDragButton.SelectionController.SelectionManager = _editor.GameState.StateSelectionManager;
            startDragButton.SelectionController.DeselectWhenDeactivated = true;
            startDragButton.SelectionController.EnableDeselect = true;
            _editor.GameState.SelectionStates.Add(startDragButton, new AddPartState(_editor.GameState, isShipEditor: true, part));
            box.AddChild(startDragButton);
        }

        /// <summary>
        /// Mirrors AddPartButton for doors, except that the mapped state is an AddDoorState built
        /// from the door's rules.
        /// </summary>
        private void AddDoorButton(DoorRules door, LayoutBox box)
        {
            // Scale down properly sized images that belong to a subcategory.
            Sprite icon = new Sprite(door.EditorIcon);
            if (door.EditorGroup != null)
                icon.Size *= 0.5f;

            ImageListItem startDragButton = new ImageListItem(icon);
            startDragButton.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.FillInner;
            startDragButton.ImageSprite.ScaleMode = SpriteScaleMode.None;
            startDragButton.StateNormalNineSlice.Flags = NineSliceFlags.All;
            startDragButton.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            startDragButton.StatePressedNineSlice.Flags = NineSliceFlags.All;
            startDragButton.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            startDragButton.Size = new IntVector2D(50, 50);
            startDragButton.ToolTips.Text = door.GetTooltipText();
            startDragButton.Hotkey = door.EditorHotkey;
            startDragButton.SelectionController.SelectionManager = _editor.GameState.StateSelectionManager;
            startDragButton.SelectionController.DeselectWhenDeactivated = true;
            startDragButton.SelectionController.EnableDeselect = true;
            _editor.GameState.SelectionStates.Add(startDragButton, new AddDoorState(_editor.GameState, isShipEditor: true, door));
            box.AddChild(startDragButton);
        }

        /// <summary>
        /// The BeforeFrameInput subscription is added on activation and removed on deactivation.
        /// This pairing keeps the handler attached at most once, and only while the window is
        /// active.
        /// </summary>
        private void OnActivated(object? sender, EventArgs e)
        {
            BeforeFrameInput += OnBeforeInput;
        }

        private void OnDeactivated(object? sender, EventArgs e)
        {
            BeforeFrameInput -= OnBeforeInput;
        }

        #endregion
    }
}
