/*
 * Builds the tutorial UI in three parts: a page button that pulses while its page is new, a modal
 * dialog that lists every tutorial page from the app rules, and an in-game scroll box that follows
 * which pages are visible. The scroll box hooks the game GUI's BeforeFrameInput event. Each time
 * that event fires, it refreshes every page's state from the game, adds a ToggledTutorialPage for
 * each newly visible page and removes the widgets of pages that stopped being visible. Both lists
 * share a SelectionManager per view that allows zero or one selected item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling;
using Halfling.Application;
using Halfling.Gui.Animation;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Selection;
using ZennoVik.Game.Gui;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Graphics.RenderTrees;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Pooling;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Tutorials
{
	class TutorialButton : SelectableButton
	{
		public TutorialPageRules Page { get; }

		/// <summary>
		/// Throws on a null page. All four button states use NoSides so only the tinted center
		/// sprite is drawn, and their text renderers share the same padding, left alignment and no
		/// wrapping. Width auto-sizes to the text while the height stays fixed at 28.
		/// </summary>
		public TutorialButton(TutorialPageRules page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			Page = page;

			Text = "> " + page.Title;
			SelectionController.EnableDeselect = true;

			StateNormalNineSlice.Flags = NineSliceFlags.NoSides;
			StateNormalNineSlice.CenterSprite.VertexColor = new Color(0.25f, 0.25f, 0.25f, 0.5f);

			StateHighlightedNineSlice.Flags = NineSliceFlags.NoSides;
			StateHighlightedNineSlice.CenterSprite.VertexColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

			StatePressedNineSlice.Flags = NineSliceFlags.NoSides;
			StatePressedNineSlice.CenterSprite.VertexColor = new Color(0.5f, 0.5f, 0.5f, 0.75f);

			StateDisabledNineSlice.Flags = NineSliceFlags.NoSides;
			StateDisabledNineSlice.CenterSprite.VertexColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);

			AutoSize.AutoWidthMode = AutoSizeMode.Full;
			StateNormalTextRenderer.Padding = new Borders(5.0f, 0.0f, 10.0f, 0.0f);
			StateNormalTextRenderer.HAlignment = HAlignment.Left;
			StateNormalTextRenderer.AutoWrap = false;

			StateHighlightedTextRenderer.Padding = new Borders(5.0f, 0.0f, 10.0f, 0.0f);
			StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
			StateHighlightedTextRenderer.AutoWrap = false;

			StatePressedTextRenderer.Padding = new Borders(5.0f, 0.0f, 10.0f, 0.0f);
			StatePressedTextRenderer.HAlignment = HAlignment.Left;
			StatePressedTextRenderer.AutoWrap = false;

			StateDisabledTextRenderer.Padding = new Borders(5.0f, 0.0f, 10.0f, 0.0f);
			StateDisabledTextRenderer.HAlignment = HAlignment.Left;
			StateDisabledTextRenderer.AutoWrap = false;

			Height = 28.0f;

			RenderSettings.PerformanceMode = RenderPerformanceMode.Medium;
			BeforeFrameDraw += OnBeforeDraw;
		}
		/// <summary>
		/// Runs before each frame draw, so the tint tracks the page state without any other call.
		/// </summary>
		private void OnBeforeDraw(object sender, EventArgs e)
		{
			// Pulses only unselected pages that are NotSeen or Available. The color scale blends
			// from white toward (3, 2, 1), so red is boosted most; if Lerp is linear, a wave of
			// 0.5 gives (2, 1.5, 1).
			if (!IsSelected && (Page.State == TutorialPageState.NotSeen || Page.State == TutorialPageState.Available))
			{
				//Add in a little extra effect...
				float wave = Mathx.Wave((float)((Clock)App.Clock).Time, 1.0f);
				RenderSettings.ColorScale = Color.Lerp(Color.White, new Color(3.0f, 2.0f, 1.0f), wave);
			}
			else
				RenderSettings.ColorScale = Color.White;
		}
	}

	class TutorialsDialog : DialogBase
	{
		private const int DEFAULT_WIDTH = 500;
		private const int DEFAULT_HEIGHT = 600;

		private readonly WindowBox _window;

		/// <summary>
		/// The window starts at 500 by 600, and that size is also its minimum, so it can grow but
		/// never shrink below the default. The tilde key closes it, and one page widget is added
		/// for every tutorial page in the app rules, whatever its state.
		/// </summary>
		public TutorialsDialog()
		{
			_window = new WindowBox();
			_window.Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT);
			_window.TitleText = "How to Play";
			_window.CloseButton.Hotkey = App.Keyboard.CreateHotkey(ViKey.TildeBacktick);
			_window.CloseButton.Clicked += OnCloseClicked;
			_window.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
			_window.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
			_window.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			_window.Children.WidgetPadding = new Vector2D(5, 5);
			_window.Children.BorderPadding = new Borders(5);
			_window.ResizeController.MinSize = _window.Size;
			AddChild(_window);

			//Add all of the tutorials
			var selectionManager = new SelectionManager();
			selectionManager.MinSelected = 0;
			selectionManager.MaxSelected = 1;
			foreach (var page in ZennoVikApp.Rules.Game.Tutorials.TutorialPages)
			{
				var button = new ToggledTutorialPage(page, selectionManager, false);
				_window.AddChild(button);
			}
		}
		protected override void Pushed()
		{
			base.Pushed();

			// Centers the window each time the dialog is pushed: with a 1920 by 1080 screen, (960,
			// 540) minus (250, 300) places it at (710, 240).
			_window.Location = (ScaledBoundsProvider.ScreenRect.Center - _window.Size / 2.0f);
		}

		private void OnCloseClicked(object sender, EventArgs e)
		{
			App.Director.PopState(this);
		}
	}

	class TutorialGui : ScrollBox
	{
		private readonly GameRoot _game;

		public TutorialRules Rules { get { return _game.Rules.Tutorials; } }
		/// <summary>
		/// Gives the page of the first selected item, or null when nothing is selected.
		/// </summary>
		public TutorialPageRules TutorialPageOpened { get { return ((TutorialButton)_selectionManager.FirstOrDefault())?.Page; } }

		/// <summary>
		/// Maps each page to its widget, so a page gets at most one widget and that widget can be
		/// found again for removal.
		/// </summary>
		private readonly Dictionary<TutorialPageRules, ToggledTutorialPage> _pages = new Dictionary<TutorialPageRules, ToggledTutorialPage>();
		private readonly SelectionManager _selectionManager = new SelectionManager() { MinSelected = 0, MaxSelected = 1 };

		/// <summary>
		/// Both arguments must be non-null. The box sizes itself within the ship GUI's tutorial
		/// bounds and does not block input, and the title is docked at the top rather than added to
		/// the page list.
		/// </summary>
		public TutorialGui(GameRoot game, GameGui gameGui)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));
			if (gameGui == null)
				throw new ArgumentNullException(nameof(gameGui));

			_game = game;

			Name = "TutorialGui";
			NineSlice.Flags = NineSliceFlags.None;
			Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			Children.WidgetPadding = new Vector2D(5, 5);
			AutoSize.AutoWidthMode = AutoSizeMode.Full;
			AutoSize.AutoHeightMode = AutoSizeMode.Full;
			AutoSize.Bounds = gameGui.ShipGui.TutorialBoundsProvider;
			BlocksInput = false;

			RenderSettings.PerformanceMode = RenderPerformanceMode.MostPerformance;
			ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
			ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
			DockedChildren.ClipChildren = false;

			//Add the title
			var title = new Label()
			{
				DockMode = DockMode.Top,
				Text = "How to Play:",
			};
			title.TextRenderer.FontSize = 20;
			title.TextRenderer.FontStyle = FontStyle.Bold;
			title.TextRenderer.HAlignment = HAlignment.Left;
			title.TextRenderer.Padding = new Borders(0, 0, 0, 10);
			title.TextRenderer.AutoWrap = false;
			title.TextRenderer.Clip = false;
			title.AutoSize.AutoWidthMode = AutoSizeMode.NeverShrink;
			title.AutoSize.AutoHeightMode = AutoSizeMode.Full;
			DockedChildren.Insert(0, title);

			//Over the ship indicator
			gameGui.AddIndicatorBlocker(this);

			//Add the listener as it will mostly write to the UI itself.
			gameGui.BeforeFrameInput += OnUpdatingUIState;
		}

		private void OnUpdatingUIState(object sender, EventArgs e)
		{
			// When tutorials are turned off, the box is hidden and the sync is skipped; widgets
			// already in _pages are kept.
			if (!Settings.ShowTutorials)
			{
				//Totally hide the UI regardless
				WidgetActive = false;
				return;
			}

			//Create all of the tutorial pages that are shown and remove the ones that no longer are.
			foreach (var page in Rules.TutorialPages)
			{
				// UpdateState runs first so that IsVisible reflects the current game before it is
				// tested.
				page.UpdateState(_game);
				if (page.IsVisible && !_pages.ContainsKey(page))
				{
					var button = new ToggledTutorialPage(page, _selectionManager, true);
					AddChild(button);
					_pages.Add(page, button);
				}
			}

			//Remove the pages that are no longer shown
			using (var toRemove = TempList<TutorialPageRules>.Alloc())
			{
				// Pages to remove are gathered into a temporary list first, because removing from
				// _pages while enumerating its Keys would throw.
				foreach (var page in _pages.Keys)
				{
					if (!page.IsVisible)
						toRemove.Add(page);
				}
				foreach (var page in toRemove)
				{
					Children.Remove(_pages[page]);
					_pages.Remove(page);
				}
			}

			// The box is hidden while it has no children and shows again on a later call once a
			// page becomes visible.
			WidgetActive = Children.Count > 0;
		}
	}
}
