/*
 * Builds and updates the heads-up display shown while ships are selected: a strip of three tool
 * buttons (build, repair, crew), their toolboxes, and an info card for one selected ship or for
 * several. The three buttons share one SelectionManager that allows at most one selection. Each
 * button's ComponentToggles entry ties its toolbox to its selected state, and the toolbox's
 * Activated/Deactivated events write back into the button. Once per frame, OnUpdatingUIState
 * (hooked to BeforeFrameInput) recomputes from the current ship selection which cards show and
 * each button's enabled state, icon, shader and badge. It then slides the button strip to sit
 * above the highest open panel and publishes the area above the strip as the tutorial bounds.
 */
using System;
using System.Linq;
using ZennoVik.Ships;
using Halfling;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Toggles;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Geometry;

namespace ZennoVik.Game.Gui
{
    internal class ShipGui : LayoutBox
    {
        private readonly GameRoot _game;
        private readonly SelectionManager _toolboxSelectionManager;
        private readonly LayoutBox _toolButtonsBox;
        private readonly ImageListItem _buildBtn, _repairBtn, _crewBtn;
        /// <summary>
        /// Starts as Rect.Zero and is first filled by the frame update, so readers see an empty
        /// rect until that first update has run.
        /// </summary>
        private readonly SimpleRectProvider _tutorialBoundsProvider = new SimpleRectProvider(Rect.Zero);

        public GameGuiRules Rules { get { return _game.Rules.GameGui; } }
        /// <summary>
        /// Only the build and repair tools count here; a selected crew button does not make this
        /// true.
        /// </summary>
        public bool HasToolboxBlockingInput { get { return _buildBtn.IsSelected || _repairBtn.IsSelected; } }

        public MenuCategory ShipMenu { get { return ShipInfoCard.ShipMenu; } }
        public MenuCategory ShipsMenu { get { return SelectedShipsCard.ShipsMenu; } }
        public BuildToolbox BuildToolbox { get; }
        public RepairToolbox RepairToolbox { get; }
        public CrewToolbox CrewToolbox { get; }
        public ShipInfoCard ShipInfoCard { get; }
        public SelectedShipsCard SelectedShipsCard { get; }
        public IRectProvider TutorialBoundsProvider { get { return _tutorialBoundsProvider; } }

        /// <summary>
        /// Screen-space bottom the tool strip is heading for. A value of 0 means the strip was
        /// hidden or never placed, which makes the next move snap instead of animate.
        /// </summary>
        float _targetToolButtonBottom;
        /// <summary>
        /// Pixels per second, chosen each time the target changes so the strip reaches its new
        /// target in 0.1 seconds.
        /// </summary>
        float _toolButtonBottomSpeed;

        /// <summary>
        /// The sprite last copied into the build button, so the frame update copies a new icon only
        /// when the choice actually changes.
        /// </summary>
        ISprite _prevBuildBtnSprite;

