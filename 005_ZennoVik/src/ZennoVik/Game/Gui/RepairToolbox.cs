/*
 * Shows a fixed window that summarizes damage on the player's selected ships and lets the player
 * repair everything, hire replacement crew or forget destroyed parts. Activation turns on the
 * redprint and dim overlays, selects a repair selection state, can focus the camera, and hooks
 * OnUpdatingUIState to run before each frame's input; deactivation undoes each of these. Each
 * update recounts damage and prices the repair by filling a pooled ShipUpdateInfo through
 * GetShipUpdateInfo and GetRepairConfiguration. The crew toggle and scrollbar feed those same
 * methods. OnRepairClicked builds the same info from the current widget state, checks debt,
 * charges the money and applies it.
 */
using System;
using System.Drawing;
using System.Linq;
using Halfling.Gui;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using Anchors = Halfling.Gui.AnchorPresets;
using Halfling.Graphics;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Gui {
    #region --- Class RepairToolbox ---

    /// <summary>
    /// Keeps no ship data of its own; everything shown is recomputed from the current selection
    /// while the window is active, and only widget values such as the crew scrollbar position
    /// persist between frames.
    /// </summary>
    internal class RepairToolbox : WindowBox {

        #region  --- Init ---

        /// <summary>
        /// Builds the widget tree and registers a RepairPartState for _repairStateItem in the
        /// shared selection states, so toggling that item's selection switches the game into and
        /// out of repair mode. Throws ArgumentNullException when either argument is null.
        /// </summary>
        public RepairToolbox(GameRoot game, GameGui gameGui) {
            if (game == null) { throw new ArgumentNullException("game"); }
            if (gameGui == null) { throw new ArgumentNullException("gameGui"); }

            
            // Initial setup.
            _game = game;
            
            // My settings.
            TitleText = "Repairs";
            // X and Y are offsets from the bottom-left anchor.
            AnchorRect = Anchors.BottomLeft;
            X = 10;
            Y = -287;
            Width = 350;
            Height = 163;
            NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.6f);
            // Draws the border slices but leaves out the center slice.
            NineSlice.Flags = NineSliceFlags.All & ~NineSliceFlags.Center;
            NineSlice.Borders = new Borders(1);
            TitleBox.Height = 24;
            TitleBox.NineSlice.CenterSprite.VertexColor = new Color(0.3f, 0.3f, 0.3f, 0.6f);
            // The window is fixed in place: it cannot be resized, dragged, scrolled or raised.
            ResizeController.ComponentActive = false;
            DragController.ComponentActive = false;
            ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
            ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
            RaiseController.ComponentActive = false;

            // Triggers.
            Triggers.Add(new Halfling.Gui.Triggers.TweenTriggers.WidgetActiveTweenTrigger((widget, weightFunc) => {
                widget.Animator.AddActiveInfluencer(new Halfling.Gui.Animation.ColorInfluencer(
                    Color.TransparentWhite,
                    () => (1f - weightFunc()), forceWidgetRendering: true
                ));
                widget.Animator.AddActiveInfluencer(new Halfling.Gui.Animation.OffsetInfluencer(
                    new Halfling.Geometry.Vector2D(0, 50),
                    () => (1f - weightFunc()), forceWidgetRendering: true
                ));
            }) {
                InTime = 0.1f,
                OutTime = 0.1f
            });

            // Fills the window and docks the children: the button on the left, the labels filling
            // the rest, and the scrollbar and toggle along the bottom.
            var mainLayout = new LayoutBox();
            mainLayout.AnchorRect = Anchors.Fill;
            mainLayout.AutoSize.AutoHeightMode = AutoSizeMode.GrowAndShrink;
            mainLayout.NineSlice.Flags = NineSliceFlags.None;
            mainLayout.DockedChildren.BorderPadding = new Borders(10);
            mainLayout.DockedChildren.WidgetPadding = new Halfling.Geometry.Vector2D(10, 2);
            AddChild(mainLayout);

            // _repairBtn.
            _repairBtn = new ImageButton(Rules.ToolIcon);
            _repairBtn.Width = 100;
            _repairBtn.DockMode = DockMode.Left;
            _repairBtn.Text = "REPAIR";
            _repairBtn.ToolTipDisplay = gameGui.ToolTipLabelAboveNoWrap;
            // Left empty here; the tooltip text is filled in only by the forced update that runs
            // when the tooltip is about to show.
            _repairBtn.ToolTips.Text = "";
            _repairBtn.ToolTips.InputDisabledText = "";
            _repairBtn.Hotkey = Inputs.RepairAll;
            _repairBtn.StateNormalTextRenderer.FontStyle = FontStyle.Bold;
            _repairBtn.StateNormalTextRenderer.XmlFormatting = true;
            _repairBtn.StateNormalTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StateNormalTextRenderer.Padding = new Borders(0, 0, 0, 2);
            _repairBtn.StateHighlightedTextRenderer.FontStyle = FontStyle.Bold;
            _repairBtn.StateHighlightedTextRenderer.XmlFormatting = true;
            _repairBtn.StateHighlightedTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StateHighlightedTextRenderer.Padding = new Borders(0, 0, 0, 2);
            _repairBtn.StatePressedTextRenderer.FontStyle = FontStyle.Bold;
            _repairBtn.StatePressedTextRenderer.XmlFormatting = true;
            _repairBtn.StatePressedTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StatePressedTextRenderer.Padding = new Borders(0, 0, 0, 2);
            _repairBtn.StateDisabledTextRenderer.FontStyle = FontStyle.Bold;
            _repairBtn.StateDisabledTextRenderer.XmlFormatting = true;
            _repairBtn.StateDisabledTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StateDisabledTextRenderer.Padding = new Borders(0, 0, 0, 2);
            _repairBtn.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.FixedSize;
            _repairBtn.ImageRectController.InnerRectSize = new Halfling.Geometry.Vector2D(80, 80);
            _repairBtn.ImageSprite.ScaleMode = SpriteScaleMode.ScaleToFit;
            _repairBtn.Clicked += OnRepairClicked;
            // Opening the tooltip triggers a forced update with a null sender, which builds the
            // itemized bill shown in the tooltip.
            _repairBtn.ToolTips.AboutToBeDisplayed += OnConstructTooltipsDisplaying;
            mainLayout.DockedChildren.Add(_repairBtn);

            // Labels.
            _partsDestroyedLbl = new Halfling.Gui.Label();
            _partsDestroyedLbl.AutoSize.AutoHeightMode = AutoSizeMode.GrowOnly;
            _partsDestroyedLbl.DockMode = DockMode.Fill;
            _partsDestroyedLbl.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Right;
            _partsDestroyedLbl.TextRenderer.FontSize = 14;
            _partsDestroyedLbl.TextRenderer.Color = new Color(0.75f, 0.75f, 0.75f, 1);
            // XML formatting lets the red and bold tags written by OnUpdatingUIState render.
            _partsDestroyedLbl.TextRenderer.XmlFormatting = true;
            mainLayout.DockedChildren.Add(_partsDestroyedLbl);

            _partsDamagedLbl = new Halfling.Gui.Label();
            _partsDamagedLbl.AutoSize.AutoHeightMode = AutoSizeMode.GrowOnly;
            _partsDamagedLbl.DockMode = DockMode.Fill;
            _partsDamagedLbl.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Right;
            _partsDamagedLbl.TextRenderer.FontSize = 14;
            _partsDamagedLbl.TextRenderer.Color = new Color(0.75f, 0.75f, 0.75f, 1);
            _partsDamagedLbl.TextRenderer.XmlFormatting = true;
            mainLayout.DockedChildren.Add(_partsDamagedLbl);

            _crewKilledLbl = new Halfling.Gui.Label();
            _crewKilledLbl.AutoSize.AutoHeightMode = AutoSizeMode.GrowOnly;
            _crewKilledLbl.DockMode = DockMode.Fill;
            _crewKilledLbl.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Right;
            _crewKilledLbl.TextRenderer.FontSize = 14;
            _crewKilledLbl.TextRenderer.Color = new Color(0.75f, 0.75f, 0.75f, 1);
            _crewKilledLbl.TextRenderer.XmlFormatting = true;
            mainLayout.DockedChildren.Add(_crewKilledLbl);

            // Crew to Hire.
            _numCrewScrollBar = new ScrollBar(ScrollBar.Direction.Horizontal);
            _numCrewScrollBar.Height = 24;
            _numCrewScrollBar.DockMode = DockMode.Bottom;
            _numCrewScrollBar.MinValue = 0;
            _numCrewScrollBar.MaxValue = 0;
            _numCrewScrollBar.Value = 0;
            _numCrewScrollBar.Interval = 1;
            _numCrewScrollBar.Paddle.ShowValueText = true;
            _numCrewScrollBar.ToolTips.Text = "The number of crew to hire.";
            _numCrewScrollBar.NineSlice.Flags = NineSliceFlags.None;
            _numCrewScrollBar.DockedChildren.BorderPadding = new Borders(28, 0, 0, 0);
            mainLayout.DockedChildren.Add(_numCrewScrollBar);

            _hireCrewToggle = new ToggleButton(ToggleButton.Style.OnOff);
            _hireCrewToggle.Height = 28;
            _hireCrewToggle.DockMode = DockMode.Bottom;
            _hireCrewToggle.Text = " X Crew";
            _hireCrewToggle.ToolTips.Text = "Hire crew to replace those killed in action.";
            // Selected by default, so hiring is included in repairs unless the player turns it
            // off; the text is replaced on every update.
            _hireCrewToggle.IsSelected = true;
            _hireCrewToggle.ToolTips.InputDisabledText = _hireCrewToggle.ToolTips.Text;
            _hireCrewToggle.StateNormalNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.StateDisabledNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.StateNormalTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _hireCrewToggle.StateHighlightedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _hireCrewToggle.StatePressedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _hireCrewToggle.StateDisabledTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _hireCrewToggle.SelectedDisabledNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.DeselectedDisabledNineSlice.Flags = NineSliceFlags.None;
            _hireCrewToggle.StateNormalTextRenderer.XmlFormatting = true;
            _hireCrewToggle.StateHighlightedTextRenderer.XmlFormatting = true;
            _hireCrewToggle.StatePressedTextRenderer.XmlFormatting = true;
            _hireCrewToggle.StateDisabledTextRenderer.XmlFormatting = true;
            mainLayout.DockedChildren.Add(_hireCrewToggle);

            // Title btns.
            var menu = new MenuCategory();
            menu.Text = "...";
            menu.DockMode = DockMode.Left;
            TitleBox.DockedChildren.Add(menu);

            _forgetBtn = menu.AddItem("Forget Destroyed Parts");
            _forgetBtn.ToolTips.Text = "Forgets about all of the parts that have been destroyed but not yet rebuilt.";
            _forgetBtn.ToolTips.InputDisabledText = "Nothing to forget.";
            _forgetBtn.Clicked += OnForgetClicked;

            // State Selector.
            _repairStateItem = new ListItem();
            _repairStateItem.SelectionController.SelectionManager = gameGui.StateSelectionManager;
            gameGui.SelectionStates[_repairStateItem] = new RepairPartState(_game);

            // Event handlers.
            Activated += OnActivated;
            Deactivated += OnDeactivated;
        }

        private void OnActivated(object sender, EventArgs e) {
            if (Settings.RepairAutoFocus) {
                // The camera focus is deferred to a one-time pre-draw callback instead of running
                // inside the activation handler.
                Root.AddOneTimePreDrawCallback(FocusCamera, int.MaxValue);
            }
            _game.Overlays.ShowRedprints = true;
            _game.Overlays.DimBackground = true;
            _repairStateItem.IsSelected = true;
            // Must be matched by the removal in OnDeactivated; otherwise each reactivation would
            // add another subscription and the update would run several times per frame.
            BeforeFrameInput += OnUpdatingUIState;
        }

        private void OnDeactivated(object sender, EventArgs e) {
            _game.Overlays.ShowRedprints = false;
            _game.Overlays.DimBackground = false;
            _repairStateItem.IsSelected = false;
            BeforeFrameInput -= OnUpdatingUIState;
        }

        /// <summary>
        /// Focuses the camera on the selected ship, but only when exactly one ship is selected.
        /// </summary>
        private void FocusCamera(Halfling.Gui.Components.Hierarchy.IGuiRoot root) {
            // SingleSelectedShip is null unless exactly one ship is selected, so the camera does
            // not move for multi-selections.
            var ship = _game.PlayerInput.SingleSelectedShip;
            
            // Did we select exactly one ship?
            if (ship != null) {
                var target = new SmartViewTargetProxy(_game, ship);
                _game.Camera.ViewController.FocusOn(target, false, false);

                // Zoom to fit the whole ship.
                var wRect = ship.TransformShapeToWorld<Halfling.Geometry.Rect>(target.InitialBoundingRect);
                var targetSize = wRect.Size;
                // Math.Abs keeps the extents positive after the transform, and 2 units of margin
                // are added; for example a transformed size of (10, -6) becomes (12, 8).
                targetSize.X = Math.Abs(targetSize.X) + 2;
                targetSize.Y = Math.Abs(targetSize.Y) + 2;
                _game.Camera.ViewController.ZoomToFit(targetSize);
            }
        }

        /// <summary>
        /// Camera target for one ship. While redprints are shown, its center is the middle of the
        /// bounding rect captured at construction, moved into world space with the ship's current
        /// transform, so the view stays on the full blueprint including destroyed parts; otherwise
        /// it uses the ship's own world center.
        /// </summary>
        private class SmartViewTargetProxy : IViewTarget {
            private readonly GameRoot   _game;
            private readonly Ship       _ship;
            private readonly Halfling.Geometry.Vector2D _initialRedprintsLocalCenter;

            /// <summary>
            /// Subscriptions are forwarded straight to the ship's event, so handlers receive
            /// whatever target the ship raises the event with.
            /// </summary>
            public event Action<IViewTarget>    FocusCanceled {
                add { _ship.FocusCanceled += value; }
                remove { _ship.FocusCanceled -= value; }
            }
            public Halfling.Geometry.Vector2D   WorldCenter { get {
                if (!_game.Overlays.ShowRedprints) {
                    return _ship.WorldCenter;
                } else {
                    return _ship.TransformPointToWorld(_initialRedprintsLocalCenter);
                }
            } }
            public bool                         Exists { get { return _ship.Exists; } }
            public Halfling.Geometry.Vector2D   LinearVelocity { get { return _ship.Physics.Body.LinearVelocity; } }
            public Halfling.Geometry.Rect       InitialBoundingRect { get; }

            public	SmartViewTargetProxy(GameRoot game, Ship ship) {
                if (game == null) { throw new ArgumentNullException("game"); }
                if (ship == null) { throw new ArgumentNullException("ship"); }

                _game = game;
                _ship = ship;

                // The rect is captured once in ship-local space. Destroyed parts are merged only
                // when there are some, so their bounding rect is never read for an empty
                // collection.
                InitialBoundingRect = ship.Parts.BoundingRect.Value;
                if (ship.DestroyedParts.Count > 0) {
                    InitialBoundingRect = Halfling.Geometry.Rect.BoundRects(
                        InitialBoundingRect, ship.DestroyedParts.BoundingRect.Value
                    );
                }
                _initialRedprintsLocalCenter = InitialBoundingRect.Center;
            }
        }

        /// <summary>
        /// Runs before each frame's input while the window is active, and with a null sender when
        /// the repair tooltip opens. It closes the window when no selected ship needs repairs,
        /// which includes an empty selection, or when any selected ship cannot legally construct.
        /// </summary>
        private void OnUpdatingUIState(object sender, EventArgs e) {

            // Labels.
            if (!_game.PlayerInput.SelectedShips.Any(s=>s.NeedsRepairs) ||     // Not possible? But do it anyway...
                _game.PlayerInput.SelectedShips.Any(s=>!s.IsConstructionLegal)) {
                WidgetActive = false;
                return;
            }

            // If we're not mousing over the button, don't recalc UI - but ONLY IF it's not the
            // first time (so we're not NULL).
            bool forceUpdate = sender == null;
            var destroyed = _game.PlayerInput.SelectedShips.Sum(s => s.DestroyedParts.Count);
            // Damaged parts located where a destroyed part is recorded are skipped, so one
            // position is not counted both as damaged and as destroyed.
            var damaged = _game.PlayerInput.SelectedShips.Sum(s => 
                s.Parts.DamagedParts.Count(p => !s.DestroyedParts.HasPartAt(p.Rect)));
            var crewKilled = _game.PlayerInput.SelectedShips.Sum(s => s.Crew.KilledCrew);

            _partsDestroyedLbl.Text = (destroyed > 0)
                ? $"Parts Destroyed: <red><b>{destroyed}</b></red>"
                : $"Parts Destroyed: 0";

            _partsDamagedLbl.Text = (damaged > 0)
                ? $"Parts Damaged: <red><b>{damaged}</b></red>"
                : $"Parts Damaged: 0";

            _crewKilledLbl.Text = (crewKilled > 0)
                ? $"Crew M.I.A.: <red><b>{crewKilled}</b></red>"
                : $"Crew M.I.A.: 0";

            // Forget.
            bool canConstruct = _game.PlayerInput.SelectedShips.All(s => s.IsConstructionLegal);
            // Forget is enabled when any selected ship has destroyed parts or destroyed doors,
            // matching exactly what OnForgetClicked clears.
            _forgetBtn.WidgetInputEnabled = _game.PlayerInput.SelectedShips.Any(s=>
                s.DestroyedParts.Count > 0 || s.DestroyedDoors.Count > 0);

            int totalCost;
            bool hasPhysicalModifications;
            int totalCrewToHire;
            int totalCrewCost;
            BillOfSale bos = null;
            // The pooled info is disposed at the end of the block, so the needed totals are copied
            // out first. The bill is filled while the info is still alive and released at the end
            // of the method.
            using (var sui = ShipUpdateInfo.Alloc()) {
                GetShipUpdateInfo(sui);
                hasPhysicalModifications = sui.HasPhysicalModifications;
                totalCost = sui.GetTotalPhysicalCost();
                totalCrewToHire = sui.CrewToHireOrFire.Values.Sum();
                // Each hire count is multiplied by its key's cost per crewman; for example 3 crew
                // at 50 each adds 150.
                totalCrewCost = sui.CrewToHireOrFire.Sum(kvp => kvp.Value * kvp.Key.Rules.Crew.CostPerCrewman);
                if (forceUpdate) {
                    bos = BillOfSale.Alloc();
                    bos.AddPhysicalShipUpdateInfo(sui);
                }
            }

            if (hasPhysicalModifications) {
                // A smaller "REPAIR ALL" line above the formatted total cost.
                _repairBtn.Text = $"<s12>REPAIR ALL\n</s12>{totalCost.ToXmlCostString()}";
                if (forceUpdate) { _repairBtn.ToolTips.Text = bos.ToString(); }
            } else {
                _repairBtn.Text = "NO REPAIRS\nNEEDED";
                if (forceUpdate) { _repairBtn.ToolTips.Text = ""; }
            }
            // Clickable only when there is something to build and construction is legal; the icon
            // pulses when clickable and uses the disabled shader otherwise.
            _repairBtn.WidgetInputEnabled = hasPhysicalModifications & canConstruct;
            _repairBtn.ImageSprite.Shader = (_repairBtn.WidgetInputEnabled ?
                _game.Rules.GameGui.PulsingIconShader : _game.Rules.GameGui.DisabledIconShader);
            // When neither condition holds, the disabled tooltip keeps its previous text.
            if (forceUpdate) {
                if (!hasPhysicalModifications) {
                    _repairBtn.ToolTips.InputDisabledText = $"There are no repairs needed!";
                } else if (!canConstruct) {
                    _repairBtn.ToolTips.InputDisabledText = $"Can't repair during combat!";
                }
            }


            // Hire crew.
            _hireCrewToggle.WidgetInputEnabled = _game.PlayerInput.SelectedShips.Any(
                ship => ship.Crew.KilledCrew > 0 && ship.Crew.RemainingCrewCapacity + ship.DestroyedParts.DestroyedCrewCapacity > 0
            );
            _hireCrewToggle.Text = $" Hire {totalCrewToHire} Crew: {totalCrewCost.ToXmlCostString()}";
            // The per-ship crew slider is used only for a single selection; otherwise
            // GetRepairConfiguration hires each ship's full killed count.
            var shipToLookAt = _game.PlayerInput.SingleSelectedShip;
            if (shipToLookAt != null && _hireCrewToggle.WidgetInputEnabled && _hireCrewToggle.IsSelected) {
                // The maximum is that room clamped to 0..KilledCrew; for example remaining 1 and
                // destroyed capacity 4 with 3 killed gives max(5, 0) = 5, then min(5, 3) = 3.
                int maxCrewForShip = shipToLookAt.Crew.RemainingCrewCapacity + shipToLookAt.DestroyedParts.DestroyedCrewCapacity;
                maxCrewForShip = Math.Max(maxCrewForShip, 0);
                maxCrewForShip = Math.Min(maxCrewForShip, shipToLookAt.Crew.KilledCrew);
                _numCrewScrollBar.WidgetInputEnabled = maxCrewForShip > 0;
                // Update the MaxValue, and clamp to the MAX if we were already at that MAX.
                if (_numCrewScrollBar.Value == _numCrewScrollBar.MaxValue) { _numCrewScrollBar.Value = maxCrewForShip; }
                _numCrewScrollBar.MaxValue = maxCrewForShip;
                _numCrewScrollBar.ClampValue();
                _numCrewScrollBar.RenderSettings.ColorScale = Color.White;
            } else {
                _numCrewScrollBar.WidgetInputEnabled = false;
                // Hidden by making it transparent rather than removing it from the layout.
                _numCrewScrollBar.RenderSettings.ColorScale = Color.TransparentWhite;
            }
            bos?.Release();
        }

        /// <summary>
        /// Forces a full update so the tooltip shows the current bill of sale.
        /// </summary>
        private void OnConstructTooltipsDisplaying(object sender, EventArgs e) {
            OnUpdatingUIState(null, null);
        }

        #endregion

        #region  --- Event Handlers ---

        /// <summary>
        /// Proceeds only if every selected ship either needs no repairs or can legally construct.
        /// The cost is recomputed from the current toggle and slider state and charged only after
        /// the debt check is confirmed; the window then closes.
        /// </summary>
        private async void OnRepairClicked(object sender, EventArgs e) {
            if (_game.PlayerInput.SelectedShips.All(ship=>!ship.NeedsRepairs || ship.IsConstructionLegal)) {
                using (var sui = ShipUpdateInfo.Alloc()) {
                    GetShipUpdateInfo(sui);
                    var totalCost = sui.GetTotalPhysicalCost();
                    if (await _game.Gui.ValidateRepairDebt(totalCost)) {
                        _game.PlayerState.Money -= totalCost;
                        sui.Apply(true, false);
                        Halfling.App.Audio.Play(Rules.RepairAllSound, AudioGroups.Effects, false);
                        WidgetActive=false;
                    }

                }
            }
        }

        /// <summary>
        /// Asks for confirmation first. The selection is read after the dialog returns, so it
        /// clears the ships selected at that moment.
        /// </summary>
        private async void OnForgetClicked(object sender, EventArgs e) {
            var response = await Halfling.Gui.Dialogs.TwoButtonDialog.Show(
                "Are you sure you wish to forget about all of the destroyed parts? This is irreversible!"
            );
            if (response == Halfling.Gui.Dialogs.TwoButtonDialog.DialogResponse.Okay) {
                foreach (var ship in _game.PlayerInput.SelectedShips) {
                    ship.DestroyedDoors.Clear();
                    ship.DestroyedParts.Clear();
                }
            }
        }

        #endregion

        #region  --- Members ---

        /// <summary>
        /// Source of the player's selection, overlays, camera, money and rules.
        /// </summary>
        private readonly GameRoot           _game;
        private readonly ImageButton        _repairBtn;
        private readonly Label              _partsDestroyedLbl;
        private readonly Label              _partsDamagedLbl;
        private readonly Label              _crewKilledLbl;
        /// <summary>
        /// Its selected and enabled states decide whether HireCrew is added to each ship's
        /// construction.
        /// </summary>
        private readonly ToggleButton       _hireCrewToggle;
        /// <summary>
        /// Its value is the crew count to hire when exactly one ship is selected.
        /// </summary>
        private readonly ScrollBar          _numCrewScrollBar;
        private readonly MenuItem           _forgetBtn;
        private readonly ListItem           _repairStateItem;

        #endregion

        #region  --- Methods ---

        /// <summary>
        /// Adds one construction per selected ship. Both the price display and the actual repair go
        /// through this method, so with the same widget state the shown cost matches what is
        /// applied.
        /// </summary>
        private void GetShipUpdateInfo(ShipUpdateInfo sui) {
            foreach (var ship in _game.PlayerInput.SelectedShips) {
                int crewToHire;
                ConstructionFlags constructionFlags;
                GetRepairConfiguration(ship, out constructionFlags, out crewToHire);
                sui.Construct(ship, constructionFlags, crewToHire);
            }
        }

        /// <summary>
        /// Repairing existing parts and rebuilding destroyed ones is always requested. Hiring is
        /// added only when the toggle is both selected and enabled.
        /// </summary>
        private void GetRepairConfiguration(Ship ship, out ConstructionFlags flags, out int maxCrewToHire) {
            flags = ConstructionFlags.RepairExisting | ConstructionFlags.RebuildDestroyed;
            if (_hireCrewToggle.IsSelected && _hireCrewToggle.WidgetInputEnabled) {
                flags |= ConstructionFlags.HireCrew;
            }
            // With one ship selected, the hire count comes from the scrollbar. Otherwise each ship
            // hires as many crew as it has killed.
            maxCrewToHire = _game.PlayerInput.SelectedShips.Count == 1 ?
                (int)_numCrewScrollBar.Value :
                ship.Crew.KilledCrew;
        }
        #endregion

        #region  --- Properties ---

        /// <summary>
        /// Read from the game rules on each access.
        /// </summary>
        public RepairGuiRules Rules { get { return _game.Rules.GameGui.Repairs; } }

        #endregion
    }

    #endregion

}
