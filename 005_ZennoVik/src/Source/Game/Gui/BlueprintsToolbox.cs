/*
 * Builds and runs the blueprint editor panel: a bottom window holding undo and redo,
 * whole-blueprint shift and rotate buttons, an options menu, tool, part and door buttons grouped
 * into tabs, crew-hiring controls and a construct button. Most handlers act on the game state's
 * single selected ship, rewrite its blueprint parts and doors between undo separators, then
 * revalidate. Tool, part and door buttons join the game state's selection manager and map to
 * selection states. Activation can pause the game and focus the camera; deactivation restores the
 * earlier pause state.
 */
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Animation;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Dialogs;
using Halfling.Gui.Layout;
using Halfling.Gui.Triggers.TweenTriggers;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using System.Collections.Generic;
using static ZennoVik.Ships.Ship;
using Color = Halfling.Graphics.Color;
using Halfling.Graphics.Text;
using Halfling.Gui.Components;
using Mathf = Halfling.Mathx;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Timing;

namespace ZennoVik.Game.Gui
{
    partial class BlueprintsToolbox : LayoutBox
    {
        /// <summary>
        /// Supplies the selected ship, the selection manager and states, player money and the pause
        /// flag to every handler here; the constructor rejects null.
        /// </summary>
        readonly GameState _gameState;

        /// <summary>
        /// Undo and redo buttons, built in AddMenus, each with a disabled tooltip for when there is
        /// nothing to undo or redo.
        /// </summary>
        Button _undoBtn;
        Button _redoBtn;
        /// <summary>
        /// Reset and match menu items, each with a disabled tooltip; their click handlers still
        /// recheck the ship before changing anything.
        /// </summary>
        MenuItem _resetBtn;
        MenuItem _matchBtn;

        readonly Button _constructBtn;
        readonly Label _insufficientFundsLbl;
        /// <summary>
        /// Docked right with zero width, right-aligned, unclipped and with XML formatting, so its
        /// text draws beyond its own rect.
        /// </summary>
        readonly Label _hudInfoLbl;
        /// <summary>
        /// Read by GetConstructionConfiguration: the toggle decides the HireCrew flag and the
        /// scroll bar value becomes the crew-hiring limit.
        /// </summary>
        ToggleButton _hireCrewToggle;
        ScrollBar _numCrewScrollBar;

        /// <summary>
        /// The grab-part list item, stored by AddGrabPartButton.
        /// </summary>
        ListItem _defaultTool;

        /// <summary>
        /// Style templates filled once in the static constructor and passed to the ImageListItem
        /// and ListItem constructors, so tool, part, door and tab buttons built from them take this
        /// style.
        /// </summary>
        static readonly ImageListItem BLACK_IMAGE_LIST_ITEM;
        static readonly ListItem BLACK_TAB;

        /// <summary>
        /// Pause state remembered when activation auto-pauses, restored by OnDeactivated.
        /// </summary>
        bool _wasPaused;

        /// <summary>
        /// Shortcut to the blueprint GUI rules, which provide the trashcan, grab and remove sprites
        /// and the construct sound.
        /// </summary>
        public BlueprintGuiRules Rules => _gameState.Rules.GameGui.Blueprints;

        /// <summary>
        /// The blueprints window, set once in the constructor; AdjustViewingRect reads its top
        /// edge.
        /// </summary>
        public Widget PrimaryWidget
        {
            get;
        }

        /// <summary>
        /// The highlighted state fills the center with translucent gray while the other states draw
        /// every slice but the center; item text is left and bottom aligned, wrapped, size 13, with
        /// padding of 1 in every state.
        /// </summary>
        static BlueprintsToolbox()
        {
            BLACK_IMAGE_LIST_ITEM = new ImageListItem();
            BLACK_IMAGE_LIST_ITEM.ImageRectController.InnerRectMode = InnerRectMode.ContainAspect;
            BLACK_IMAGE_LIST_ITEM.ImageSprite.ScaleMode = SpriteScaleMode.Cover;

            // ~NineSliceFlags.Center sets every nine-slice flag except the center one.
            BLACK_IMAGE_LIST_ITEM.StateNormalNineSlice.Flags = ~NineSliceFlags.Center;
            BLACK_IMAGE_LIST_ITEM.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            BLACK_IMAGE_LIST_ITEM.StateHighlightedNineSlice.CenterSprite.VertexColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);
            BLACK_IMAGE_LIST_ITEM.StatePressedNineSlice.Flags = ~NineSliceFlags.Center;
            BLACK_IMAGE_LIST_ITEM.StateDisabledNineSlice.Flags = ~NineSliceFlags.Center;

            BLACK_IMAGE_LIST_ITEM.StateNormalTextRenderer.HAlignment = HAlignment.Left;
            BLACK_IMAGE_LIST_ITEM.StateNormalTextRenderer.VAlignment = VAlignment.Bottom;
            BLACK_IMAGE_LIST_ITEM.StateNormalTextRenderer.AutoWrap = true;
            BLACK_IMAGE_LIST_ITEM.StateNormalTextRenderer.FontSize = 13;
            BLACK_IMAGE_LIST_ITEM.StateNormalTextRenderer.Padding = new Borders(1);
            BLACK_IMAGE_LIST_ITEM.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
            BLACK_IMAGE_LIST_ITEM.StateHighlightedTextRenderer.VAlignment = VAlignment.Bottom;
            BLACK_IMAGE_LIST_ITEM.StateHighlightedTextRenderer.AutoWrap = true;
            BLACK_IMAGE_LIST_ITEM.StateHighlightedTextRenderer.FontSize = 13;
            BLACK_IMAGE_LIST_ITEM.StateHighlightedTextRenderer.Padding = new Borders(1);
            BLACK_IMAGE_LIST_ITEM.StatePressedTextRenderer.HAlignment = HAlignment.Left;
            BLACK_IMAGE_LIST_ITEM.StatePressedTextRenderer.VAlignment = VAlignment.Bottom;
            BLACK_IMAGE_LIST_ITEM.StatePressedTextRenderer.AutoWrap = true;
            BLACK_IMAGE_LIST_ITEM.StatePressedTextRenderer.FontSize = 13;
            BLACK_IMAGE_LIST_ITEM.StatePressedTextRenderer.Padding = new Borders(1);
            BLACK_IMAGE_LIST_ITEM.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
            BLACK_IMAGE_LIST_ITEM.StateDisabledTextRenderer.VAlignment = VAlignment.Bottom;
            BLACK_IMAGE_LIST_ITEM.StateDisabledTextRenderer.AutoWrap = true;
            BLACK_IMAGE_LIST_ITEM.StateDisabledTextRenderer.FontSize = 13;
            BLACK_IMAGE_LIST_ITEM.StateDisabledTextRenderer.Padding = new Borders(1);