        public ShipGui(GameRoot game, GameGui gameGui)
        {
            if (game == null) { throw new ArgumentNullException("game"); }
            if (gameGui == null) { throw new ArgumentNullException("gameGui"); }
            _game = game;

            Name = "ShipGui";
            NineSlice.Flags = NineSliceFlags.None;
            AnchorRect = AnchorPresets.Fill;
            // The root fills the screen but lets input through, and it stays inactive until a ship
            // is selected.
            BlocksInput = false;
            WidgetActive = false;

            RenderSettings.PerformanceMode = RenderPerformanceMode.Dynamic;

            _toolboxSelectionManager = new SelectionManager();
            // MinSelected 0 allows every tool to be closed. MaxSelected 1 with DeselectOldest
            // makes selecting a second button drop the first rather than refuse the new one.
            _toolboxSelectionManager.MinSelected = 0;
            _toolboxSelectionManager.MaxSelected = 1;
            _toolboxSelectionManager.MaxSelectedMode = MaxSelectedMode.DeselectOldest;

            _toolButtonsBox = new LayoutBox();
            // 70 fits a 50-pixel button plus the 10-pixel border padding above and below it.
            _toolButtonsBox.Height = 70;
            _toolButtonsBox.NineSlice.Flags = NineSliceFlags.None;
            _toolButtonsBox.BlocksInput = false;
            _toolButtonsBox.AnchorRect = AnchorPresets.BottomLeft;
            _toolButtonsBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileBottomLeftHorizontal;
            _toolButtonsBox.Children.BorderPadding = new Borders(10);
            _toolButtonsBox.Children.WidgetPadding = new Vector2D(10, 10);
            _toolButtonsBox.ToolTipDisplay = gameGui.ToolTipLabelAbove;
            this.AddChild(_toolButtonsBox);

            _buildBtn = new ImageListItem(Rules.Build.EditShipToolIcon);
            // Seeded with the same icon the button was built with, so the first frame does not
            // recopy it.
            _prevBuildBtnSprite = Rules.Build.EditShipToolIcon;
            _buildBtn.StateNormalNineSlice.Flags = NineSliceFlags.All;
            _buildBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            _buildBtn.StatePressedNineSlice.Flags = NineSliceFlags.All;
            _buildBtn.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            _buildBtn.ImageRectController.InnerRectMode = InnerRectMode.LeaveOuterAsIs;
            _buildBtn.ImageSprite.ScaleMode = SpriteScaleMode.StretchInner;
            _buildBtn.Size = new Vector2D(50, 50);
            // Lets a click on the already selected button deselect it, which closes its toolbox.
            _buildBtn.SelectionController.EnableDeselect = true;
            _buildBtn.SelectionController.SelectionManager = _toolboxSelectionManager;
            _buildBtn.ToolTips.Text = "<b>Build</b>\n\nModify the designs of your ships.\n\nHotkey: B" +
                "  (Hold shift to toggle blueprints.)";
            _buildBtn.InputStateController.Hotkey = Inputs.BuildOpen;
            _toolButtonsBox.AddChild(_buildBtn);
            gameGui.AddIndicatorBlocker(_buildBtn);

            _repairBtn = new ImageListItem(Rules.Repairs.ToolIcon);
            _repairBtn.StateNormalNineSlice.Flags = NineSliceFlags.All;
            _repairBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            _repairBtn.StatePressedNineSlice.Flags = NineSliceFlags.All;
            _repairBtn.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            _repairBtn.ImageRectController.InnerRectMode = InnerRectMode.LeaveOuterAsIs;
            _repairBtn.ImageSprite.ScaleMode = SpriteScaleMode.StretchInner;
            // The repair button's text is a bold, red, bottom-left badge; the frame update writes
            // "!" into it when repairs are available. The disabled state sets no red colour.
            _repairBtn.StateNormalTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _repairBtn.StateNormalTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StateNormalTextRenderer.Color = Color.Red;
            _repairBtn.StateNormalTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _repairBtn.StateHighlightedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _repairBtn.StateHighlightedTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StateHighlightedTextRenderer.Color = Color.Red;
            _repairBtn.StateHighlightedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _repairBtn.StatePressedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _repairBtn.StatePressedTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StatePressedTextRenderer.Color = Color.Red;
            _repairBtn.StatePressedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _repairBtn.StateDisabledTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _repairBtn.StateDisabledTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _repairBtn.StateDisabledTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _repairBtn.Size = new Vector2D(50, 50);
            _repairBtn.SelectionController.EnableDeselect = true;
            _repairBtn.SelectionController.SelectionManager = _toolboxSelectionManager;
            _repairBtn.ToolTips.Text = "<b>Repairs</b>\n\nRepair damage to your ships.\n\nHotkey: Q";
            _repairBtn.InputStateController.Hotkey = Inputs.RepairOpenClose;
            _toolButtonsBox.AddChild(_repairBtn);
            gameGui.AddIndicatorBlocker(_repairBtn);

            _crewBtn = new ImageListItem(Rules.Crew.ToolIcon);
            _crewBtn.StateNormalNineSlice.Flags = NineSliceFlags.All;
            _crewBtn.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            _crewBtn.StatePressedNineSlice.Flags = NineSliceFlags.All;
            _crewBtn.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            _crewBtn.ImageRectController.InnerRectMode = InnerRectMode.LeaveOuterAsIs;
            _crewBtn.StateNormalTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _crewBtn.StateNormalTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _crewBtn.StateNormalTextRenderer.Color = Color.Red;
            _crewBtn.StateNormalTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _crewBtn.StateHighlightedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _crewBtn.StateHighlightedTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _crewBtn.StateHighlightedTextRenderer.Color = Color.Red;
            _crewBtn.StateHighlightedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _crewBtn.StatePressedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _crewBtn.StatePressedTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _crewBtn.StatePressedTextRenderer.Color = Color.Red;
            _crewBtn.StatePressedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _crewBtn.StateDisabledTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _crewBtn.StateDisabledTextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Bottom;
            _crewBtn.StateDisabledTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            _crewBtn.ImageSprite.ScaleMode = SpriteScaleMode.StretchInner;
            _crewBtn.Size = new Vector2D(50, 50);
            _crewBtn.SelectionController.EnableDeselect = true;
            _crewBtn.SelectionController.SelectionManager = _toolboxSelectionManager;
            _crewBtn.ToolTips.Text = "<b>Crew</b>\n\nManage the crew complement of your ships.\n\nHotkey: E";
            // Fixed text, because the frame update disables the crew button only when there is no
            // single selected ship.
            _crewBtn.ToolTips.InputDisabledText = "Select a single ship.";
            _crewBtn.InputStateController.Hotkey = Inputs.CrewOpenClose;
            _toolButtonsBox.AddChild(_crewBtn);
            gameGui.AddIndicatorBlocker(_crewBtn);

            RepairToolbox = new RepairToolbox(_game, gameGui);
            AddChild(RepairToolbox);
            gameGui.AddIndicatorBlocker(RepairToolbox);
            // The toggle links the toolbox to the button's selection state. The two handlers below
            // keep the button in step when the toolbox is activated or deactivated in other ways.
            _repairBtn.ComponentToggles[RepairToolbox] = new SelectionStateToggle(_repairBtn.SelectionController, true);
            RepairToolbox.Activated += (a, b) => { _repairBtn.IsSelected = true; };
            RepairToolbox.Deactivated += (a, b) => { _repairBtn.IsSelected = false; };

            CrewToolbox = new CrewToolbox(_game, gameGui);
            AddChild(CrewToolbox);
            gameGui.AddIndicatorBlocker(CrewToolbox);
            _crewBtn.ComponentToggles[CrewToolbox] = new SelectionStateToggle(_crewBtn.SelectionController, true);
            CrewToolbox.Activated += (a, b) => { _crewBtn.IsSelected = true; };
            CrewToolbox.Deactivated += (a, b) => { _crewBtn.IsSelected = false; };

            // The info card and the multi-ship card are both laid out against this one rect, which
            // is derived from the scaled GUI bounds.
            IRectProvider shipInfoRectProvider = new OffsetRectProvider(gameGui.ScaledBoundsProvider, 0, 0, -200, 0);

            ShipInfoCard = new ShipInfoCard(_game, shipInfoRectProvider);
            this.AddChild(ShipInfoCard);
            gameGui.AddIndicatorBlocker(ShipInfoCard);

            SelectedShipsCard = new SelectedShipsCard(_game, gameGui, shipInfoRectProvider);
            this.AddChild(SelectedShipsCard);
            gameGui.AddIndicatorBlocker(SelectedShipsCard);

            Widget modeToggleWidget;
            // BuildToolbox returns a mode toggle widget through the out parameter. Inserting it at
            // the build button's index places it just before that button in the tiled strip.
            BuildToolbox = new BuildToolbox(_game, gameGui, out modeToggleWidget);
            _toolButtonsBox.Children.Insert(_toolButtonsBox.Children.IndexOf(_buildBtn), modeToggleWidget);
            this.AddChild(BuildToolbox);
            _buildBtn.ComponentToggles[BuildToolbox] = new SelectionStateToggle(_buildBtn.SelectionController, true);
            BuildToolbox.Activated += (a, b) =>
            {
                _buildBtn.IsSelected = true;
                // While building, the build button is taken out of the strip. The buttons after it
                // are tweened from their old horizontal spot so they slide rather than jump. For
                // example, with a 50-wide button and a 30-wide toggle, they start 20 pixels to the
                // right and move to their new layout spot.
                _buildBtn.WidgetActive = false;
                TweenToolButtonsRightOf(_buildBtn, _buildBtn.Width - modeToggleWidget.Width);
            };
            BuildToolbox.Deactivated += (a, b) =>
            {
                _buildBtn.IsSelected = false;
                _buildBtn.WidgetActive = true;
                // Reverse of the activation tween. With the same example widths, the buttons start
                // 20 pixels to the left.
                TweenToolButtonsRightOf(_buildBtn, modeToggleWidget.Width - _buildBtn.Width);
            };

            // Hooked to run before each frame's input, so button states and the strip position are
            // current when clicks are handled.
            gameGui.BeforeFrameInput += OnUpdatingUIState;
        }

