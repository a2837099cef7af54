/*
 * Builds and runs the in-game HUD. A full-screen root layout holds the off-screen ship indicators,
 * the menu bar, the money label, the global buttons, the ship and tutorial panels, the speed bar
 * and a paused label, and four tooltip labels are set up around it. Each frame, Input shows or
 * hides the paused label, works out Reacted, passes input to the selected selection state, handles
 * hotkeys and hands the hovered game object to the tooltip source. Draw rebuilds the ship
 * indicators before drawing. Selection states are looked up by widget in SelectionStates and
 * switched through StateSelectionManager. GameObjectForToolTip must be set again before each
 * Input, because Input clears it after use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Dialogs;
using Halfling.Pooling;
using Halfling.Timing;
using Halfling.Windows;
using ZennoVik.Game.Tutorials;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using Color = Halfling.Graphics.Color;
using Matrix = Halfling.Geometry.Matrix;
using static Halfling.Gui.GuiRoot;

namespace ZennoVik.Game.Gui
{
	class GameGui : GuiRoot<LayoutBox>
	{
		readonly SimpleBox<ShipIndicator> _indicatorsBox;
		/// <summary>
		/// Holds one indicator per off-screen significant ship. UpdateShipIndicators adds, updates
		/// and removes entries every frame.
		/// </summary>
		readonly Dictionary<Ship, ShipIndicator> _indicators =
			new Dictionary<Ship, ShipIndicator>();
		/// <summary>
		/// Scratch set reused each frame for ships whose indicators should be dropped. It is
		/// cleared at the end of UpdateShipIndicators.
		/// </summary>
		readonly HashSet<Ship> _toRemove = new HashSet<Ship>();
		readonly GameObjectToolTipSource _gameObjectToolTipSource;
		readonly Label _pausedLbl;
		/// <summary>
		/// Widgets that indicators must not overlap. Only those that are active when
		/// AdjustShipIndicatorLocation runs are checked.
		/// </summary>
		readonly List<Widget> _indicatorBlockers = new List<Widget>();

		/// <summary>
		/// Non-null while the build error sound plays, which stops it from being started again on
		/// top of itself.
		/// </summary>
		SoundInstance _buildErrorSound;
		int p_partRot;

		public event EventHandler<DragEventArgs> DragEnter;

		public event Action<GameMenu> ShowingMenu;

		/// <summary>
		/// Allows zero or one selected widget, so at most one selection state is active at a time.
		/// </summary>
		public SelectionManager StateSelectionManager { get; } =
			new SelectionManager { MinSelected = 0, MaxSelected = 1 };

		public IDictionary<Widget, ISelectionState> SelectionStates { get; } =
			new Dictionary<Widget, ISelectionState>();

		public int PartRotation
		{
			get => p_partRot;
			// Wraps any integer into 0..3 quarter turns. For example, -1 becomes 3 and 5 becomes
			// 1.
			set
			{
				while (value < 0)
					value += 4;
				while (value >= 4)
					value -= 4;
				p_partRot = value;
			}
		}

		/// <summary>
		/// Converts quarter turns to radians. Rotation 1 gives pi/2 and rotation 3 gives 3pi/2.
		/// </summary>
		public Direction PartDirection => (Direction)((float)Math.PI / 2f * PartRotation);

		public IGameObjectToolTip GameObjectForToolTip { get; set; }

		public GameRoot Game { get; }

		public GameGuiRules Rules => Game.Rules.GameGui;

		public ToolTipLabel ToolTipLabelRight { get; }

		public ToolTipLabel ToolTipLabelBelow { get; }

		public ToolTipLabel ToolTipLabelAbove { get; }

		public ToolTipLabel ToolTipLabelAboveNoWrap { get; }

		public LayoutBox MenuBar { get; }

		public ShipGui ShipGui { get; }

		public LayoutBox GlobalButtons { get; }

		public TutorialGui TutorialGui { get; }

		public bool Reacted { get; private set; }

		public GameGui(GameRoot game)
			: base(null as IRectProvider)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));
			Game = game;

			AutoClear = false;

			_gameObjectToolTipSource = new GameObjectToolTipSource(this);

			RootWidget = new LayoutBox();
			RootWidget.AnchorRect = AnchorPresets.Fill;
			RootWidget.NineSlice.Flags = 0;
			RootWidget.BlocksInput = false;

			ToolTipLabelRight = new ToolTipLabel();
			ToolTipLabelRight.TextRenderer.XmlFormatting = true;
			ToolTipLabelRight.BlocksInput = false;
			ToolTipLabelRight.ToolTipDisplayController.Delay = (Time)1f;
			AddDropTarget(ToolTipLabelRight);
			// The right-side label is the root's default tooltip display. The other labels below
			// are built from it.
			ToolTipDisplay = ToolTipLabelRight;

			ToolTipLabelBelow = new ToolTipLabel(ToolTipLabelRight);
			// Puts the tooltip's top-left corner at the source's bottom-left corner, 5 units
			// lower. The above variant mirrors this with -5.
			ToolTipLabelBelow.ToolTipDisplayController.SourceCorner = Corner.BotLeft;
			ToolTipLabelBelow.ToolTipDisplayController.ToolTipCorner = Corner.TopLeft;
			ToolTipLabelBelow.ToolTipDisplayController.PositionOffset = new Vector2D(0f, 5f);
			AddDropTarget(ToolTipLabelBelow);

			ToolTipLabelAbove = new ToolTipLabel(ToolTipLabelRight);
			ToolTipLabelAbove.ToolTipDisplayController.SourceCorner = Corner.TopLeft;
			ToolTipLabelAbove.ToolTipDisplayController.ToolTipCorner = Corner.BotLeft;
			ToolTipLabelAbove.ToolTipDisplayController.PositionOffset = new Vector2D(0f, -5f);
			AddDropTarget(ToolTipLabelAbove);

			ToolTipLabelAboveNoWrap = new ToolTipLabel(ToolTipLabelAbove);
			// Width is effectively unbounded and wrapping is off, so tooltip text stays on one
			// line.
			ToolTipLabelAboveNoWrap.AutoSize.MaxWidth = 1000000f;
			ToolTipLabelAboveNoWrap.TextRenderer.AutoWrap = false;
			AddDropTarget(ToolTipLabelAboveNoWrap);

			_indicatorsBox = new SimpleBox<ShipIndicator>();
			_indicatorsBox.AnchorRect = AnchorPresets.Fill;
			_indicatorsBox.NineSlice.Flags = 0;
			_indicatorsBox.BlocksInput = false;
			RootWidget.AddChild(_indicatorsBox);

			MenuBar = new LayoutBox();
			MenuBar.AnchorRect = AnchorPresets.TopLeft;
			MenuBar.Location = new Vector2D(10f, 10f);
			MenuBar.Height = 24f;
			MenuBar.AutoSize.AutoWidthMode = AutoSizeMode.Strict;
			MenuBar.BlocksInput = false;
			MenuBar.NineSlice.Flags = 0;
			MenuBar.Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
			MenuBar.Children.WidgetPadding = new Vector2D(10f, 0f);
			MenuBar.ToolTipDisplay = ToolTipLabelBelow;
			MenuBar.RenderSettings.PerformanceMode = Halfling.Graphics.RenderTrees.RenderPerformanceMode.Fast;
			RootWidget.AddChild(MenuBar);
			// The menu bar, money label and speed bar are registered as indicator blockers. Other
			// widgets can be added through AddIndicatorBlocker.
			_indicatorBlockers.Add(MenuBar);

			var menuBtn = new Button();
			menuBtn.AutoSize.AutoWidthMode = AutoSizeMode.Strict;
			menuBtn.AutoSize.WidthPadding = 16f;
			menuBtn.Text = "Menu";
			menuBtn.ToolTips.Text = "Pause the game and display the menu.\n\n" +
				"Hotkey: Esc";
			menuBtn.Clicked += OnMenuButtonClicked;
			MenuBar.AddChild(menuBtn);

			var moneyLbl = new PlayerMoneyLabel(Game.PlayerState);
			moneyLbl.AnchorRect = AnchorPresets.TopRight;
			moneyLbl.Location = new Vector2D(-10f, 10f);
			moneyLbl.TextRenderer.FontSize = 32;
			moneyLbl.TextRenderer.HAlignment = HAlignment.Right;
			moneyLbl.TextRenderer.VAlignment = VAlignment.Top;
			moneyLbl.TextRenderer.AutoWrap = false;
			RootWidget.AddChild(moneyLbl);
			_indicatorBlockers.Add(moneyLbl);

			GlobalButtons = new LayoutBox();
			GlobalButtons.AnchorRect = AnchorPresets.BottomRight;
			GlobalButtons.Location = new Vector2D(-5f, -42f);
			GlobalButtons.AutoSize.AutoWidthMode = AutoSizeMode.Strict;
			GlobalButtons.AutoSize.AutoHeightMode = AutoSizeMode.Strict;
			GlobalButtons.AutoSize.Anchor = new Vector2D(1f, 1f);
			GlobalButtons.NineSlice.Flags = 0;
			GlobalButtons.Children.WidgetPadding = new Vector2D(2f, 2f);
			GlobalButtons.Children.LayoutAlgorithm = LayoutAlgorithms.TileBottomRightHorizontal;
			GlobalButtons.BlocksInput = false;
			RootWidget.AddChild(GlobalButtons);

			ShipGui = new ShipGui(Game, this);
			RootWidget.AddChild(ShipGui);

			TutorialGui = new TutorialGui(Game, this);
			TutorialGui.Location = new Vector2D(10f, 68f);
			RootWidget.AddChild(TutorialGui);

			var speedBar = new GameSpeedBar(Game, this);
			speedBar.AnchorRect = AnchorPresets.BottomRight;
			speedBar.Location = new Vector2D(-5f, -5f - speedBar.Height);
			speedBar.AutoSize.Anchor = new Vector2D(1f, 1f);
			RootWidget.AddChild(speedBar);
			_indicatorBlockers.Add(speedBar);

			_pausedLbl = new Label();
			_pausedLbl.Text = "PAUSED";
			_pausedLbl.AnchorRect = AnchorPresets.TopCenter;
			_pausedLbl.Y = 50f;
			_pausedLbl.TextRenderer.FontSize = 32;
			_pausedLbl.TextRenderer.Color = Color.White;
			_pausedLbl.TextRenderer.HAlignment = HAlignment.Center;
			_pausedLbl.TextRenderer.VAlignment = VAlignment.Top;
			_pausedLbl.TextRenderer.AutoWrap = false;
			_pausedLbl.TextRenderer.Clip = false;
			RootWidget.AddChild(_pausedLbl);

			// The window's drag-enter event is forwarded only while the game is active, and is
			// unhooked on deactivation.
			Game.Activating += OnGameActivating;
			Game.Deactivating += OnGameDeactivating;
			StateSelectionManager.WidgetSelected += OnSelectionStateSelected;
			StateSelectionManager.WidgetDeselected += OnSelectionStateDeselected;
		}

		/// <summary>
		/// Returns the state of the first selected widget. Returns null when nothing is selected or
		/// the widget has no registered state.
		/// </summary>
		public ISelectionState GetSelectionState()
		{
			if (StateSelectionManager.SelectedCount > 0)
				return GetSelectionState(StateSelectionManager[0]);
			return null;
		}

		public ISelectionState GetSelectionState(Widget widget)
		{
			if (widget == null)
				throw new ArgumentNullException(nameof(widget));
			SelectionStates.TryGetValue(widget, out var state);
			return state;
		}

		public void AddIndicatorBlocker(Widget widget)
		{
			_indicatorBlockers.Add(widget);
		}

		/// <summary>
		/// For each active blocker, builds a segment from the view center to the indicator. If the
		/// segment crosses the blocker's screen rect, the indicator moves to whichever crossing
		/// point is closer to the center. Later blockers test against the already-moved location.
		/// </summary>
		public void AdjustShipIndicatorLocation(ref Vector2D indicatorLoc, Vector2D viewCenter)
		{
			foreach (var blocker in _indicatorBlockers)
			{
				if (blocker.IsActive)
				{
					var intersect = blocker.ScreenRect.FindIntersection(new Segment(viewCenter, indicatorLoc));
					if (intersect != null)
						indicatorLoc = viewCenter.FindClosest(intersect.Value.Point1, intersect.Value.Point2);
				}
			}
		}

		public Rect GetScreenViewRect()
		{
			// Starts from the full screen rect, lets ShipGui shrink it by its panels, then
			// converts it to pixels.
			Rect viewRct = ScaledBoundsProvider.ScreenRect;
			ShipGui.AdjustViewingRect(ref viewRct);
			return TransformToPixels(viewRct);
		}

		public Rect GetWorldViewRect()
		{
			return Game.Viewport.TransformScreenShapeToWorld(GetScreenViewRect());
		}

		/// <summary>
		/// Places a label at the world point mapped to screen and then to UI space. It fades the
		/// color to transparent and tweens the offset at the same time over the given duration,
		/// then removes the label.
		/// </summary>
		public async void CreateFloatingText(string text, Vector2D worldPos, Color color, float duration, Vector2D offsetTween = default(Vector2D))
		{
			Label lbl = new Label();
			lbl.Text = text;
			lbl.Location = TransformToUI(Game.Viewport.TransformScreenPointFromWorld(worldPos));
			lbl.TextRenderer.HAlignment = HAlignment.Center;
			lbl.TextRenderer.VAlignment = VAlignment.Center;
			lbl.TextRenderer.AutoWrap = false;
			lbl.TextRenderer.Clip = false;
			lbl.TextRenderer.Color = color;
			lbl.TextRenderer.FontStyle = FontStyle.Bold;
			RootWidget.AddChild(lbl);
			await Task.WhenAll(
				lbl.Animator.TweenColorTo(Color.TransparentWhite, (Time)duration, Mathx.EaseIn),
				lbl.Animator.TweenOffsetTo(offsetTween, (Time)duration)
			);
			RootWidget.Children.Remove(lbl);
		}

		public async Task<bool> ValidateRepairDebt(int cost)
		{
			int money = Game.PlayerState.Money;
			// Asks only when the cost exceeds the money and the player is not already in debt.
			// Money 50 with cost 80 shows the dialog, while money -10 returns true straight away.
			// Otherwise the result is true only if the first option is chosen.
			if (cost > money && money >= 0)
			{
				var resp = await TwoButtonDialog.Show(
					$"Repairing your ship will cost <red>{cost.ToMoneyString()}</red> but you only have {money.ToMoneyString()}. " +
					"You can go into debt to repair, but while in debt you will not be able to buy any additions for your ship.",
					"Go Into Debt");
				return resp == TwoButtonDialog.DialogResponse.Option1;
			}
			return true;
		}

		public override void Draw()
		{
			// Indicators are refreshed before the base draw so they render at this frame's
			// positions.
			UpdateShipIndicators();
			base.Draw();
		}

		public void DrawHealthBarFor(Part part)
		{
			if (part == null)
				throw new ArgumentNullException(nameof(part));
			// Maps the part's rect to world space and then to screen space. The bar is centered 5
			// scaled units above the top edge's midpoint and is 48 by 10 units times
			// GlobalUIScale.
			var partRectWorld = part.Ship.TransformShapeToWorld((Rect)part.PhysicalRect);
			var partRectScreen = Game.Viewport.TransformScreenShapeFromWorld(partRectWorld);
			var center = new Vector2D(
				partRectScreen.X + partRectScreen.Width/2f,
				partRectScreen.Top);

			float damageFraction = part.DamageFraction;

			Rect barRect = Rect.CenteredOn(
				center - new Vector2D(0f, 5f*GlobalUIScale),
				new Vector2D(48f, 10f)*GlobalUIScale);
			Quad backing = new Quad(barRect, Color.Black);
			Rect healthRect = barRect
				.Inflate(-1f*GlobalUIScale, -1f*GlobalUIScale);
			healthRect.Width *= 1f - damageFraction;
			// The texture rect's width is the remaining health measured in blocks. For example,
			// MaxHealth 100 with 25 HP per block at damage 0.5 gives a width of 2.
			float partBlocksForHealth = part.Rules.MaxHealth /
			                            Rules.HealthBarHPPerBlock;
			var texture = new Rect(
				0f,
				0f,
				(1f - damageFraction)*partBlocksForHealth,
				1f)
				.Inflate(-0.05f, 0f);
			// Red rises and green falls as damage grows. Both channels reach 1 at damage 0.5, red
			// is 0 with no damage, and green is 0 at full damage.
			var healthColor = new Color(
				Mathx.InverseLerp(0f, 0.5f, damageFraction),
				Mathx.InverseLerp(1f, 0.5f, damageFraction),
				0f);
			Quad health = new Quad(healthRect, healthColor, texture);

			// Inside the pushed transform, the black backing is drawn with no material, then the
			// fill with the block sprite. The transform is restored when the using block ends.
			using (App.Graphics.PushTransform())
			{
				App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1f);
				App.Graphics.SetToMaterial(null);
				App.Graphics.Draw(ref backing);
				App.Graphics.SetToMaterial(Rules.HealthBarBlockSprite);
				App.Graphics.Draw(ref health);
			}
		}

		public async void PlayBuildErrorSound()
		{
			// Calls made while the previous error sound is still playing are ignored. The field is
			// cleared once the sound stops.
			if (_buildErrorSound != null)
				return;
			_buildErrorSound = App.Audio.Play(
				Rules.Build.ErrorSound, AudioGroups.Interface, false);
			await _buildErrorSound.UntilStopped();
			_buildErrorSound = null;
		}

		public override void Input()
		{
			_pausedLbl.WidgetActive = Game.Paused;

			base.Input();

			// With world mouse input off, the GUI counts as having reacted. Otherwise Reacted is
			// refreshed from the base value only when no mouse button is held or just released, so
			// during a press it keeps the value from before the press.
			if (!Inputs.WorldMouseInputEnabled)
			{
				Reacted = true;
			}
			else if (!App.Mouse.LeftButton && !App.Mouse.LeftButton.WasReleased &&
				!App.Mouse.RightButton && !App.Mouse.RightButton.WasReleased &&
				!App.Mouse.MiddleButton && !App.Mouse.MiddleButton.WasReleased)
			{
				Reacted = base.Reacted;
			}

			InputSelectionState();
			HandleHotkeys();

			// Passes this frame's hovered object to the tooltip source, then clears it.
			_gameObjectToolTipSource.UpdateGameObject(GameObjectForToolTip);
			GameObjectForToolTip = null;
		}

		void InputSelectionState()
		{
			bool wasWorldMouseEnabled = Inputs.WorldMouseInputEnabled;
			// If the GUI reacted, world mouse input is turned off while the selection state
			// handles input. It is restored afterwards so later code sees the original setting.
			if (Reacted)
				Inputs.WorldMouseInputEnabled = false;

			// The clear-selection input clears only when right-click deselect is enabled and the
			// current state allows clearing.
			if (Inputs.ClearSelectionState.WasPressed && Settings.RightClickDeselect)
			{
				var state = GetSelectionState();
				if (state?.ClearOnEscape ?? false)
					StateSelectionManager.ClearSelected();
			}

			var selState = GetSelectionState();
			if (selState != null)
				selState.Input();

			Inputs.WorldMouseInputEnabled = wasWorldMouseEnabled;
		}

		void HandleHotkeys()
		{
			// Escape first clears a clearable selection. Otherwise it closes open toolboxes, and
			// only if none were closed does it open the game menu.
			if (Inputs.Escape.WasPressed)
			{
				var state = GetSelectionState();
				if (state?.ClearOnEscape ?? false)
				{
					StateSelectionManager.ClearSelected();
				}
				else if (!ShipGui.CloseOpenToolboxes())
				{
					var menu = new GameMenu(Game);
					ShowingMenu?.Invoke(menu);
					App.Director.PushState(menu);
				}
			}
			// Saving and quick-saving are skipped while saving is blocked. Quick-load is not
			// gated.
			if (Inputs.SaveGame.WasPressed && !Game.IsGameSavingBlocked)
				Game.PromptToSave();
			if (Inputs.QuickSave.WasPressed && !Game.IsGameSavingBlocked)
				Game.QuickSave();
			if (Inputs.QuickLoad.WasPressed)
				Game.QuickLoad();

			// Toggles the whole HUD, including the indicators.
			if (Inputs.ToggleUI.WasPressed)
				RootWidget.WidgetActive = !RootWidget.WidgetActive;
		}

		void UpdateShipIndicators()
		{
			// Every existing indicator starts marked for removal. Each off-screen significant ship
			// found below gets its indicator created or updated and is unmarked. Whatever stays
			// marked is removed, so a ship that comes back on screen loses its indicator this
			// frame.
			foreach (var ship in _indicators.Keys)
				_toRemove.Add(ship);

			var indicatorsRect = _indicatorsBox.ScreenRect;
			var viewRect = Game.WorldViewRect;

			using (var ships = TempList<Ship>.Alloc())
			{
				Game.Ships.GetOffScreen(ships, s => s.IsSignificant);
				foreach (var ship in ships)
				{
					ShipIndicator indicator;
					if (!_indicators.TryGetValue(ship, out indicator))
					{
						indicator = new ShipIndicator(this, ship);
						_indicators.Add(ship, indicator);
						_indicatorsBox.AddChild(indicator);
						indicator.Update(indicatorsRect, viewRect);
					}
					else
					{
						indicator.Update(indicatorsRect, viewRect);
					}
					_toRemove.Remove(ship);
				}
			}

			foreach (var ship in _toRemove)
			{
				var indicator = _indicators[ship];
				_indicators.Remove(ship);
				_indicatorsBox.Children.Remove(indicator);
			}
			_toRemove.Clear();
		}

		/// <summary>
		/// Does the same as the last Escape case: it raises ShowingMenu, then pushes the menu
		/// state.
		/// </summary>
		void OnMenuButtonClicked(object sender, EventArgs e)
		{
			var menu = new GameMenu(Game);
			ShowingMenu?.Invoke(menu);
			App.Director.PushState(menu);
		}

		void OnSelectionStateSelected(object sender, WidgetEventArgs e)
		{
			// Only widgets with a registered state are notified. Others are ignored through the
			// null check.
			GetSelectionState(e.Widget)?.OnSelected();
		}

		void OnSelectionStateDeselected(object sender, WidgetEventArgs e)
		{
			GetSelectionState(e.Widget)?.OnDeselected();
		}

		void OnGameActivating(object sender, EventArgs e)
		{
			App.Window.DragEnter += OnDragEnter;
		}

		void OnGameDeactivating(object sender, EventArgs e)
		{
			App.Window.DragEnter -= OnDragEnter;
		}

		void OnDragEnter(object sender, DragEventArgs e)
		{
			DragEnter?.Invoke(this, e);
		}
	}
}