            // Tab template: the selected look starts from the pressed settings and then draws only
            // the left, top and right edges, leaving the bottom open; text is centered in every
            // state.
            BLACK_TAB = new ListItem();
            BLACK_TAB.StateNormalNineSlice.Flags = ~NineSliceFlags.Center;
            BLACK_TAB.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            BLACK_TAB.StateHighlightedNineSlice.CenterSprite.VertexColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);
            BLACK_TAB.StatePressedNineSlice.Flags = ~NineSliceFlags.Center;
            BLACK_TAB.StateDisabledNineSlice.Flags = ~NineSliceFlags.Center;
            BLACK_TAB.SelectedNineSlice.CopySettingsFrom(BLACK_TAB.StatePressedNineSlice);
            BLACK_TAB.SelectedNineSlice.Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Right;
            BLACK_TAB.StateNormalTextRenderer.HAlignment = HAlignment.Center;
            BLACK_TAB.StateHighlightedTextRenderer.HAlignment = HAlignment.Center;
            BLACK_TAB.StatePressedTextRenderer.HAlignment = HAlignment.Center;
            BLACK_TAB.StateDisabledTextRenderer.HAlignment = HAlignment.Center;
        }

        /// <summary>
        /// Builds the whole widget tree once. The outer box fills the screen, draws no background,
        /// lets input pass through and starts inactive. The blueprints window and the info row dock
        /// to its bottom. Inside the window sit the tools column, the column of ungrouped parts,
        /// the construct and config columns, the group tab strip and one scroll box per group.
        /// </summary>
        public BlueprintsToolbox(GameState gameState, GameGui gameGui)
        {
            if (gameState == null)
                throw new System.ArgumentNullException(nameof(gameState));
                
            _gameState = gameState;


            AnchorRect = AnchorPresets.Fill;
            NineSlice.Flags = NineSliceFlags.None;
            BlocksInput = false;
            WidgetActive = false;

            // Both influencers are weighted by one minus the trigger weight, so at weight 1 they
            // have no effect and at weight 0 they apply fully: transparent white and an offset of
            // (0, 50). In and out each take 0.1 seconds.
            Triggers.Add(new WidgetActiveTweenTrigger((widget, weightFunc) =>
                {
                    widget.Animator.AddActiveInfluencer(new ColorInfluencer(Color.TransparentWhite, 
                        new InfluencerWeightFunc(() => 1 - weightFunc())));

                    widget.Animator.AddActiveInfluencer(new OffsetInfluencer(new Vector2D(0, 50),
                        new InfluencerWeightFunc(() => 1 - weightFunc())));
                }) 
                { InTime = 0.1f, OutTime = 0.1f });


            // Tooltips in this panel use the GUI's label above; the construct button switches to
            // the no-wrap variant.
            ToolTipDisplay = gameGui.ToolTipLabelAbove;

            WindowBox blueprintsBox;
            {
                blueprintsBox = new WindowBox();
                blueprintsBox.DockMode = DockMode.Bottom;
                blueprintsBox.TitleText = "Blueprints";
                blueprintsBox.NineSlice.Borders = new Borders(1);
                blueprintsBox.NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.6f);
                blueprintsBox.TitleBox.Height = 24;
                blueprintsBox.TitleBox.NineSlice.CenterSprite.VertexColor = new Color(0.3f, 0.3f, 0.3f, 0.6f);
                blueprintsBox.AutoSize.AutoHeightMode = AutoSizeMode.Set;
                blueprintsBox.AutoSize.Anchor = new Vector2D(0, 1);
                // Only the top edge and the center are drawn, and resize, drag, raise and
                // AutoClose are off, so the window stays docked at the bottom; its close button
                // runs OnCloseClicked, which deactivates the whole toolbox.
                blueprintsBox.NineSlice.Flags = NineSliceFlags.Top | NineSliceFlags.Center;
                blueprintsBox.ResizeController.ComponentActive = false;
                blueprintsBox.DragController.ComponentActive = false;
                blueprintsBox.DockedChildren.BorderPadding = new Borders(0, 0, 0, 10);
                blueprintsBox.DockedChildren.WidgetPadding = new Vector2D(10, 10);
                blueprintsBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
                blueprintsBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
                
                blueprintsBox.RaiseController.ComponentActive = false;
                blueprintsBox.AutoClose = false;
                blueprintsBox.CloseButton.Clicked += OnCloseClicked;
                DockedChildren.Add(blueprintsBox);
                // Registered with the GUI as an indicator blocker, as are the rotator and trashcan
                // buttons.
                gameGui.AddIndicatorBlocker(blueprintsBox);
                PrimaryWidget = blueprintsBox;

                // AddMenus fills the title bar with undo, redo, shift, rotate and options
                // controls.
                AddMenus(blueprintsBox.TitleBox);
            }

            LayoutBox infoBox;
            {
                infoBox = new LayoutBox();
                infoBox.DockMode = DockMode.Bottom;
                // Info row 60 tall, docked above the blueprints window, passing input through; its
                // children lay out centered at the bottom.
                infoBox.Height = 60;
                infoBox.NineSlice.Flags = NineSliceFlags.None;
                infoBox.BlocksInput = false;
                infoBox.Children.LayoutAlgorithm = LayoutAlgorithms.CenterBottom;
                infoBox.Children.BorderPadding = new Borders(0, 0, 0, 10);
                infoBox.Children.WidgetPadding = new Vector2D(10, 10);
                // Clipping and culling are off so the labels and the 50x50 rotator and trashcan
                // buttons can draw outside their boxes.
                infoBox.Children.ClipChildren = false;
                infoBox.DockedChildren.ClipChildren = false;
                infoBox.DockedChildren.CullChildren = false;
                DockedChildren.Add(infoBox);

                _insufficientFundsLbl = new Label();
                _insufficientFundsLbl.DockMode = DockMode.Top;
                // Zero height with clipping off: the red text is bottom-aligned and draws outside
                // the label's own rect.
                _insufficientFundsLbl.Height = 0;
                _insufficientFundsLbl.Text = "INSUFFICIENT FUNDS";
                _insufficientFundsLbl.TextRenderer.Color = Color.Red;
                _insufficientFundsLbl.TextRenderer.FontSize = 24;
                _insufficientFundsLbl.TextRenderer.HAlignment = HAlignment.Center;
                _insufficientFundsLbl.TextRenderer.VAlignment = VAlignment.Bottom;
                _insufficientFundsLbl.TextRenderer.AutoWrap = false;
                _insufficientFundsLbl.TextRenderer.Clip = false;
                _insufficientFundsLbl.TextRenderer.Padding = new Borders(0, 0, 0, 5);
                // The opacity pulses: the influencer toward white at 35% alpha is weighted by
                // Mathf.Wave of the clock time and 1.5, so its weight changes with time while the
                // label shows.
                _insufficientFundsLbl.Animator.AddActiveInfluencer(new ColorInfluencer(new Color(1, 1, 1, 0.35f),
                    new InfluencerWeightFunc(() => (float?)Mathf.Wave((float)App.Clock.Time, 1.5f)), false));
                infoBox.DockedChildren.Add(_insufficientFundsLbl);

                _hudInfoLbl = new Label();
                _hudInfoLbl.DockMode = DockMode.Right;
                _hudInfoLbl.Width = 0;
                _hudInfoLbl.TextRenderer.HAlignment = HAlignment.Right;
                _hudInfoLbl.TextRenderer.VAlignment = VAlignment.Bottom;
                _hudInfoLbl.TextRenderer.AutoWrap = false;
                _hudInfoLbl.TextRenderer.Clip = false;
                _hudInfoLbl.TextRenderer.Padding = new Borders(0, 0, 10, 10);
                _hudInfoLbl.TextRenderer.XmlFormatting = true;
                infoBox.DockedChildren.Add(_hudInfoLbl);
            }

            // Rotators and trashcan join the info row after the labels; handlers on
            // UpdatingUIState control their visibility.
            AddRotators(infoBox, gameGui);
            AddTrashcan(infoBox, gameGui);
            

            LayoutBox toolsBox;
            {
                toolsBox = new LayoutBox();
                toolsBox.DockMode = DockMode.Left;
                // 60 wide, which fits the 50x50 grab and remove buttons with 10 of padding.
                toolsBox.Width = 60;
                toolsBox.NineSlice.Flags = NineSliceFlags.None;
                toolsBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftVertical;
                toolsBox.Children.BorderPadding = new Borders(10, 0, 0, 10);
                toolsBox.Children.WidgetPadding = new Vector2D(10, 10);
                blueprintsBox.DockedChildren.Add(toolsBox);

                AddGrabPartButton(toolsBox);
                AddRemovePartButton(toolsBox);
            }

            LayoutBox buildingBox;
            {
                buildingBox = new LayoutBox();
                buildingBox.DockMode = DockMode.Left;
                buildingBox.AutoSize.AutoWidthMode = AutoSizeMode.Set;
                buildingBox.NineSlice.Flags = NineSliceFlags.Left | NineSliceFlags.Right;
                // Parts and doors with a null EditorGroup land here as 50x50 buttons tiled
                // vertically.
                buildingBox.Children.LayoutAlgorithm = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.Vertical, true, 2);
                buildingBox.Children.BorderPadding = new Borders(10, 0, 10, 10);
                buildingBox.Children.WidgetPadding = new Vector2D(10, 10);
                blueprintsBox.DockedChildren.Add(buildingBox);

                LayoutBox categoryBox;
                {
                    categoryBox = new LayoutBox();
                    categoryBox.DockMode = DockMode.Right;
                    categoryBox.Width = 160;
                    categoryBox.NineSlice.Flags = NineSliceFlags.None;
                    categoryBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                    categoryBox.Children.BorderPadding = new Borders(0, 0, 10, 10);
                    // The category and config boxes dock into blueprintsBox, not into their
                    // enclosing boxes; the braces only scope the local variables.
                    blueprintsBox.DockedChildren.Add(categoryBox);

                    _constructBtn = new Button();
                    // 75 tall with hotkey R; every state has XML formatting so the button text can
                    // hold markup.
                    _constructBtn.Height = 75;
                    _constructBtn.Text = "MAKE IT SO";
                    _constructBtn.Hotkey = Halfling.Input.Key.R;
                    _constructBtn.ToolTipDisplay = gameGui.ToolTipLabelAboveNoWrap;
                    _constructBtn.StateNormalTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    _constructBtn.StateNormalTextRenderer.XmlFormatting = true;
                    _constructBtn.StateHighlightedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    _constructBtn.StateHighlightedTextRenderer.XmlFormatting = true;
                    _constructBtn.StatePressedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    _constructBtn.StatePressedTextRenderer.XmlFormatting = true;
                    _constructBtn.StateDisabledTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
                    _constructBtn.StateDisabledTextRenderer.XmlFormatting = true;
                    _constructBtn.Clicked += OnConstructClicked;
                    categoryBox.AddChild(_constructBtn);

                    LayoutBox configBox;
                    {
                        configBox = new LayoutBox();
                        configBox.DockMode = DockMode.Right;
                        // 200 wide, docked right, holding the crew toggle and the crew-count bar.
                        configBox.Width = 200;
                        configBox.NineSlice.Flags = NineSliceFlags.None;
                        configBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
                        configBox.Children.BorderPadding = new Borders(0, 0, 0, 10);
                        configBox.Children.WidgetPadding = new Vector2D(4, 4);
                        blueprintsBox.DockedChildren.Add(configBox);

                        AddConfigOptions(configBox, gameGui);
                    }
                }

                // Tab strip for part groups: AddPartGroup adds one tab per distinct EditorGroup as
                // parts and doors are walked, wrapping horizontally.
                ListBox listBox = new ListBox();
                listBox.DockMode = DockMode.Top;
                listBox.AutoSize.AutoHeightMode = AutoSizeMode.Set;
                listBox.NineSlice.Flags = NineSliceFlags.None;
                listBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
                listBox.Children.WidgetPadding = new Vector2D(2, 2);
                listBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
                listBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
                blueprintsBox.DockedChildren.Add(listBox);

                // Maps each EditorGroup name to its scroll box so all members of a group share one
                // box; groups appear in the order their first buildable member is met.
                var partGroups = new Dictionary<string, ScrollBox>();

                // Only buildable entries get buttons, and parts are walked before doors, so within
                // a group parts come first.
                foreach (PartRules part in ShipRules.Player.Parts)
                    if (part.IsBuildable)
                        AddPartButton(part, GetPartGroup(partGroups, buildingBox, part.EditorGroup, blueprintsBox, listBox));

                foreach (DoorRules door in ShipRules.Player.Doors)
                    if (door.IsBuildable)
                        AddDoorButton(door, GetPartGroup(partGroups, buildingBox, door.EditorGroup, blueprintsBox, listBox));

                // Selects the first group tab so its scroll box shows. Children[0] needs at least
                // one buildable part or door with a non-null EditorGroup.
                listBox.Children[0].IsSelected = true;
            }
            
            // Pausing, camera focus and the blueprint overlay follow the toolbox's own activation.
            Activated += OnActivated;
            Deactivated += OnDeactivated;
        }

        /// <summary>
        /// Callers pass the screen view rect by reference and get its bottom cut to the window's
        /// top edge: with the window top at y 620, the view ends at 620.
        /// </summary>
        public void AdjustViewingRect(ref Rect viewRect)
        {
            //Viewing area only extends up to the top of the Blueprints panel while open.
            viewRect.Bottom = PrimaryWidget.ScreenRect.Top;
        }

        /// <summary>
        /// Title bar controls dock left in the order added. Each shift button sends ShiftSaveData
        /// with a one-cell offset through ModifyBlueprints; y grows downward, so up is (0, -1). The
        /// rotate buttons send RotateLeft or RotateRight instead.
        /// </summary>
        void AddMenus(LayoutBox box)
        {
            //Undo button.
            _undoBtn = new Button();
            _undoBtn.DockMode = DockMode.Left;
            _undoBtn.Text = " Undo ";
            _undoBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
            _undoBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
            _undoBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
            _undoBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
            _undoBtn.AutoSize.AutoWidthMode = AutoSizeMode.Set;
            _undoBtn.ToolTips.Text = "Undoes the last change made to the selected ship.\n\nHotkey: Ctrl-Z";
            _undoBtn.ToolTips.InputDisabledText = "Nothing to undo.";
            // Does nothing without a single selected ship or when the history has nothing to undo;
            // redo mirrors this with CanRedo.
            _undoBtn.Clicked += (a, b) =>
                {
                    Ship ship = _gameState.GetSingleSelectedShip();
                    if (ship != null && ship.BlueprintHistory.CanUndo)
                        ship.BlueprintHistory.PerformUndo();
                };
            box.DockedChildren.Add(_undoBtn);

            //Redo button.
            _redoBtn = new Button();
            _redoBtn.DockMode = DockMode.Left;
            _redoBtn.Text = " Redo ";
            _redoBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
            _redoBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
            _redoBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
            _redoBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
            _redoBtn.AutoSize.AutoWidthMode = AutoSizeMode.Set;
            _redoBtn.ToolTips.Text = "Redoes the last change made to the selected ship.\n\nHotkey: Ctrl-Y";
            _redoBtn.ToolTips.InputDisabledText = "Nothing to redo.";
            _redoBtn.Clicked += (a, b) =>
                {
                    Ship ship = _gameState.GetSingleSelectedShip();
                    if (ship != null && ship.BlueprintHistory.CanRedo)
                        ship.BlueprintHistory.PerformRedo();
                };
            box.DockedChildren.Add(_redoBtn);

            //Shift left button.
            {
                Button shiftLeftBtn = new Button();
                shiftLeftBtn.DockMode = DockMode.Left;
                shiftLeftBtn.Width = 24;
                shiftLeftBtn.Text = "←";
                shiftLeftBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                shiftLeftBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                shiftLeftBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                shiftLeftBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                shiftLeftBtn.ToolTips.Text = "Shifts the entire blueprints one to the left.";
                // The lambda adapts ShiftSaveData to the BlueprintsModifier signature; the arrays
                // change in place and the ref parameters are not reassigned.
                shiftLeftBtn.Clicked += (a, b) => ModifyBlueprints(
                    (ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(-1, 0)));
                box.DockedChildren.Add(shiftLeftBtn);
            }

            //Shift up button.
            {
                Button shiftUpBtn = new Button();
                shiftUpBtn.DockMode = DockMode.Left;
                shiftUpBtn.Width = 24;
                shiftUpBtn.Text = "↑";
                shiftUpBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                shiftUpBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                shiftUpBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                shiftUpBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                shiftUpBtn.ToolTips.Text = "Shifts the entire blueprints one up.";
                shiftUpBtn.Clicked += (a, b) => ModifyBlueprints(
                    (ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(0, -1)));
                box.DockedChildren.Add(shiftUpBtn);
            }

            //Shift down button.
            {
                Button shiftDownBtn = new Button();
                shiftDownBtn.DockMode = DockMode.Left;
                shiftDownBtn.Width = 24;
                shiftDownBtn.Text = "↓";
                shiftDownBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                shiftDownBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                shiftDownBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                shiftDownBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                shiftDownBtn.ToolTips.Text = "Shifts the entire blueprints one down.";
                shiftDownBtn.Clicked += (a, b) => ModifyBlueprints(
                    (ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(0, 1)));
                box.DockedChildren.Add(shiftDownBtn);
            }

            //Shift right button.
            {
                Button shiftRightBtn = new Button();
                shiftRightBtn.DockMode = DockMode.Left;
                shiftRightBtn.Width = 24;
                shiftRightBtn.Text = "→";
                shiftRightBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                shiftRightBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                shiftRightBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                shiftRightBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                shiftRightBtn.ToolTips.Text = "Shifts the entire blueprints one to the right.";
                shiftRightBtn.Clicked += (a, b) => ModifyBlueprints(
                    (ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(1, 0)));
                box.DockedChildren.Add(shiftRightBtn);
            }

            //Rotate left button.
            {
                Button rotateLeftBtn = new Button();
                rotateLeftBtn.DockMode = DockMode.Left;
                rotateLeftBtn.Width = 24;
                rotateLeftBtn.Text = "↺";
                rotateLeftBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                rotateLeftBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                rotateLeftBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                rotateLeftBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                rotateLeftBtn.ToolTips.Text = "Rotates the entire blueprints 90-degrees counter-clockwise.";
                rotateLeftBtn.Clicked += (a, b) => ModifyBlueprints(RotateLeft);
                box.DockedChildren.Add(rotateLeftBtn);
            }

            //Rotate right button.
            {
                Button rotateRightBtn = new Button();
                rotateRightBtn.DockMode = DockMode.Left;
                rotateRightBtn.Width = 24;
                rotateRightBtn.Text = "↻";
                rotateRightBtn.StateNormalNineSlice.Flags = NineSliceFlags.Center;
                rotateRightBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
                rotateRightBtn.StatePressedNineSlice.Flags = NineSliceFlags.Center;
                rotateRightBtn.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
                rotateRightBtn.ToolTips.Text = "Rotates the entire blueprints 90-degrees clockwise.";
                rotateRightBtn.Clicked += (a, b) => ModifyBlueprints(RotateRight);
                box.DockedChildren.Add(rotateRightBtn);
            }

            // The "..." options category docks after the rotate buttons and holds reset, clear,
            // match, save and load.
            MenuCategory optionsCategory = new MenuCategory();
            optionsCategory.Text = "...";
            optionsCategory.DockMode = DockMode.Left;
            box.DockedChildren.Add(optionsCategory);

            _resetBtn = optionsCategory.AddItem("Reset Blueprints");
            _resetBtn.ToolTips.Text = "Resets the ship's blueprints to match the last time the ship was repaired or built.";
            _resetBtn.ToolTips.InputDisabledText = "Nothing to reset.";
            // Runs only when ConstructionEqualsRebuild is false. Separators before and after the
            // change keep it apart from neighboring edits in the history, and validity is
            // recomputed last; clear and match follow the same sequence.
            _resetBtn.Clicked += (a, b) =>
            {
                Ship ship = _gameState.GetSingleSelectedShip();
                if (ship != null && !ship.ConstructionEqualsRebuild())
                {
                    ship.BlueprintHistory.PushUndoSeparator();
                    // Reset and match both call MatchBlueprintsToPhysical and differ only in the
                    // first argument: true here, false for match.
                    ship.MatchBlueprintsToPhysical(true, true);
                    ship.BlueprintHistory.PushUndoSeparator();
                    ship.UpdateBlueprintValidity();
                }
            };
            MenuItem clearBtn = optionsCategory.AddItem("Clear Blueprints");
            clearBtn.ToolTips.Text = "Clears all existing blueprints so you can start designing from scratch.";
            clearBtn.Clicked += (a, b) =>
            {
                Ship ship = _gameState.GetSingleSelectedShip();
                // Clearing needs only a selected ship, so clearing empty blueprints still pushes
                // both separators.
                if (ship != null)
                {
                    ship.BlueprintHistory.PushUndoSeparator();
                    ship.ClearBlueprints(true, false);
                    ship.BlueprintHistory.PushUndoSeparator();
                    ship.UpdateBlueprintValidity();
                }
            };
            _matchBtn = optionsCategory.AddItem("Match Blueprints To Ship");
            _matchBtn.ToolTips.Text = "Reconfigures the ship's blueprints to match the current physical configuration of the ship," +
                " eliminating any destroyed parts from the blueprints.";
            _matchBtn.ToolTips.InputDisabledText = "Already matching.";
            _matchBtn.Clicked += (a, b) =>
            {
                Ship ship = _gameState.GetSingleSelectedShip();
                // Skipped when PhysicalMatchesBlueprints is already true.
                if (ship != null && !ship.PhysicalMatchesBlueprints)
                {
                    ship.BlueprintHistory.PushUndoSeparator();
                    ship.MatchBlueprintsToPhysical(false, true);
                    ship.BlueprintHistory.PushUndoSeparator();
                    ship.UpdateBlueprintValidity();
                }
            };
            optionsCategory.AddSeparator();
            MenuItem saveBtn = optionsCategory.AddItem("Save Blueprints");
            saveBtn.ToolTips.Text = "Save the ship's blueprints to a file so that they can be loaded later.";
            // Async: the ship is looked up before the dialog, which starts with the ship's name,
            // and the same ship is saved after the await; a null name ends the handler without
            // saving.
            saveBtn.Clicked += async (a, b) =>
            {
                Ship ship = _gameState.GetSingleSelectedShip();
                if (ship != null)
                {
                    string saveName = await ShipDialog.Show(ShipDialogMode.Save, ship.Metadata.ShipName);
                    if (saveName != null)
                        ship.SaveBlueprintsAs(saveName, true);
                }
            };
            MenuItem loadBtn = optionsCategory.AddItem("Load Blueprints");
            loadBtn.ToolTips.Text = "Replaces the current blueprints with one loaded from a previously-saved file.";
            loadBtn.Clicked += async (a, b) =>
            {
                Ship ship = _gameState.GetSingleSelectedShip();
                if (ship != null)
                {
                    // Same pattern as save: a null name loads nothing; otherwise Load runs on the
                    // ship looked up before the dialog.
                    string loadName = await ShipDialog.Show(ShipDialogMode.Load);
                    if (loadName != null)
                        ship.Load(loadName, true, true, true, false);
                }
            };
        }
        /// <summary>
        /// Two 50x50 buttons with triple-size arrow text, on the comma and period hotkeys; clicks
        /// step the game state's PartRotation down or up by one.
        /// </summary>
        void AddRotators(LayoutBox box, GameGui gameGui)
        {
            Button rotateLeftBtn = new Button();
            rotateLeftBtn.Size = new IntVector2D(50, 50);
            rotateLeftBtn.Text = "↺";
            rotateLeftBtn.StateNormalTextRenderer.FontSize *= 3;
            rotateLeftBtn.StateHighlightedTextRenderer.FontSize *= 3;
            rotateLeftBtn.StatePressedTextRenderer.FontSize *= 3;
            rotateLeftBtn.StateDisabledTextRenderer.FontSize *= 3;
            // &lt; is the XML escape for the less-than sign.
            rotateLeftBtn.ToolTips.Text = "Rotates the currently-selected part counter-clockwise.\n\nHotkey: &lt;";
            rotateLeftBtn.ToolTips.InputDisabledText = "The selected part can't be rotated.";
            rotateLeftBtn.Hotkey = Halfling.Input.Key.Comma;
            box.AddChild(rotateLeftBtn);

            rotateLeftBtn.Clicked += (a, b) => --_gameState.PartRotation;
            gameGui.AddIndicatorBlocker(rotateLeftBtn);

            Button rotateRightBtn = new Button();
            rotateRightBtn.Size = new IntVector2D(50, 50);
            rotateRightBtn.Text = "↻";
            rotateRightBtn.StateNormalTextRenderer.FontSize *= 3;
            rotateRightBtn.StateHighlightedTextRenderer.FontSize *= 3;
            rotateRightBtn.StatePressedTextRenderer.FontSize *= 3;
            rotateRightBtn.StateDisabledTextRenderer.FontSize *= 3;
            rotateRightBtn.ToolTips.Text = "Rotates the currently-selected part clockwise.\n\nHotkey: >";
            rotateRightBtn.ToolTips.InputDisabledText = "The selected part can't be rotated.";
            rotateRightBtn.Hotkey = Halfling.Input.Key.Period;
            box.AddChild(rotateRightBtn);

            rotateRightBtn.Clicked += (a, b) => ++_gameState.PartRotation;
            gameGui.AddIndicatorBlocker(rotateRightBtn);

            // Runs on every UI-state update: both rotators show only when a selection state exists
            // and its ShowRotators is true; a null state hides them.
            _gameState.UpdatingUIState += (a, b) =>
                {
                    bool show = _gameState.GetSelectionState()?.ShowRotators ?? false;
                    rotateLeftBtn.WidgetActive = show;
                    rotateRightBtn.WidgetActive = show;
                };
        }
        /// <summary>
        /// The trashcan acts only in GrabPartState: clicks in any other state do nothing, and it
        /// shows only when that state's ShowTrashcan is true, staying hidden for other or null
        /// states.
        /// </summary>
        void AddTrashcan(LayoutBox box, GameGui gameGui)
        {
            ImageButton trashcanBtn = new ImageButton(Rules.TrashcanSprite);
            trashcanBtn.Size = new Vector2D(50, 50);
            trashcanBtn.ToolTips.Text = "Deletes the held part.\n\nHotkey: Del";
            trashcanBtn.Hotkey = Halfling.Input.Key.Delete;
            box.AddChild(trashcanBtn);

            gameGui.AddIndicatorBlocker(trashcanBtn);

            trashcanBtn.Clicked += (a, b) =>
                {
                    var selState = _gameState.GetSelectionState() as GrabPartState;
                    selState?.ClearGrabbedObject();
                };
            _gameState.UpdatingUIState += (a, b) =>
                {
                    var selState = _gameState.GetSelectionState() as GrabPartState;
                    trashcanBtn.WidgetActive = selState?.ShowTrashcan ?? false;
                };
        }

        /// <summary>
        /// Grab tool: joins the shared state selection manager, maps to a GrabPartState and is kept
        /// as _defaultTool. Unlike the remove, part and door buttons, it leaves EnableDeselect at
        /// its default.
        /// </summary>
        void AddGrabPartButton(LayoutBox box)
        {
            ImageListItem moveBtn = new ImageListItem(Rules.GrabPartSprite, BLACK_IMAGE_LIST_ITEM);
            moveBtn.ImageSprite.ScaleMode = SpriteScaleMode.Aspect;
            moveBtn.Size = new Vector2D(50, 50);
            moveBtn.ToolTips.Text = "When selected, clicking on a ship's part will grab it and put it in hand so that you can place it elsewhere.\n\nHotkey: G";
            moveBtn.Hotkey = Halfling.Input.Key.G;
            moveBtn.SelectionController.SelectionManager = _gameState.StateSelectionManager;
            moveBtn.SelectionController.DeselectWhenDeactivated = true;
            box.AddChild(moveBtn);
            _gameState.SelectionStates.Add(moveBtn, new GrabPartState(_gameState, false, false));

            _defaultTool = moveBtn;
        }
        /// <summary>
        /// Remove tool on hotkey E, mapped to a RemovePartState in the same selection manager as
        /// the other tools and part buttons.
        /// </summary>
        void AddRemovePartButton(LayoutBox box)
        {
            ImageListItem removeBtn = new ImageListItem(Rules.RemovePartSprite, BLACK_IMAGE_LIST_ITEM);
            removeBtn.ImageSprite.ScaleMode = SpriteScaleMode.Aspect;
            removeBtn.Size = new IntVector2D(50, 50);
            removeBtn.ToolTips.Text = "When selected, clicking on a ship's part will destroy that part.\n\nWhen a part is selected, hold alt and click to do the same.\n\nHotkey: E";
            removeBtn.Hotkey = Halfling.Input.Key.E;
            removeBtn.SelectionController.SelectionManager = _gameState.StateSelectionManager;
            removeBtn.SelectionController.DeselectWhenDeactivated = true;
            removeBtn.SelectionController.EnableDeselect = true;
            box.AddChild(removeBtn);
            _gameState.SelectionStates.Add(removeBtn, new RemovePartState(_gameState, false));
        }

        /// <summary>
        /// The toggle starts selected and its disabled tooltip repeats the normal one. The crew bar
        /// starts with a range of 0 to 0 and a step of 1, so it holds 0 until its range is widened;
        /// its left border padding is 28.
        /// </summary>
        void AddConfigOptions(LayoutBox configBox, GameGui gameGui)
        {
            _hireCrewToggle = new ToggleButton();
            _hireCrewToggle.Height = 28;
            _hireCrewToggle.Text = " X Crew";
            _hireCrewToggle.ToolTips.Text = "Hire crew to fill empty beds. If you have more crew than beds, the extra crew will always be fired.";
            _hireCrewToggle.ToolTips.InputDisabledText = _hireCrewToggle.ToolTips.Text;
            _hireCrewToggle.IsSelected = true;

            _hireCrewToggle.StateNormalNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.StateDisabledNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.StateNormalTextRenderer.HAlignment = HAlignment.Left;
            _hireCrewToggle.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
            _hireCrewToggle.StatePressedTextRenderer.HAlignment = HAlignment.Left;
            _hireCrewToggle.StateDisabledTextRenderer.HAlignment = HAlignment.Left;

            _hireCrewToggle.SelectedDisabledNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.DeselectedDisabledNineSlice.Flags = NineSliceFlags.None;

            _hireCrewToggle.StateNormalTextRenderer.XmlFormatting = true;
            _hireCrewToggle.StateHighlightedTextRenderer.XmlFormatting = true;
            _hireCrewToggle.StatePressedTextRenderer.XmlFormatting = true;
            _hireCrewToggle.StateDisabledTextRenderer.XmlFormatting = true;
            configBox.AddChild(_hireCrewToggle);

            _numCrewScrollBar = new ScrollBar(ScrollBar.Direction.Horizontal);
            _numCrewScrollBar.Height = 24;
            _numCrewScrollBar.MinValue = 0;
            _numCrewScrollBar.MaxValue = 0;
            _numCrewScrollBar.Value = 0;
            _numCrewScrollBar.Interval = 1;
            _numCrewScrollBar.Paddle.ShowValueText = true;
            _numCrewScrollBar.ToolTips.Text = "The number of crew to hire.";
            _numCrewScrollBar.NineSlice.Flags = NineSliceFlags.None;
            _numCrewScrollBar.DockedChildren.BorderPadding = new Borders(28, 0, 0, 0);
            configBox.AddChild(_numCrewScrollBar);
        }

        /// <summary>
        /// Returns defaultBox for a null group; otherwise finds or creates the group's scroll box
        /// and caches it. Two calls with "Hull" build one tab and one box on the first call and
        /// return that same box on the second.
        /// </summary>
        static LayoutBox<Widget, Widget> GetPartGroup(Dictionary<string, ScrollBox> groupBoxes, LayoutBox defaultBox,
            string groupName, WindowBox windowBox, ListBox groupButtonsBox)
        {
            if (groupName == null)
                return defaultBox;

            if (!groupBoxes.TryGetValue(groupName, out var groupBox))
            {
                groupBox = AddPartGroup(groupName, windowBox, groupButtonsBox);
                groupBoxes.Add(groupName, groupBox);
            }
            return groupBox;
        }
        /// <summary>
        /// Adds a tab and a hidden scroll box docked at the top of the window. (64 + 10) + 10 = 84
        /// matches the 84x84 grouped buttons; the scroll bar steps by 94, which is 84 plus 10 of
        /// padding, and the wheel by -94.
        /// </summary>
        static ScrollBox AddPartGroup(string groupName, WindowBox windowBox, ListBox groupButtonsBox)
        {
            ListItem groupBtn = new ListItem(BLACK_TAB);
            groupBtn.Size = new IntVector2D(100, 28);
            groupBtn.Text = groupName;
            groupButtonsBox.AddChild(groupBtn);
            
            ScrollBox groupBox = new ScrollBox();
            groupBox.DockMode = DockMode.Top;
            groupBox.Height = (64 + 10) + 10;
            groupBox.NineSlice.Flags = NineSliceFlags.None;
            groupBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            groupBox.Children.WidgetPadding = new Vector2D(10, 10);
            groupBox.VerticalScrollBar.IncrementAmount = (64 + 10) + 10 + 10;
            groupBox.ScrollWheelController.IncrementAmount = -(64 + 10) - 10 - 10;
            groupBox.WidgetActive = false;
            groupBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Dynamic;
            groupBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
            windowBox.DockedChildren.Add(groupBox);

            // Ties the box's active state to its tab's selection, so selecting a tab shows its
            // box; every box starts inactive until then.
            groupBtn.ComponentToggles[groupBox] = new SelectionStateToggle(groupBtn.SelectionController, true);
            return groupBox;
        }

        /// <summary>
        /// Builds a button mapped to an AddPartState for this part. The label falls back from
        /// IconName to Name, and the size matches the container: 84x84 in a group, 50x50 otherwise.
        /// A green price from Cost.ToMoneyString is added as an extra top-left text renderer on the
        /// normal-state nine slice.
        /// </summary>
        void AddPartButton(PartRules part, LayoutBox<Widget, Widget> box)
        {
            ImageListItem partBtn = new ImageListItem(part.EditorIcon, BLACK_IMAGE_LIST_ITEM);
            partBtn.Text = part.IconName ?? part.Name;
            partBtn.Size = part.EditorGroup != null ? new IntVector2D(84, 84) : new IntVector2D(50, 50);
            partBtn.ToolTips.Text = part.GetTooltipText();
            partBtn.Hotkey = part.EditorHotkey;
            partBtn.SelectionController.SelectionManager = _gameState.StateSelectionManager;
            partBtn.SelectionController.DeselectWhenDeactivated = true;
            partBtn.SelectionController.EnableDeselect = true;
            box.AddChild(partBtn);
            _gameState.SelectionStates.Add(partBtn, new AddPartState(_gameState, false, part));

            Halfling.Gui.Components.Graphics.WidgetTextRenderer priceLabel = new WidgetTextRenderer(partBtn.StateNormalNineSlice);
            priceLabel.Text = part.Cost.ToMoneyString();
            priceLabel.Color = Color.Green;
            priceLabel.HAlignment = HAlignment.Left;
            priceLabel.VAlignment = VAlignment.Top;
            priceLabel.FontSize = 10;
            partBtn.Components.Add(priceLabel);
        }
        /// <summary>
        /// Door counterpart of AddPartButton, differing only in taking DoorRules and mapping to an
        /// AddDoorState.
        /// </summary>
        void AddDoorButton(DoorRules door, LayoutBox<Widget, Widget> box)
        {
            ImageListItem doorBtn = new ImageListItem(door.EditorIcon, BLACK_IMAGE_LIST_ITEM);
            doorBtn.Text = door.IconName ?? door.Name;
            doorBtn.Size = door.EditorGroup != null ? new IntVector2D(84, 84) : new IntVector2D(50, 50);
            doorBtn.ToolTips.Text = door.GetTooltipText();
            doorBtn.Hotkey = door.EditorHotkey;
            doorBtn.SelectionController.SelectionManager = _gameState.StateSelectionManager;
            doorBtn.SelectionController.DeselectWhenDeactivated = true;
            doorBtn.SelectionController.EnableDeselect = true;
            box.AddChild(doorBtn);
            _gameState.SelectionStates.Add(doorBtn, new AddDoorState(_gameState, false, door));


            Halfling.Gui.Components.Graphics.WidgetTextRenderer priceLabel = new WidgetTextRenderer(doorBtn.StateNormalNineSlice);
            priceLabel.Text = door.Cost.ToMoneyString();
            priceLabel.Color = Color.Green;
            priceLabel.HAlignment = HAlignment.Left;
            priceLabel.VAlignment = VAlignment.Top;
            priceLabel.FontSize = 10;
            doorBtn.Components.Add(priceLabel);
        }

        /// <summary>
        /// Async: the checks run first, the dialog is awaited only when crew would be fired, and
        /// the payment, construction, crew cap, sound, metrics and closing all follow that await.
        /// Nothing happens when the cost exceeds money or construction is not legal. A negative
        /// TotalCostOrRefund always passes for non-negative money and raises it: a cost of -200
        /// with 100 money leaves 300.
        /// </summary>
        async void OnConstructClicked(object sender, System.EventArgs e)
        {
            Ship ship = _gameState.GetSingleSelectedShip();
            GetConstructionConfiguration(out ConstructionFlags flags, out int maxCrewToHire);

            // The same flags and crew limit go to DoConstruction below.
            BillOfSale billOfSale = ship.GetConstructionBill(flags, maxCrewToHire);

            int cost = billOfSale.TotalCostOrRefund;
            int money = _gameState.GameRoot.PlayerState.Money;
            if (cost <= money && ship.IsConstructionLegal)
            {
                if (billOfSale.CrewFireRefund.Count > 0)
                {
                    var response = await TwoButtonDialog.Show(
                        $"There will be insufficient capacity for your current crew. {billOfSale.CrewFireRefund.Count} crew will be fired.");
                    // The right button of the two-button dialog cancels; any other response goes
                    // on with the purchase.
                    if (response == TwoButtonDialog.DialogResponse.Right)
                        return;
                }

                _gameState.GameRoot.PlayerState.Money -= cost;
                ship.DoConstruction(flags, maxCrewToHire);
                // Caps KilledCrew at the remaining capacity after construction: 5 killed with 3
                // free slots becomes 3, while 2 killed with 3 free stays 2.
                ship.Crew.KilledCrew = System.Math.Min(ship.Crew.KilledCrew, ship.Crew.RemainingCrewCapacity);

                App.Audio.Play(Rules.ConstructSound, AudioGroups.Interface, false);
                
                Metrics.OnShipConstruction(ship, billOfSale, flags);
                // Ends the flow by setting the toolbox's WidgetActive to false.
                OnCloseClicked(null, null);
            }
        }
        /// <summary>
        /// The crew limit is the scroll bar value cast to int, dropping any fraction.
        /// </summary>
        void GetConstructionConfiguration(out ConstructionFlags flags, out int maxCrewToHire)
        {
            //Default construction flags. (FireCrew | RepairExisting | MatchBlueprints)
            flags = ConstructionFlags.FireCrew | ConstructionFlags.RepairExisting | ConstructionFlags.MatchBlueprints;
            // Both conditions are needed, so a toggle that is selected but input-disabled does not
            // add HireCrew.
            if (_hireCrewToggle.IsSelected && _hireCrewToggle.WidgetInputEnabled)
                flags |= ConstructionFlags.HireCrew;
            maxCrewToHire = (int)_numCrewScrollBar.Value;
        }

        /// <summary>
        /// With auto-pause on, the current pause state is remembered and the game paused. With
        /// auto-focus on, FocusCamera is queued as a one-time pre-draw callback with int.MaxValue
        /// as its second argument. Then the blueprint overlay is shown and OnBeforeInput hooked.
        /// </summary>
        void OnActivated(object sender, System.EventArgs e)
        {
            if (Settings.BlueprintAutoPause)
            {
                _wasPaused = _gameState.Paused;
                _gameState.Paused = true;
            }

            if (Settings.BlueprintAutoFocus)
                Root.AddOneTimePreDrawCallback(FocusCamera, int.MaxValue);

            _gameState.ShowBlueprints = true;
            BeforeFrameInput += OnBeforeInput;
        }
        /// <summary>
        /// Focuses on a proxy that follows the blueprint center while blueprints are shown, then
        /// zooms to fit the blueprint bounds in world units plus 2 per axis. With no bounds the
        /// rect is Rect.Zero, giving a fit size of (2, 2). Abs covers negative components from the
        /// transform: (-6, 4) becomes (8, 6).
        /// </summary>
        void FocusCamera(IGuiRoot root)
        {
            Ship ship = _gameState.GetSingleSelectedShip();
            if (ship != null)
            {
                _gameState.GameRoot.Camera.ViewController.FocusOn(new SmartViewTargetProxy(_gameState, ship), false, false);

                Vector2D worldSize = ship.TransformShapeToWorld((Rect?)ship.BlueprintParts.BoundingRect ?? Rect.Zero).Size;
                worldSize.X = System.Math.Abs(worldSize.X) + 2;
                worldSize.Y = System.Math.Abs(worldSize.Y) + 2;
                _gameState.GameRoot.Camera.ViewController.ZoomToFit(worldSize);
            }
        }
        /// <summary>
        /// Restores the saved state only if the game is still paused, so an unpause made while the
        /// panel was open is kept. Then hides the overlay and unhooks OnBeforeInput, undoing
        /// OnActivated.
        /// </summary>
        void OnDeactivated(object sender, System.EventArgs e)
        {
            if (Settings.BlueprintAutoPause && _gameState.Paused)
                _gameState.Paused = _wasPaused;
            
            _gameState.ShowBlueprints = false;
            BeforeFrameInput -= OnBeforeInput;
        }
        /// <summary>
        /// Shared by the window's close button and a successful construction; it deactivates the
        /// whole toolbox, not just the window.
        /// </summary>
        void OnCloseClicked(object sender, System.EventArgs e)
        {
            WidgetActive = false;
        }

        /// <summary>
        /// Copies the ship's blueprint parts and doors into save arrays, lets the modifier change
        /// or replace them, then rebuilds the blueprints from the result. Doors are cleared before
        /// parts and loaded after them; keep that order when editing. The rebuild sits between two
        /// undo separators, then validity is recomputed. Without a selected ship nothing happens.
        /// </summary>
        void ModifyBlueprints(BlueprintsModifier modifierFunc)
        {
            Ship ship = _gameState.GetSingleSelectedShip();
            if (ship != null)
            {
                PartSaveData[] parts = ship.BlueprintParts.GetSaveData();
                DoorSaveData[] doors = ship.BlueprintDoors.GetSaveData();
                modifierFunc(ref parts, ref doors);

                ship.BlueprintHistory.PushUndoSeparator();
                ship.BlueprintDoors.Clear(true, false);
                ship.BlueprintParts.Clear(true, false);
                ship.BlueprintParts.LoadSaveData(parts, true, false, default);
                ship.BlueprintDoors.LoadSaveData(doors, true, false, default);
                ship.BlueprintHistory.PushUndoSeparator();
                ship.UpdateBlueprintValidity();
            }
        }
        /// <summary>
        /// Moves every part location and every door cell by one offset: with shift (1, 0), a part
        /// at (3, 2) goes to (4, 2) and a door cell at (0, 5) goes to (1, 5).
        /// </summary>
        static void ShiftSaveData(PartSaveData[] parts, DoorSaveData[] doors, IntVector2D shift)
        {
            for (int i = 0; i < parts.Length; ++i)
                parts[i].Location += shift;
            for (int i = 0; i < doors.Length; ++i)
                doors[i].Location.Cell += shift;
        }
        /// <summary>
        /// Turns every part and door by quarter turns around one shared center from
        /// PartSaveData.GetCenter, so the layout turns as a whole; rotations is -1 for
        /// counter-clockwise and 1 for clockwise.
        /// </summary>
        static void RotateSaveData(ShipRules shipRules, PartSaveData[] parts, DoorSaveData[] doors, int rotations)
        {
            //Find the center of the part data.
            IntVector2D rotateCenter = PartSaveData.GetCenter(shipRules, parts);

            for (int i = 0; i < parts.Length; ++i)
            {
                PartSaveData p = parts[i];
                IntRect r = PartSaveData.GetPartRect(shipRules, p);
                // Shrinks the rect by one per axis before rotating: a 2x3 part rect becomes 1x2.
                r.Size -= IntVector2D.One;


                // Wraps the summed rotation into the range 0 to 3: 3 plus 1 becomes 0, and 0 minus
                // 1 becomes 3.
                p.Rotation = Mathf.Wrap(p.Rotation + rotations, 0, 3);

                // The rect turns around the shared center, and the new location is the turned
                // rect's origin plus the offset the part's rules give for the new rotation, which
                // is why the rotation is set first.
                r = r.Rotate90Around(rotateCenter, rotations);
                p.Location = r.Location + shipRules.GetPartByID(p.IDString).GetSaveLocationOffset(p.Rotation);

                parts[i] = p;
            }
            for (int i = 0; i < doors.Length; ++i)
            {
                // Doors turn around the same center by the same count, through their location's
                // RotateAround.
                doors[i].Location = doors[i].Location.RotateAround(rotateCenter, rotations);
            }
        }
        /// <summary>
        /// BlueprintsModifier for the counter-clockwise button; it looks up the selected ship again
        /// for its rules, which ModifyBlueprints has just checked is not null.
        /// </summary>
        void RotateLeft(ref PartSaveData[] parts, ref DoorSaveData[] doors)
        {
            var ship = _gameState.GetSingleSelectedShip();
            RotateSaveData(ship.Rules, parts, doors, -1);
        }
        /// <summary>
        /// Clockwise counterpart, passing 1.
        /// </summary>
        void RotateRight(ref PartSaveData[] parts, ref DoorSaveData[] doors)
        {
            var ship = _gameState.GetSingleSelectedShip();
            RotateSaveData(ship.Rules, parts, doors, 1);
        }

        /// <summary>
        /// Camera target for FocusCamera. It records the blueprint parts' local center when built.
        /// While blueprints are shown it reports that point through the ship's current transform,
        /// so the camera follows the blueprint center as the ship moves or turns; otherwise it
        /// reports the ship's world center. Existence, velocity and focus cancel come from the
        /// ship.
        /// </summary>
        class SmartViewTargetProxy : IViewTarget
        {
            readonly GameState _gameState;
            readonly Ship _ship;
            readonly Vector2D _initialBlueprintsLocalCenter;

            /// <summary>
            /// Subscriptions go straight to the ship's FocusCanceled event, so handlers attach to
            /// the ship itself.
            /// </summary>
            public event System.Action<IViewTarget> FocusCanceled
            {
                add { _ship.FocusCanceled += value; }
                remove { _ship.FocusCanceled -= value; }
            }

            public Vector2D WorldCenter => _gameState.ShowBlueprints ?
                _ship.TransformPointToWorld(_initialBlueprintsLocalCenter) : _ship.WorldCenter;
            public bool Exists => _ship.Exists;
            public Vector2D LinearVelocity => (Vector2D)_ship.Physics.Body.LinearVelocity;

            public SmartViewTargetProxy(GameState gameState, Ship ship)
            {
                if (gameState == null)
                    throw new System.ArgumentNullException(nameof(gameState));
                if (ship == null)
                    throw new System.ArgumentNullException(nameof(ship));

                _gameState = gameState;
                _ship = ship;
                _initialBlueprintsLocalCenter = ship.BlueprintParts.LocalCenter;
            }
        }

        /// <summary>
        /// Signature taken by ModifyBlueprints; the ref parameters let a modifier swap in new
        /// arrays, which ModifyBlueprints then loads.
        /// </summary>
        delegate void BlueprintsModifier(ref PartSaveData[] parts, ref DoorSaveData[] doors);
    }
}
