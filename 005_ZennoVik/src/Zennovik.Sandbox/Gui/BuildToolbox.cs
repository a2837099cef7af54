/*
 * Builds a left-docked, initially hidden window of ship-editing tools and keeps it in step with
 * the editor's game state. The constructor creates undo and redo buttons in the title bar, a row
 * of rotation buttons, and a ListButton for each part rule, the door rule and the two removal
 * tools. Each tool button is added to the game state's StateSelectionGroup and mapped in
 * SelectionStates to the state it activates, so picking a button switches the editor into that
 * state. OnToolSelected remembers the most recently selected tool so that SelectDefaultTool and
 * SetSpriteToCurrentTool can reuse it. Before each input pass, OnBeforeInput refreshes the undo
 * and redo buttons from the selected ship's blueprint history and handles their keyboard
 * shortcuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.App;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using ZennoVik.Game.Gui;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.Sandbox.Gui {
    /// <summary>
    /// GUI that allows the user to edit existing ships.
    /// </summary>
    class BuildToolbox : WindowBox {
        /// <summary>
        /// Supplies the game state used for tooltips, tool selection and the per-ship sandbox
        /// interface that carries out undo and redo.
        /// </summary>
        private readonly SandboxEditor _editor;
        /// <summary>
        /// Starts as the first part button and then follows whichever tool was last selected. It
        /// stays null if there are no part rules and no tool has been selected yet, and both public
        /// methods dereference it.
        /// </summary>
        private ISelectable _defaultSelected;
        /// <summary>
        /// Kept as fields so OnBeforeInput can enable or disable them on every input pass.
        /// </summary>
        private readonly Button _undoBtn, _redoBtn;

        public BuildToolbox(SandboxEditor editor)
            : base(addTitleBar: true, addCloseButton: true) {
            // Rejects a null editor at once, because the handlers wired below all dereference
            // _editor.
            if (editor == null) { throw new ArgumentNullException("editor"); }

            _editor = editor;

            Caption = "Build";
            DockMode = DockMode.Left;
            DrawFlags = DrawFlags.Background | DrawFlags.Border;
            Moveable = true;
            Resizable = true;
            Size = new IntVector2D(256, 0);
            MinSize = new IntVector2D(156, 0);
            LayoutMode = LayoutMode.Docked;
            BorderPadding = new BorderPadding(borderTop: 10);
            ControlPadding = new ControlPadding(10, 10);
            UseStencil = true;
            AutoRaise = false;
            // Starts hidden, so the window stays invisible until something else shows it.
            Visible = false;

            // Closing the window also clears the game state's active selection state.
            CloseButton.Clicked += OnCloseClicked;

            _undoBtn = new Button() {
                DockMode = DockMode.Right,
                DrawFlags = DrawFlags.Border,
                Size = new IntVector2D(24, 0),
                Text = "<",
                ToolTipText = "Undoes the last change made to the selected ship.\n\nHotkey: Ctrl-Z",
                DisabledToolTipText = "Nothing to undo.",
                ToolTip = editor.GameState.ToolTipLabel
            };
            // Inserted at index 1 of the title bar. The redo button is inserted at the same index
            // afterwards, so it ends up ahead of undo in the title bar's control order.
            TitleBox.Insert(1, _undoBtn);
            // Acts only when GetSingleSelectedShip returns a ship; when it returns null the click
            // is ignored. The request goes through the ship's sandbox interface, not the history
            // directly.
            _undoBtn.Clicked += (s, e) => {
                Ship ship = _editor.GameState.GetSingleSelectedShip();
                if (ship != null) { _editor.GetSandboxInterfaceFor(ship).RequestUndo(); }
            };

            _redoBtn = new Button() {
                DockMode = DockMode.Right,
                DrawFlags = DrawFlags.Border,
                Size = new IntVector2D(24, 0),
                Text = ">",
                ToolTipText = "Redoes the last change made to the selected ship.\n\nHotkey: Ctrl-Y",
                DisabledToolTipText = "Nothing to redo.",
                ToolTip = editor.GameState.ToolTipLabel
            };
            TitleBox.Insert(1, _redoBtn);
            // Mirrors the undo handler, sending RequestRedo for the same ship lookup.
            _redoBtn.Clicked += (s, e) => {
                Ship ship = _editor.GameState.GetSingleSelectedShip();
                if (ship != null) { _editor.GetSandboxInterfaceFor(ship).RequestRedo(); }
            };

            #region Buttons for each state

            // The rotation buttons get their own top-docked row, which wraps and grows in height
            // to fit its content.
            Box rotatorsGroup = new Box {
                DockMode = DockMode.Top,
                DrawFlags = DrawFlags.None,
                AutoHeight = true,
                LayoutMode = LayoutMode.Tiled,
                LayoutTiledMode = LayoutTiledMode.Wrap,
                BorderPadding = new BorderPadding(borderLeft: 10, borderRight: 10),
                ControlPadding = new ControlPadding(10, 10)
            }; Add(rotatorsGroup);
            AddRotators(rotatorsGroup);

            // Holds part buttons whose rule has no EditorGroup, the door button when the door has
            // no group, and the two removal buttons.
            Box partsGroup = new Box {
                DockMode = DockMode.Top,
                DrawFlags = DrawFlags.None,
                AutoHeight = true,
                LayoutMode = LayoutMode.Tiled,
                LayoutTiledMode = LayoutTiledMode.Wrap,
                BorderPadding = new BorderPadding(borderLeft: 10, borderRight: 10),
                ControlPadding = new ControlPadding(10, 10)
            }; Add(partsGroup);
            // Fills the remaining space and scrolls. GetPartGroup adds one collapsible section
            // here for each distinct EditorGroup name.
            Box partsScrollBox = new Box {
                DockMode = DockMode.Fill,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Stretched,
                LayoutStretchedMode = LayoutStretchedMode.AutoHeight,
                AutoScrollbars = true,
                BorderPadding = new BorderPadding(borderLeft: 10, borderRight: 10),
                ControlPadding = new ControlPadding(10, 10)
            }; Add(partsScrollBox);

            // Used only during construction. It maps each EditorGroup name to its section box, so
            // parts that share a name land in the same section.
            Dictionary<string, Box> groupBoxesByName = new Dictionary<string, Box>();

            //Add a button for each part in the rules.
            foreach (PartRules part in ShipRules.Player.Parts) {
                // Parts are added in rule order, so the first part rule becomes the initial
                // default tool.
                ListButton partBtn = AddPartButton(part, GetPartGroup(groupBoxesByName, partsGroup, part.EditorGroup, partsScrollBox));
                if (_defaultSelected == null) { _defaultSelected = partBtn; }
            }

            //Add buttons for doors.
            DoorRules door = ShipRules.Player.Doors;
            // Doors use the same grouping as parts, so a door with an EditorGroup joins or creates
            // that named section.
            AddDoorButton(door, GetPartGroup(groupBoxesByName, partsGroup, door.EditorGroup, partsScrollBox));

            // The removal tools always go in the ungrouped box, after any ungrouped part and door
            // buttons.
            AddRemovePartButton(partsGroup);
            AddRemoveDoorButton(partsGroup);

            #endregion

            // OnBeforeInput runs on every input pass and keeps the undo and redo buttons and their
            // hotkeys in step with the selected ship.
            BeforeInput += OnBeforeInput;
        }

        /// <summary>
        /// Programatically select this toolbox's default tool.
        /// </summary>
        public void SelectDefaultTool() {
            // Re-selects the remembered tool through its own selector. It throws if no tool has
            // been remembered (see _defaultSelected).
            _defaultSelected.SettableSelector.SetSelected(_defaultSelected, true);
        }

        public void SetSpriteToCurrentTool(Control control) {
            if (control == null) { throw new ArgumentNullException("control"); }

            // Casts the remembered tool to Control. Only this toolbox's ListButtons feed
            // OnToolSelected, so the cast holds. The target control gets that tool's no-state
            // sprite for all of its states.
            var normal = (Control)_defaultSelected;
            control.SetAllStateSprites(normal.StateNoneSprite);
            control.SpriteSizeMode = normal.SpriteSizeMode;
        }

        /// <summary>
        /// The counter-clockwise and clockwise buttons step GameState.PartRotation down or up by
        /// one per click.
        /// </summary>
        private void AddRotators(Box box) {
            //Buttons for rotating parts CCW and CW.
            var rotateLeftBtn = new Button() {
                Size = new IntVector2D(50, 26),
                Text = "↺",
                ToolTipText = "Rotates the currently-selected part to the left.\n\nHotkey: &lt;",
                DisabledToolTipText = "The selected part can't be rotated.",
                ToolTip = _editor.GameState.ToolTipLabel,
                Hotkey = Halfling.Input.Key.Comma,
            };
            box.Add(rotateLeftBtn);
            rotateLeftBtn.Clicked += delegate { _editor.GameState.PartRotation--; };

            var rotateRightBtn = new Button() {
                Size = new IntVector2D(50, 26),
                Text = "↻",
                ToolTipText = "Rotates the currently-selected part to the right.\n\nHotkey: >",
                DisabledToolTipText = "The selected part can't be rotated.",
                ToolTip = _editor.GameState.ToolTipLabel,
                Hotkey = Halfling.Input.Key.Period,
            };
            box.Add(rotateRightBtn);
            rotateRightBtn.Clicked += delegate { _editor.GameState.PartRotation++; };

            // Runs on every UI state update. The buttons are enabled only while the current
            // selection state is an AddPartState whose ShowRotators is true; any other state, or
            // none, disables both.
            _editor.GameState.UpdatingUIState += delegate {
                AddPartState state = _editor.GameState.GetSelectionState() as AddPartState;
                bool show = state != null && state.ShowRotators;
                rotateLeftBtn.Enabled = show;
                rotateRightBtn.Enabled = show;
            };
        }

        /// <summary>
        /// Adds a gui button to the speciifed toolbox for removing a ship part.
        /// </summary>
        /// <param name="box">The GUI box to add the button to.</param>
        private void AddRemovePartButton(Box box) {
            ListButton removePartBtn = new ListButton() {
                Size = new IntVector2D(50, 50),
                ToolTipText = "When selected, clicking on a ship's part will destroy that part.\n\nWhen a part is selected, hold alt and click to do the same.\n\nHotkey: E",
                ToolTip = _editor.GameState.ToolTipLabel,
                DrawFlags = DrawFlags.Background | DrawFlags.HeavyBorder | DrawFlags.BorderNE | DrawFlags.BorderNW | DrawFlags.BorderSE | DrawFlags.BorderSW,
                Hotkey = Halfling.Input.Key.E
            }; removePartBtn.SelectedChanged += OnToolSelected;

            removePartBtn.SetAllStateSprites(_editor.GameState.Rules.Blueprints.RemovePartSprite);

            box.Add(removePartBtn);

            //Add to selection groups.
            _editor.GameState.StateSelectionGroup.Add(removePartBtn);

            // Keyed by the button, so selecting it activates a RemovePartState that works on one
            // tile (IntVector2D.One) and is created with automaticallyReselect set.
            _editor.GameState.SelectionStates.Add(removePartBtn, new RemovePartState(_editor.GameState, automaticallyReselect: true, partTileSize: IntVector2D.One));
        }

        /// <summary>
        /// Adds a gui button to the speciifed toolbox for removing a door part.
        /// </summary>
        /// <param name="box">The GUI box to add the button to.</param>
        private void AddRemoveDoorButton(Box box) {
            ListButton removeDoorBtn = new ListButton() {
                Size = new IntVector2D(50, 50),
                ToolTipText = "When selected, clicking on a ship's door will destroy that door.\n\nWhen a door part is selected, hold alt and click to do the same.\n\nHotkey: R",
                ToolTip = _editor.GameState.ToolTipLabel,
                DrawFlags = DrawFlags.Background | DrawFlags.HeavyBorder | DrawFlags.BorderNE | DrawFlags.BorderNW | DrawFlags.BorderSE | DrawFlags.BorderSW,
                Hotkey = Halfling.Input.Key.R
            }; removeDoorBtn.SelectedChanged += OnToolSelected;

            removeDoorBtn.SetAllStateSprites(_editor.GameState.Rules.Blueprints.RemoveDoorSprite);

            box.Add(removeDoorBtn);

            //Add to selection groups.
            _editor.GameState.StateSelectionGroup.Add(removeDoorBtn);

            // Keyed by the button, like the part remover, but mapped to a RemoveDoorState, which
            // takes no tile size.
            _editor.GameState.SelectionStates.Add(removeDoorBtn, new RemoveDoorState(_editor.GameState, automaticallyReselect: true));
        }

        /// <summary>
        /// Returns the box a tool button goes into. When groupName is null it returns defaultBox;
        /// otherwise it returns the cached section for that name and creates it in scrollBox on
        /// first use. For example, for two parts with the same group name, the first call creates
        /// and caches the section, and the second finds it with TryGetValue and returns the same
        /// box.
        /// </summary>
        private Box GetPartGroup(Dictionary<string, Box> groupBoxes, Box defaultBox, string groupName, Box scrollBox) {
            if (groupName == null) { return defaultBox; }

            Box group;
            if (!groupBoxes.TryGetValue(groupName, out group)) {
                // The assignment inside the Add call stores the new box in group, so the return
                // below covers both paths.
                groupBoxes.Add(groupName, group = AddPartGroup(groupName, scrollBox));
            }
            return group;
        }

        /// <summary>
        /// Adds a header toggle and then a wrapping box to scrollBox. The toggle starts selected,
        /// so the section starts expanded, and each change of Selected shows or hides the box.
        /// </summary>
        private Box AddPartGroup(string groupName, Box scrollBox) {
            SelectableButton groupToggle = new SelectableButton() {
                DrawFlags = DrawFlags.Border,
                Size = new IntVector2D(0, 24),
                Text = groupName,
                Selected = true,
                ToolTipText = "A category. Click to expand or collapse.",
                ToolTip = _editor.GameState.ToolTipLabel
            }; scrollBox.Add(groupToggle);
            Box partsBox = new Box {
                DrawFlags = DrawFlags.None,
                AutoHeight = true,
                LayoutMode = LayoutMode.Tiled,
                LayoutTiledMode = LayoutTiledMode.Wrap,
                ControlPadding = new ControlPadding(10, 10)
            }; scrollBox.Add(partsBox);
            groupToggle.SelectedChanged += delegate { partsBox.Visible = groupToggle.Selected; };
            return partsBox;
        }

        /// <summary>
        /// Adds a gui button to the specified toolbox for placing a blueprint part of the specified type.
        /// </summary>
        /// <param name="part">The type of ship part the button will place.</param>
        /// <param name="box">The GUI box to add the button to.</param>
        private ListButton AddPartButton(PartRules part, Box box) {
            ListButton partBtn = new ListButton() {
                DrawFlags = DrawFlags.Background | DrawFlags.HeavyBorder | DrawFlags.BorderNE | DrawFlags.BorderNW | DrawFlags.BorderSE | DrawFlags.BorderSW,
                Size = new IntVector2D(50, 50),
                SpriteSizeMode = SpriteSizeMode.Enlarge,

                ToolTipText = part.GetTooltipText(),
                ToolTip = _editor.GameState.ToolTipLabel,
                Hotkey = part.EditorHotkey
            }; partBtn.SelectedChanged += OnToolSelected;

            //Create a sprite from the part's blueprint icon.
            Sprite partSprite = new Sprite(part.EditorIcon);
            // Grouped parts get their icon halved in each dimension, so a 32×32 sprite becomes
            // 16×16. Ungrouped parts keep full size.
            if (part.EditorGroup != null) { partSprite.Size *= .5f; }
            partBtn.SetAllStateSprites(partSprite);

            box.Add(partBtn);

            //Add to selection groups.
            _editor.GameState.StateSelectionGroup.Add(partBtn);

            //Add a selection state.
            _editor.GameState.SelectionStates.Add(partBtn, new AddPartState(_editor.GameState, automaticallyReselect: true, part: part));

            // Returned so the constructor can take the first part button as the default tool.
            return partBtn;
        }

        /// <summary>
        /// Adds a gui button to the specified toolbox for placing a door part.
        /// </summary>
        /// <param name="door">The door to place.</param>
        /// <param name="box">The GUI box to add the button to.</param>
        private void AddDoorButton(DoorRules door, Box box) {
            // Built like a part button but mapped to an AddDoorState for the given door rule. It
            // is not returned, so the door never becomes the initial default tool.
            ListButton partBtn = new ListButton() {
                DrawFlags = DrawFlags.Background | DrawFlags.HeavyBorder | DrawFlags.BorderNE | DrawFlags.BorderNW | DrawFlags.BorderSE | DrawFlags.BorderSW,
                Size = new IntVector2D(50, 50),
                SpriteSizeMode = SpriteSizeMode.Enlarge,

                ToolTipText = door.GetTooltipText(),
                ToolTip = _editor.GameState.ToolTipLabel,
                Hotkey = door.EditorHotkey
            }; partBtn.SelectedChanged += OnToolSelected;

            //Create a sprite from the part's blueprint icon.
            Sprite partSprite = new Sprite(door.EditorIcon);
            // Uses the same halving rule as part icons when the door belongs to a named group.
            if (door.EditorGroup != null) { partSprite.Size *= .5f; }
            partBtn.SetAllStateSprites(partSprite);

            box.Add(partBtn);

            //Add to selection groups.
            _editor.GameState.StateSelectionGroup.Add(partBtn);

            //Add a selection state.
            _editor.GameState.SelectionStates.Add(partBtn, new AddDoorState(_editor.GameState, automaticallyReselect: true, door: door));
        }

        #region Event Handlers

        /// <summary>
        /// SelectedChanged fires on deselection too, so the check keeps only a button that has just
        /// become selected. As a result, _defaultSelected tracks the last tool chosen, not the
        /// first.
        /// </summary>
        private void OnToolSelected(object sender, PropertyChangedEventArgs e) {
            ISelectable selectable = (ISelectable)sender;
            if (selectable.SettableSelector.GetSelected(selectable)) { _defaultSelected = selectable; }
        }

        private void OnCloseClicked(object sender, EventArgs e) {
            // Closing the window drops the active tool by clearing the selection state.
            _editor.GameState.ClearSelectionState();
        }

        private void OnBeforeInput(object sender, EventArgs e) {

            //Undo/redo hotkeys.
            Ship ship = _editor.GameState.GetSingleSelectedShip();
            // The Enabled flags are recomputed from BlueprintHistory on each pass, before the
            // hotkey checks. Those checks test Enabled first, so a null ship never reaches
            // GetSandboxInterfaceFor.
            _undoBtn.Enabled = ship != null && ship.BlueprintHistory.CanUndo;
            _redoBtn.Enabled = ship != null && ship.BlueprintHistory.CanRedo;
            if (_undoBtn.Enabled && Keyboard.KeysWerePressed(Halfling.Input.Key.LeftControl, Halfling.Input.Key.Z)) { _editor.GetSandboxInterfaceFor(ship).RequestUndo(); }
            // Redo answers both Ctrl-Y and Ctrl-Shift-Z; only the left Control and left Shift keys
            // are checked.
            if (_redoBtn.Enabled && (Keyboard.KeysWerePressed(Halfling.Input.Key.LeftControl, Halfling.Input.Key.Y) || Keyboard.KeysWerePressed(Halfling.Input.Key.LeftControl, Halfling.Input.Key.LeftShift, Halfling.Input.Key.Z))) { _editor.GetSandboxInterfaceFor(ship).RequestRedo(); }
        }

        #endregion
    }
}