        /// <summary>
        /// Returns true when a tool was open. Clearing the shared selection deselects the buttons,
        /// which deactivates their toolboxes through the component toggles.
        /// </summary>
        public bool CloseOpenToolboxes()
        {
            if (_toolboxSelectionManager.SelectedCount > 0)
            {
                _toolboxSelectionManager.ClearSelected();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the build toolbox changes the viewing rect, and only while it is active.
        /// </summary>
        public void AdjustViewingRect(ref Rect viewRect)
        {
            if (BuildToolbox.IsActive) { BuildToolbox.AdjustViewingRect(ref viewRect); }
        }

        private void TweenToolButtonsRightOf(Widget widget, float fromXOffset)
        {
            // Only the widgets after the given one in the strip are moved.
            int groupStartIndex = _toolButtonsBox.Children.IndexOf(widget) + 1;
            for (int i = groupStartIndex; i < _toolButtonsBox.Children.Count; ++i)
            {
                Widget curWidget = _toolButtonsBox.Children[i];
                // Inactive widgets are skipped because they take no place in the layout.
                if (curWidget.WidgetActive)
                {
                    // The offset is applied at once and animated back to zero over 0.1 seconds.
                    curWidget.Animator.TweenOffsetFrom(new Vector2D(fromXOffset, 0), 0.1f);
                }
            }
        }

        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            // Update Active
            WidgetActive = _game.PlayerInput.SelectedShips.Count > 0;
            // With nothing selected, the target is reset to 0 so the strip snaps into place when
            // it next appears. The tutorial bounds then cover the whole scaled screen.
            if (!WidgetActive)
            {
                _targetToolButtonBottom = 0;
                _tutorialBoundsProvider.ScreenRect = _game.Gui.ScaledBoundsProvider.ScreenRect;
                return;
            }

            // Checks
            Ship ship = _game.PlayerInput.SingleSelectedShip;
            // Info cards and global buttons show when the build toolbox is inactive or not fully
            // opaque, so they remain visible while it fades.
            bool hideInfoUi = !BuildToolbox.WidgetActive || BuildToolbox.RenderSettings.ColorScale.A < 1;
            // The single-ship card shows for exactly one selected ship and the multi-ship card for
            // two or more, so at most one of them is visible.
            ShipInfoCard.WidgetActive = hideInfoUi && _game.PlayerInput.SelectedShips.Count == 1;
            SelectedShipsCard.WidgetActive = hideInfoUi && _game.PlayerInput.SelectedShips.Count > 1;
            _game.Gui.GlobalButtons.WidgetActive = hideInfoUi;
            
            // Update Build
            var buildNeedsBlueprintsMode = ship != null && BuildToolbox.RequiresBlueprintsMode();
            var buildShouldBlueprintsMode = ship != null && BuildToolbox.DesiresBlueprintsMode();
            // && binds tighter than ||, and both flags already require a single ship. Building is
            // therefore allowed when blueprints mode is not required, or when it is desired.
            // Example: required true and desired false leaves the button disabled.
            _buildBtn.WidgetInputEnabled = ship != null && !buildNeedsBlueprintsMode || buildShouldBlueprintsMode;

            if (!_buildBtn.WidgetInputEnabled)
            {
                // The first matching reason wins; when no condition matches, the tooltip keeps its
                // previous text.
                if (ship == null) { _buildBtn.ToolTips.InputDisabledText = "Select a single ship."; }
                else if (_game.PlayerState.Money < 0) { _buildBtn.ToolTips.InputDisabledText = "Cannot build while in debt."; }
                else if(ship.NeedsRebuild) {_buildBtn.ToolTips.InputDisabledText = "Cannot build while your ship needs major repairs.";}
                else if(!ship.IsConstructionLegal) {_buildBtn.ToolTips.InputDisabledText = "Cannot build during combat.";}
            }
            
            // The blueprints icon is shown whenever blueprints mode is desired, and the sprite is
            // copied only when that choice flips.
            ISprite buildSprite = buildShouldBlueprintsMode ? Rules.Build.EditBlueprintsToolIcon : Rules.Build.EditShipToolIcon;
            if (buildSprite != _prevBuildBtnSprite)
            {
                _buildBtn.ImageSprite.CopySpriteFrom(buildSprite);
                _prevBuildBtnSprite = buildSprite;
            }
            // A null shader draws the icon normally; the disabled shader greys it out.
            _buildBtn.ImageSprite.Shader = _buildBtn.WidgetInputEnabled ? null : _game.Rules.GameGui.DisabledIconShader;
            
            // Update Repair
            bool shipNeedsRepair = _game.PlayerInput.SelectedShips.Any(s => s.NeedsRepairs);
            bool legalRepair = _game.PlayerInput.SelectedShips.All(s => s.IsConstructionLegal);
            _repairBtn.WidgetInputEnabled = shipNeedsRepair && legalRepair;

            if (_repairBtn.WidgetInputEnabled)
            {
                // Pulses to draw attention while repairs are available and the tool is not already
                // open.
                _repairBtn.ImageSprite.Shader = _repairBtn.IsSelected ? null : Rules.PulsingIconShader;
                _repairBtn.Text = "!";
            }
            else
            {
                _repairBtn.ImageSprite.Shader = Rules.DisabledIconShader;
                _repairBtn.Text = "";

                if (!shipNeedsRepair) { _repairBtn.ToolTips.InputDisabledText = "No repairs needed."; }
                else if (!legalRepair) { _repairBtn.ToolTips.InputDisabledText = "Cannot repair during combat."; }
            }

            // Update Crew
            _crewBtn.WidgetInputEnabled = ship != null;
            if (!_crewBtn.WidgetInputEnabled)
            {
                _crewBtn.ImageSprite.Shader = Rules.DisabledIconShader;
                _crewBtn.Text = "";
            }
            else if (ship.Crew.RemainingCrewCapacity > 0 && ship.IsConstructionLegal)
            {
                // ship is non-null on this branch because the button is enabled. The badge shows
                // the remaining crew capacity, and the icon pulses while the tool is closed and
                // one crewman is affordable.
                _crewBtn.ImageSprite.Shader = !_crewBtn.IsSelected && _game.PlayerState.Money >= ship.Rules.Crew.CostPerCrewman ? Rules.PulsingIconShader : null;
                _crewBtn.Text = ship.Crew.RemainingCrewCapacity.ToString();
            }
            else
            {
                _crewBtn.ImageSprite.Shader = null;
                _crewBtn.Text = "";
            }

            // Update ToolButton Bottom
            float targetButtonBottom = Children.ClientScreenRect.Bottom;
            if (ShipInfoCard.IsActive) { targetButtonBottom = Math.Min(targetButtonBottom, ShipInfoCard.ScreenRect.Top); }
            if (SelectedShipsCard.IsActive) { targetButtonBottom = Math.Min(targetButtonBottom, SelectedShipsCard.ScreenRect.Top); }
            if (BuildToolbox.IsActive) { targetButtonBottom = Math.Min(targetButtonBottom, BuildToolbox.PrimaryWidget.ScreenRect.Top); }
            if (RepairToolbox.IsActive) { targetButtonBottom = Math.Min(targetButtonBottom, RepairToolbox.ScreenRect.Top); }
            if (CrewToolbox.IsActive) { targetButtonBottom = Math.Min(targetButtonBottom, CrewToolbox.ScreenRect.Top); }
            if (targetButtonBottom != _targetToolButtonBottom)
            {
                // Speed is the remaining distance divided by 0.1 s, so the move ends in 0.1 s.
                // Example: strip bottom 600 and target 450 give 1500 px/s. When the old target is
                // 0, the speed is infinite and the strip jumps straight to the target.
                _toolButtonBottomSpeed = _targetToolButtonBottom != 0 ? Math.Abs(_toolButtonsBox.ScreenRect.Bottom - targetButtonBottom) / 0.1f : float.PositiveInfinity;
                _targetToolButtonBottom = targetButtonBottom;
            }
            Rect toolButtonRect = new Rect();
            toolButtonRect.X = 0;
            // A strip whose Y is 0 is placed directly at the target. Otherwise its bottom steps
            // toward the target by speed × frame time, for example 1500 × 0.016 = 24 pixels.
            // Subtracting the height turns the bottom edge into the top coordinate.
            toolButtonRect.Y = ((_toolButtonsBox.Y == 0) ? targetButtonBottom : Mathx.MoveToward(_toolButtonsBox.ScreenRect.Bottom, targetButtonBottom, _toolButtonBottomSpeed * (float)App.Clock.DeltaTime)) - _toolButtonsBox.Height;
            toolButtonRect.Width = Children.ClientScreenRect.Width;
            toolButtonRect.Height = _toolButtonsBox.Height;
            _toolButtonsBox.ScreenRect = toolButtonRect;

            // Adjust screen rect
            Rect subviewRect = _game.Gui.ScaledBoundsProvider.ScreenRect;
            // The tutorial bounds cover the scaled screen down to the top of the tool strip, so
            // anything placed within them stays clear of the buttons.
            subviewRect.Bottom = toolButtonRect.Top;
            _tutorialBoundsProvider.ScreenRect = subviewRect;

        }
    }
}
