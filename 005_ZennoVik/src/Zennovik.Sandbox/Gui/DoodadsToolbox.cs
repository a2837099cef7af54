/*
 * Builds a left-docked, scrollable, initially hidden window with one tool button for each asteroid
 * generator rule, under a collapsible Asteroids header. Each button is added to the game state's
 * StateSelectionGroup and mapped to its own PlaceAsteroidState. That state is randomized when the
 * button is selected and has its ship prototype cleared when the button is deselected.
 * OnToolSelected remembers the last selected button for SelectDefaultTool and
 * SetSpriteToCurrentTool, and OnUpdatingUIState lets the R key re-randomize the active placer.
 */
using System;
using Halfling.App;
using Halfling.Geometry;
using Halfling.Gui;
using ZennoVik.Game.Sandbox.SelectionStates;

namespace ZennoVik.Game.Sandbox.Gui {
    /// <summary>
    /// GUI that allows the user to place doodads such as asteroids.
    /// </summary>
    class DoodadsToolbox : WindowBox {
        private readonly SandboxEditor _editor;
        /// <summary>
        /// Holds the first asteroid button until another is selected. It stays null when the rules
        /// list no asteroid generators, and in that case SelectDefaultTool and
        /// SetSpriteToCurrentTool throw.
        /// </summary>
        private ISelectable _defaultSelected;

        public DoodadsToolbox(SandboxEditor editor)
            : base(addTitleBar: true, addCloseButton: true) {

            if (editor == null) { throw new ArgumentNullException("editor"); }

            _editor = editor;

            Caption = "Doodads";
            DockMode = DockMode.Left;
            DrawFlags = DrawFlags.Background | DrawFlags.Border;
            Moveable = true;
            Resizable = true;
            Size = new IntVector2D(156, 0);
            MinSize = new IntVector2D(156, 0);
            LayoutMode = LayoutMode.Stretched;
            LayoutStretchedMode = LayoutStretchedMode.AutoHeight;
            AutoScrollbars = true;
            BorderPadding = new BorderPadding(10, 10, 10, 10);
            ControlPadding = new ControlPadding(10, 10);

            UseStencil = true;
            AutoRaise = false;
            Visible = false;

            CloseButton.Clicked += OnCloseClicked;

            #region Buttons for each asteroid type

            // All asteroid buttons share this one section.
            Box groupBox = AddGroup("Asteroids");

            ISelectable selectable;

            //Add a button for each asteroid type in the rules.
            foreach (AsteroidGeneratorRules rules in editor.Rules.AsteroidGenerators) {
                selectable = AddAsteroidButton(rules, groupBox);
                if (_defaultSelected == null) { _defaultSelected = selectable; }
            }

            #endregion
            
            // The handler does not check Visible, so the R-key check runs on every UI state update
            // even while the window is hidden.
            editor.GameState.UpdatingUIState += OnUpdatingUIState;
        }

        /// <summary>
        /// Programatically select this toolbox's default tool.
        /// </summary>
        public void SelectDefaultTool() {
            _defaultSelected.SettableSelector.SetSelected(_defaultSelected, true);
        }

        public void SetSpriteToCurrentTool(Control control) {
            if (control == null) { throw new ArgumentNullException("control"); }

            // Copies the remembered button's no-state sprite and size mode onto the given control;
            // the cast holds because every remembered tool is a ListButton.
            var normal = (Control)_defaultSelected;
            control.SetAllStateSprites(normal.StateNoneSprite);
            control.SpriteSizeMode = normal.SpriteSizeMode;
        }

        /// <summary>
        /// Adds a header toggle and a wrapping box directly to this window. The toggle starts
        /// selected, so the section starts expanded.
        /// </summary>
        private Box AddGroup(string groupName) {
            SelectableButton groupToggle = new SelectableButton() {
                DrawFlags = DrawFlags.Border,
                Size = new IntVector2D(0, 24),
                Text = groupName,
                Selected = true,
                ToolTipText = "A category. Click to expand or collapse.",
                ToolTip = _editor.GameState.ToolTipLabel
            }; Add(groupToggle);
            Box partsBox = new Box {
                DrawFlags = DrawFlags.None,
                AutoHeight = true,
                LayoutMode = LayoutMode.Tiled,
                LayoutTiledMode = LayoutTiledMode.Wrap,
                ControlPadding = new ControlPadding(10, 10)
            }; Add(partsBox);
            groupToggle.SelectedChanged += delegate { partsBox.Visible = groupToggle.Selected; };
            return partsBox;
        }

        /// <summary>
        /// Adds a gui button to the specified toolbox for placing an asteroid of the specified type.
        /// </summary>
        /// <param name="rules">The asteroid rules.</param>
        /// <param name="groupBox">The GUI box to add the button to.</param>
        private ListButton AddAsteroidButton(AsteroidGeneratorRules rules, Box groupBox) {
            ListButton lb = new ListButton() {
                DrawFlags = DrawFlags.Background | DrawFlags.HeavyBorder | DrawFlags.BorderNE | DrawFlags.BorderNW | DrawFlags.BorderSE | DrawFlags.BorderSW,
                Size = new IntVector2D(48, 48),
                SpriteSizeMode = SpriteSizeMode.Enlarge,

                ToolTipText = rules.Name,
                ToolTip = _editor.GameState.ToolTipLabel,
            };
            // Subscribed before the randomize handler below.
            lb.SelectedChanged += OnToolSelected;
            lb.SetAllStateSprites(rules.EditorIcon);
            groupBox.Add(lb);

            //Add to selection groups.
            _editor.GameState.StateSelectionGroup.Add(lb);

            //Add a selection state.
            var asteroidPlacer = new PlaceAsteroidState(_editor, rules.Generator);
            // Each button gets its own placer instance, built from its rule's Generator.
            _editor.GameState.SelectionStates.Add(lb, asteroidPlacer);
            lb.SelectedChanged += delegate {
                // Selecting the button rolls a new random asteroid. Deselecting it clears the
                // prototype, so the placer holds nothing while another tool is active.
                if (lb.Selected) { asteroidPlacer.Randomize(); } else { asteroidPlacer.SetShipPrototype(null); }
            };

            return lb;
        }

        #region Event Handlers

        private void OnToolSelected(object sender, PropertyChangedEventArgs e) {
            ISelectable selectable = (ISelectable)sender;
            // Only a button that has just become selected replaces the default; deselection events
            // are ignored.
            if (selectable.SettableSelector.GetSelected(selectable)) { _defaultSelected = selectable; }
        }

        private void OnUpdatingUIState(object sender, EventArgs e) {
            // R re-rolls only when the current selection state is a PlaceAsteroidState; with any
            // other tool active the key is ignored here.
            if (Keyboard.KeyWasPressed(Halfling.Input.Key.R)) {
                PlaceAsteroidState state = _editor.GameState.GetSelectionState() as PlaceAsteroidState;
                if (state != null) { state.Randomize(); }
            }
        }

        private void OnCloseClicked(object sender, EventArgs e) {
            // Closing the window clears the active tool.
            _editor.GameState.ClearSelectionState();
        }

        #endregion
    }
}
