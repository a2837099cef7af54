/*
 * Builds and drives the ship build-mode GUI. It has a two-button mode switch (edit the live ship
 * or edit its blueprints), a docked bottom window with part and door buttons grouped into tabs,
 * undo/redo plus blueprint shift, rotate and file menus, a construct button, crew-hire controls,
 * rotate/trash buttons and power/crew stat bars. Activation subscribes OnUpdatingUIState to
 * BeforeFrameInput. From then on it re-evaluates button states, decides whether the toolbox must
 * close, simulates construction cost in blueprint mode, and polls the undo, redo and mode-toggle
 * hotkeys. Ship edits follow one pattern: allocate a ShipUpdateInfo, fill it, register it in the
 * ship's history, apply it, then refresh blueprint validity. The mode selection shared through
 * _modeSelectionManager decides IsEditingBlueprints, and that in turn gates the blueprint-only
 * widgets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling;
using Halfling.Collections;
using Halfling.Game;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Animation;
using Halfling.Gui.Components.Animation;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Dialogs;
using Halfling.Gui.Layout;
using Halfling.Gui.Triggers.TweenTriggers;
using Halfling.Input;
using Halfling.Timing;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.Gui
{
	/// <summary>
	/// Fills its parent and lets input pass through to the game world. It starts hidden, and
	/// activating it sets up the build session. It passes itself to every build selection state it
	/// creates, as their IBuildModeProvider.
	/// </summary>
	internal class BuildToolbox : LayoutBox, IBuildModeProvider
	{
		/// <summary>
		/// Used as-is for a blueprint-only step. For a step with physical changes,
		/// OnUpdatingUIState puts it after the step's cost string.
		/// </summary>
		private const string UNDO_TOOLTIP = "Undoes the last change made to the selected ship.\n\nHotkey: Ctrl-Z";
		/// <summary>
		/// The redo counterpart of UNDO_TOOLTIP. The Ctrl-Y it names is polled as Inputs.Redo in
		/// OnUpdatingUIState.
		/// </summary>
		private const string REDO_TOOLTIP = "Redoes the last change made to the selected ship.\n\nHotkey: Ctrl-Y";

		/// <summary>
		/// Shared style template passed as the second constructor argument to the grab, remove,
		/// part and door buttons. In the normal, pressed and disabled states,
		/// ~NineSliceFlags.Center draws every border piece except the centre. The highlighted state
		/// adds a translucent dark-grey centre. Every state draws its text bottom-left at size 13
		/// with wrapping, so part names sit under the icon.
		/// </summary>
		private static readonly ImageListItem BLACK_IMAGE_LIST_ITEM = new ImageListItem
		                                                              {
			                                                              ImageRectController =
			                                                              {
				                                                              InnerRectMode = InnerRectMode.Fit
			                                                              },
			                                                              ImageSprite =
			                                                              {
				                                                              ScaleMode = SpriteScaleMode.Fit
			                                                              },
			                                                              StateNormalNineSlice =
			                                                              {
				                                                              Flags = ~NineSliceFlags.Center
			                                                              },
			                                                              StateHighlightedNineSlice =
			                                                              {
				                                                              Flags = NineSliceFlags.AllParts,
				                                                              CenterSprite = {VertexColor = new Color(0.2f, 0.2f, 0.2f, 0.5f)}
			                                                              },
			                                                              StatePressedNineSlice =
			                                                              {
				                                                              Flags = ~NineSliceFlags.Center
			                                                              },
			                                                              StateDisabledNineSlice =
			                                                              {
				                                                              Flags = ~NineSliceFlags.Center
			                                                              },
			                                                              StateNormalTextRenderer =
			                                                              {
				                                                              HAlignment = HAlignment.Left,
				                                                              VAlignment = VAlignment.Bottom,
				                                                              AutoWrap = true,
				                                                              FontSize = 13,
				                                                              Padding = new Borders(1)
			                                                              },
			                                                              StateHighlightedTextRenderer =
			                                                              {
				                                                              HAlignment = HAlignment.Left,
				                                                              VAlignment = VAlignment.Bottom,
				                                                              AutoWrap = true,
				                                                              FontSize = 13,
				                                                              Padding = new Borders(1)
			                                                              },
			                                                              StatePressedTextRenderer =
			                                                              {
				                                                              HAlignment = HAlignment.Left,
				                                                              VAlignment = VAlignment.Bottom,
				                                                              AutoWrap = true,
				                                                              FontSize = 13,
				                                                              Padding = new Borders(1)
			                                                              },
			                                                              StateDisabledTextRenderer =
			                                                              {
				                                                              HAlignment = HAlignment.Left,
				                                                              VAlignment = VAlignment.Bottom,
				                                                              AutoWrap = true,
				                                                              FontSize = 13,
				                                                              Padding = new Borders(1)
			                                                              }
		                                                              };

		/// <summary>
		/// Style template for the group tab buttons that AddPartGroup creates. Its borders behave
		/// like BLACK_IMAGE_LIST_ITEM's, but the text is centred. The static constructor adds its
		/// selected-state look.
		/// </summary>
		private static readonly ListItem BLACK_TAB = new ListItem
		                                             {
			                                             StateNormalNineSlice =
			                                             {
				                                             Flags = ~NineSliceFlags.Center
			                                             },
			                                             StateHighlightedNineSlice =
			                                             {
				                                             Flags = NineSliceFlags.AllParts,
				                                             CenterSprite = {VertexColor = new Color(0.2f, 0.2f, 0.2f, 0.5f)}
			                                             },
			                                             StatePressedNineSlice =
			                                             {
				                                             Flags = ~NineSliceFlags.Center
			                                             },
			                                             StateDisabledNineSlice =
			                                             {
				                                             Flags = ~NineSliceFlags.Center
			                                             },
			                                             StateNormalTextRenderer = {HAlignment = HAlignment.Center},
			                                             StateHighlightedTextRenderer = {HAlignment = HAlignment.Center},
			                                             StatePressedTextRenderer = {HAlignment = HAlignment.Center},
			                                             StateDisabledTextRenderer = {HAlignment = HAlignment.Center}
		                                             };

		/// <summary>
		/// Runs after the static field initializers, so BLACK_TAB already exists here.
		/// </summary>
		static BuildToolbox()
		{
			// The selected tab starts from the pressed look and then drops its bottom edge,
			// keeping only the left, top and right borders.
			BLACK_TAB.SelectedNineSlice.CopySettingsFrom(BLACK_TAB.StatePressedNineSlice);
			BLACK_TAB.SelectedNineSlice.Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Right;
		}

		// Provided dependencies
		private readonly GameRoot _game;

		// Controls
		private readonly LayoutBox _modeToggleBox;
		/// <summary>
		/// Left half of the mode switch. Its controller can neither select nor deselect by click,
		/// so only code selects it: OnEditShipModeClicked after its checks, and the places that set
		/// IsSelected directly.
		/// </summary>
		private readonly ImageListItem _editShipMode;
		/// <summary>
		/// Right half of the mode switch. Its selection state is IsEditingBlueprints, and its
		/// ComponentToggles turn the blueprint-only widgets on and off.
		/// </summary>
		private readonly ImageListItem _editBlueprintsMode;
		private readonly WindowBox _windowBox;
		/// <summary>
		/// Not readonly because AddMenus assigns these, not the constructor directly.
		/// </summary>
		private Button _undoBtn, _redoBtn;
		private MenuItem _discardBtn, _clearBtn;
		private readonly Button _constructBtn;
		private readonly Label _insufficientFundsLbl;
		private readonly Label _hudInfoLbl;
		/// <summary>
		/// Assigned in AddConfigOptions. Its selected and enabled state decides whether
		/// GetConstructionConfiguration adds HireCrew.
		/// </summary>
		private ToggleButton _hireCrewToggle;
		/// <summary>
		/// Its value is the crew count handed to construction. OnBlueprintModeUpdatingUIState sets
		/// its maximum each frame to the number of open beds.
		/// </summary>
		private ScrollBar _numCrewScrollBar;
		private readonly ShipStatBar _powerStatBar, _crewStatBar;

		// Implicit provided dependencies
		public BuildGuiRules Rules { get { return _game.Rules.GameGui.Build; } }
		/// <summary>
		/// Set to the docked window. AdjustViewingRect uses its top edge to shrink the camera view.
		/// </summary>
		public Widget PrimaryWidget { get; }

		// State
		private readonly SelectionManager _modeSelectionManager = new SelectionManager {MinSelected = 0};
		/// <summary>
		/// Start time of the last insufficient-funds flash. Until FlashInsufficientFunds runs,
		/// Time.MinValue makes the elapsed time enormous.
		/// </summary>
		private Time _flashingNoFundsSince = Time.MinValue;
		/// <summary>
		/// The grab tool. OnUpdatingUIState reselects it whenever no build tool is selected.
		/// </summary>
		private ListItem _defaultTool;
		/// <summary>
		/// Pause state captured when blueprint editing auto-paused the game. It is restored on
		/// leaving blueprint mode.
		/// </summary>
		private bool _wasPaused;
		/// <summary>
		/// Multicast refresher built up during construction: one entry per part or door button for
		/// affordability, plus one for the save item's enabled state. It runs at the end of every
		/// OnUpdatingUIState.
		/// </summary>
		private Action _updatingUIState;

		public bool IsEditingBlueprints { get { return _editBlueprintsMode.IsSelected; } }

		/// <summary>
		/// The mode switch is not added under this widget. It goes back through modeToggleWidget so
		/// the caller can place it, while this class still shows and hides it.
		/// </summary>
		public BuildToolbox(GameRoot game, GameGui gameGui, out Widget modeToggleWidget)
		{
			if(game == null)
				throw new ArgumentNullException("game");

			_game = game;

			// Fill anchoring, no frame and no input blocking let clicks fall through to the ship
			// view outside the child panels.
			AnchorRect = AnchorPresets.Fill;
			NineSlice.Flags = 0;
			BlocksInput = false;
			WidgetActive = false;

			// Fade and slide for show and hide. At activation weight 0 the toolbox is fully
			// transparent and 50 units lower. At weight 1 neither influencer has any effect. Both
			// transitions take 0.1.
			Triggers.Add(new WidgetActiveTweenTrigger((widget, weightFunc) =>
			{
				widget.Animator.AddActiveInfluencer(new ColorInfluencer(Color.TransparentWhite, () => 1 - weightFunc(), true));
				widget.Animator.AddActiveInfluencer(new OffsetInfluencer(new Vector2D(0, 50), () => 1 - weightFunc(), true));
			}) { InTime = 0.1f, OutTime = 0.1f });

			ToolTipDisplay = gameGui.ToolTipLabelAbove;

			// A 98×50 container for the two half-width mode buttons. OnActivated and OnDeactivated
			// toggle WidgetActive on it, since it lives outside this widget's hierarchy.
			_modeToggleBox = new LayoutBox
			                 {
				                 NineSlice = {Flags = 0},
				                 Size = new Vector2D(98, 50),
				                 WidgetActive = false
			                 };
			gameGui.AddIndicatorBlocker(_modeToggleBox);
			modeToggleWidget = _modeToggleBox;

			// Right half (x 50–100%) of the switch. EnableDeselect lets a second click leave
			// blueprint mode. It shares _modeSelectionManager with the edit-ship button.
			_editBlueprintsMode = new ImageListItem(Rules.EditBlueprintsToolIcon)
			                      {
				                      PercentileRect = new Rect(50, 0, 50, 100),
				                      StateNormalNineSlice = {Flags = NineSliceFlags.Right | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                      StateHighlightedNineSlice = {Flags = NineSliceFlags.Right | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                      StatePressedNineSlice = {Flags = NineSliceFlags.Right | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                      StateDisabledNineSlice = {Flags = NineSliceFlags.Right | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                      ImageRectController = {InnerRectMode = InnerRectMode.Fit},
				                      ImageSprite = {ScaleMode = SpriteScaleMode.StretchFit},
				                      SelectionController = {EnableDeselect = true, SelectionManager = _modeSelectionManager},
				                      ToolTips = {Text = "Edit Blueprints\n\nShift-B to toggle."}
			                      };
			// Entering blueprint mode can auto-pause and shows the blueprint overlay. Leaving
			// restores the pause state and hides the overlay.
			_editBlueprintsMode.Selected += OnBlueprintEditingActivated;
			_editBlueprintsMode.Deselected += OnBlueprintEditingDeactivated;
			// Slides in from 49 units to the left, half the 98-unit box, so it appears to come out
			// from behind the edit-ship half. OutTime 0 hides it at once.
			_editBlueprintsMode.Triggers.Add(new WidgetActiveTweenTrigger((widget, weightFunc) =>
			{
				widget.Animator.AddActiveInfluencer(new ColorInfluencer(Color.TransparentWhite, () => 1 - weightFunc(), true));
				widget.Animator.AddActiveInfluencer(new OffsetInfluencer(new Vector2D(-49, 0), () => 1 - weightFunc(), true));
			}) {InTime = 0.1f, OutTime = 0});
			_modeToggleBox.AddChild(_editBlueprintsMode);

			// Left half (x 0–50%) of the switch. A click goes to OnEditShipModeClicked instead of
			// selecting directly, so confirmation and repair dialogs can run first.
			_editShipMode = new ImageListItem(Rules.EditShipToolIcon)
			                {
				                PercentileRect = new Rect(0, 0, 50, 100),
				                StateNormalNineSlice = {Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                StateHighlightedNineSlice = {Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                StatePressedNineSlice = {Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                StateDisabledNineSlice = {Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Bottom | NineSliceFlags.Center},
				                ImageRectController = {InnerRectMode = InnerRectMode.Fit},
				                ImageSprite = {ScaleMode = SpriteScaleMode.StretchFit},
				                SelectionController = {EnableSelect = false, EnableDeselect = false, SelectionManager = _modeSelectionManager},
				                ToolTips = {Text = "Edit Ship\n\nShift-B to toggle."}
			                };
			_editShipMode.Clicked += OnEditShipModeClicked;
			_modeToggleBox.AddChild(_editShipMode);

			// Bottom-docked window that grows in height only, anchored to its bottom edge.
			// Resizing, dragging, raising and auto-close are all off, so it stays fixed until
			// OnCloseClicked deactivates the whole toolbox.
			_windowBox = new WindowBox
			             {
				             DockMode = DockMode.Bottom,
				             TitleText = "Design & Build",
				             NineSlice = {Borders = new Borders(1f), CenterSprite = {VertexColor = new Color(0, 0, 0, 0.6f)}, Flags = NineSliceFlags.Top | NineSliceFlags.Center},
				             TitleBox = {Height = 24, NineSlice = {CenterSprite = {VertexColor = new Color(0.3f, 0.3f, 0.3f, 0.6f)}}},
				             AutoSize = {AutoHeightMode = AutoSizeMode.GrowOnly, Anchor = new Vector2D(0, 1)},
				             ResizeController = {ComponentActive = false},
				             DragController = {ComponentActive = false},
				             DockedChildren =
				             {
					             BorderPadding = new Borders(0, 0, 0, 10),
					             WidgetPadding = new Vector2D(10, 10)
				             },
				             ScrollBarController =
				             {
					             ShowVertical = ScrollBarShowMode.Hide,
					             ShowHorizontal = ScrollBarShowMode.Hide
				             },
				             RaiseController = {ComponentActive = false},
				             AutoClose = false
			             };
			// The close button and the BuildClose hotkey only deactivate the toolbox. The
			// Deactivated handler does the teardown.
			_windowBox.CloseButton.Clicked += OnCloseClicked;
			_windowBox.CloseButton.Hotkey = Inputs.BuildClose;
			DockedChildren.Add(_windowBox);
			gameGui.AddIndicatorBlocker(_windowBox);
			PrimaryWidget = _windowBox;

			// The title bar holds undo, redo, the blueprint shift and rotate buttons, and the
			// "..." menu.
			AddMenus(_windowBox.TitleBox);

			// A 60-unit strip anchored to the bottom of the toolbox. It lays out the rotate and
			// trash buttons centred at the bottom and docks the insufficient-funds label over the
			// strip.
			LayoutBox configBox = new LayoutBox
			                      {
				                      AnchorRect = AnchorPresets.BottomStretch,
				                      Top = -60,
				                      NineSlice = {Flags = 0},
				                      BlocksInput = false,
				                      Children =
				                      {
					                      LayoutAlgorithm = LayoutAlgorithms.CenterBottom,
					                      BorderPadding = new Borders(0, 0, 0, 10),
					                      WidgetPadding = new Vector2D(10, 10),
					                      ClipChildren = false
				                      },
				                      DockedChildren = {ClipChildren = false, CullChildren = false}
			                      };
			AddChild(configBox);

			// The zero-height label relies on unclipped, bottom-aligned text to show its warning.
			// The live and blueprint updates switch between blinking and pulsing it.
			_insufficientFundsLbl = new Label
			                        {
				                        DockMode = DockMode.Fill,
				                        Height = 0,
				                        Text = "INSUFFICIENT FUNDS",
				                        TextRenderer =
				                        {
					                        Color = Color.Red,
					                        FontSize = 24,
					                        HAlignment = HAlignment.Center,
					                        VAlignment = VAlignment.Bottom,
					                        AutoWrap = false,
					                        Clip = false,
					                        Padding = new Borders(0, 0, 0, 5f)
				                        }
			                        };
			// Pulses the label's colour towards a 35%-alpha white, weighted by Mathx.Wave of the
			// clock. This only takes effect while Animator.ComponentActive is on, which blueprint
			// mode sets and live mode clears.
			_insufficientFundsLbl.Animator.AddActiveInfluencer(new ColorInfluencer(new Color(1f, 1f, 1f, 0.35f),
			                                                                       () => Mathx.Wave((float)App.Clock.Time, 1.5f),
			                                                                       false));
			configBox.DockedChildren.Add(_insufficientFundsLbl);

			// Right-edge column that auto-grows leftward and stacks the stat bars and HUD text
			// from the bottom up. Its tooltips show to the right.
			LayoutBox rightConfigBox = new LayoutBox
			                           {
				                           AnchorRect = AnchorPresets.RightStretch,
				                           AutoSize = {AutoWidthMode = AutoSizeMode.GrowOnly, Anchor = new Vector2D(1f, 0)},
				                           NineSlice = {Flags = 0},
				                           BlocksInput = false,
				                           Children =
				                           {
					                           LayoutAlgorithm = LayoutAlgorithms.StretchBottomToTop,
					                           BorderPadding = new Borders(10f),
					                           WidgetPadding = new Vector2D(10, 10),
					                           ClipChildren = false,
					                           CullChildren = false
				                           },
				                           DockedChildren =
				                           {
					                           ClipChildren = false,
					                           CullChildren = false
				                           },
				                           ToolTipDisplay = gameGui.ToolTipLabelRight
			                           };
			AddChild(rightConfigBox);

			// Power and crew bars are refreshed every frame from the blueprint stats in
			// OnUpdatingUIState.
			_powerStatBar = new ShipStatBar("Power", Rules.PowerStatSprite);
			rightConfigBox.AddChild(_powerStatBar);
			gameGui.AddIndicatorBlocker(_powerStatBar);

			_crewStatBar = new ShipStatBar("Crew", Rules.CrewStatSprite);
			rightConfigBox.AddChild(_crewStatBar);
			gameGui.AddIndicatorBlocker(_crewStatBar);

			// Shows the HudInfo of the current build selection state, or empty text when the state
			// provides none.
			_hudInfoLbl = new Label {TextRenderer = {HAlignment = HAlignment.Right, VAlignment = VAlignment.Bottom, AutoWrap = false, Clip = false, XmlFormatting = true}};
			rightConfigBox.AddChild(_hudInfoLbl);

			AddRotators(configBox, gameGui);
			AddTrashcan(configBox, gameGui);

			// Fixed-width column in the window for the grab and remove tools.
			LayoutBox partBox = new LayoutBox
			                    {
				                    DockMode = DockMode.Left,
				                    Width = 60,
				                    NineSlice = {Flags = 0},
				                    Children =
				                    {
					                    LayoutAlgorithm = LayoutAlgorithms.TileTopLeftVertical,
					                    BorderPadding = new Borders(10, 0, 0, 10),
					                    WidgetPadding = new Vector2D(10, 10)
				                    }
			                    };
			_windowBox.DockedChildren.Add(partBox);
			AddGrabPartButton(partBox, gameGui);
			AddRemovePartButton(partBox, gameGui);

			// Default home for parts and doors that have no EditorGroup. GetPartGroup returns this
			// box when the group name is null.
			LayoutBox buttonBox = new LayoutBox
			                      {
				                      DockMode = DockMode.Left,
				                      AutoSize = {AutoWidthMode = AutoSizeMode.GrowOnly},
				                      NineSlice = {Flags = NineSliceFlags.Left | NineSliceFlags.Right},
				                      Children =
				                      {
					                      LayoutAlgorithm = new LayoutTileAlgorithm(LayoutTileAlgorithm.LayoutDirection.TopToBottom, true, 2),
					                      BorderPadding = new Borders(10, 0, 10, 10),
					                      WidgetPadding = new Vector2D(10, 10)
				                      }
			                      };
			_windowBox.DockedChildren.Add(buttonBox);

			// Right-docked column holding the construct button.
			LayoutBox groupBox = new LayoutBox
			                     {
				                     DockMode = DockMode.Right,
				                     Width = 160,
				                     NineSlice = {Flags = 0},
				                     Children =
				                     {
					                     LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom,
					                     BorderPadding = new Borders(0, 0, 10f, 10f)
				                     }
			                     };
			_windowBox.DockedChildren.Add(groupBox);

			// Text and both tooltip texts start empty or fixed. OnBlueprintModeUpdatingUIState
			// rewrites them with the simulated cost and the reason it is disabled.
			_constructBtn = new Button
			                {
				                Height = 75,
				                Text = "MAKE IT SO",
				                Hotkey = Inputs.Construct,
				                ToolTips = {Text = "", InputDisabledText = ""},
				                ToolTipDisplay = gameGui.ToolTipLabelAboveNoWrap,
				                StateNormalTextRenderer = {FontStyle = System.Drawing.FontStyle.Bold, XmlFormatting = true},
				                StateHighlightedTextRenderer = {FontStyle = System.Drawing.FontStyle.Bold, XmlFormatting = true},
				                StatePressedTextRenderer = {FontStyle = System.Drawing.FontStyle.Bold, XmlFormatting = true},
				                StateDisabledTextRenderer = {FontStyle = System.Drawing.FontStyle.Bold, XmlFormatting = true}
			                };
			_constructBtn.Clicked += OnConstructClicked;
			// Building the bill of sale only when the tooltip is about to show avoids building a
			// receipt every frame. This handler reruns the blueprint update with updateTooltips
			// set.
			_constructBtn.ToolTips.AboutToBeDisplayed += OnConstructTooltipsDisplaying;
			// Ties the construct button's activity to the blueprint-mode selection, so it only
			// appears while blueprints are being edited.
			_editBlueprintsMode.ComponentToggles[_constructBtn] = new SelectionStateToggle(_editBlueprintsMode.SelectionController, true);
			groupBox.AddChild(_constructBtn);

			// Holds the crew-hire toggle and slider. Like the construct button, it is toggled by
			// blueprint-mode selection.
			LayoutBox actionBox = new LayoutBox
			                      {
				                      DockMode = DockMode.Right,
				                      Width = 200,
				                      NineSlice = {Flags = 0},
				                      Children =
				                      {
					                      LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom,
					                      BorderPadding = new Borders(0, 0, 0, 10),
					                      WidgetPadding = new Vector2D(4, 4)
				                      }
			                      };
			_editBlueprintsMode.ComponentToggles[actionBox] = new SelectionStateToggle(_editBlueprintsMode.SelectionController, true);
			_windowBox.DockedChildren.Add(actionBox);
			AddConfigOptions(actionBox, gameGui);

			// Strip of group tabs. Each new group adds one tab here through AddPartGroup.
			ListBox partGroupsBox = new ListBox
			                        {
				                        DockMode = DockMode.Fill,
				                        AutoSize = {AutoHeightMode = AutoSizeMode.GrowOnly},
				                        NineSlice = {Flags = 0},
				                        Children =
				                        {
					                        LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap,
					                        WidgetPadding = new Vector2D(2, 2)
				                        },
				                        ScrollBarController =
				                        {
					                        ShowHorizontal = ScrollBarShowMode.Hide,
					                        ShowVertical = ScrollBarShowMode.Hide
				                        }
			                        };
			_windowBox.DockedChildren.Add(partGroupsBox);

			// One scroll box per distinct EditorGroup, so parts and doors that share a group name
			// end up under the same tab. For example, two parts in "Weapons" and one door in
			// "Hull" give two tabs.
			Dictionary<string, ScrollBox> partGroups = new Dictionary<string, ScrollBox>();
			// Non-buildable parts and doors get no button.
			foreach(PartRules partDef in ShipRules.Player.Parts)
			{
				if(!partDef.IsBuildable)
					continue;

				AddPartButton(partDef, GetPartGroup(partGroups, buttonBox, partDef.EditorGroup, _windowBox, partGroupsBox), gameGui);
			}
			foreach(DoorRules doorDef in ShipRules.Player.Doors)
			{
				if(!doorDef.IsBuildable)
					continue;

				AddDoorButton(doorDef, GetPartGroup(partGroups, buttonBox, doorDef.EditorGroup, _windowBox, partGroupsBox), gameGui);
			}
			// Opens the first group tab so its parts box is visible. This needs at least one
			// grouped part or door, since Children[0] is indexed unconditionally.
			partGroupsBox.Children[0].IsSelected = true;

			// Activation and deactivation add and remove the per-frame update and the overlays.
			Activated += OnActivated;
			Deactivated += OnDeactivated;
		}

		/// <summary>
		/// Moves the view's bottom up to the window's top edge, so camera framing ignores the area
		/// the toolbox covers.
		/// </summary>
		public void AdjustViewingRect(ref Rect viewRect) { viewRect.Bottom = PrimaryWidget.ScreenRect.Top; }

		/// <summary>
		/// True when the live ship may not be edited: the player is in debt, the physical ship
		/// differs from its blueprints, destroyed parts need rebuilding, or construction is not
		/// legal right now. Reads the single selected ship without a null check, so a ship must be
		/// selected.
		/// </summary>
		public bool RequiresBlueprintsMode()
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			return _game.PlayerState.Money < 0
			       || !ship.PhysicalMatchesBlueprints
			       || ship.NeedsRebuild
			       || !ship.IsConstructionLegal;
		}

		/// <summary>
		/// The (bool) value of the PreferBlueprints input inverts the setting. With
		/// PreferBlueprintMode true and the input false, true != false is true, so blueprint mode
		/// is desired. Uncommitted blueprint changes, where construction differs from a rebuild,
		/// also make it desired.
		/// </summary>
		public bool DesiresBlueprintsMode()
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			return Settings.PreferBlueprintMode != (bool)Inputs.PreferBlueprints
			       || !ship.ConstructionEqualsRebuild();
		}

		/// <summary>
		/// Starts the blink that OnLiveModeUpdatingUIState times from this moment. DoHistoryStep
		/// calls it when a step costs more than the player has.
		/// </summary>
		public void FlashInsufficientFunds() { _flashingNoFundsSince = App.Clock.Time; }
		#region Initialization

		/// <summary>
		/// The title-bar controls. Shift, rotate, discard, clear and load are all tied to one
		/// shared blueprint-mode toggle at the end, but Save stays available in both modes.
		/// </summary>
		private void AddMenus(LayoutBox box)
		{
			// Plain handler hookup. The per-frame update decides whether undo is enabled and what
			// its tooltip says, and polls the hotkey.
			_undoBtn = new Button
			          {
				          DockMode = DockMode.Left,
				          Text = " Undo ",
				          StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				          StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				          StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				          StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				          AutoSize = {AutoWidthMode = AutoSizeMode.GrowOnly},
			          };
			_undoBtn.Clicked += OnUndoClicked;
			box.DockedChildren.Add(_undoBtn);

			_redoBtn = new Button
			          {
				          DockMode = DockMode.Left,
				          Text = " Redo ",
				          StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				          StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				          StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				          StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				          AutoSize = {AutoWidthMode = AutoSizeMode.GrowOnly}
			          };
			_redoBtn.Clicked += OnRedoClicked;
			box.DockedChildren.Add(_redoBtn);

			// Each arrow runs ModifyBlueprints with a one-cell shift, so every shift is a single
			// undoable history step. Up uses (0, -1), so y grows downward in blueprint
			// coordinates.
			Button moveLeft = new Button
			                  {
				                  DockMode = DockMode.Left,
				                  Width = 24,
				                  Text = "←",
				                  StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				                  StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				                  StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				                  StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				                  ToolTips = {Text = "Shifts the entire blueprints one to the left."}
			                  };
			moveLeft.Clicked += (IGLWidget, Args) => ModifyBlueprints((ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(-1, 0)));
			box.DockedChildren.Add(moveLeft);
			Button moveUp = new Button
			                {
				                DockMode = DockMode.Left,
				                Width = 24,
				                Text = "↑",
				                StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				                StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				                StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				                StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				                ToolTips = {Text = "Shifts the entire blueprints one up."}
			                };
			moveUp.Clicked += (IGLWidget, Args) => ModifyBlueprints((ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(0, -1)));
			box.DockedChildren.Add(moveUp);
			Button moveDown = new Button
			                  {
				                  DockMode = DockMode.Left,
				                  Width = 24,
				                  Text = "↓",
				                  StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				                  StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				                  StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				                  StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				                  ToolTips = {Text = "Shifts the entire blueprints one down."}
			                  };
			moveDown.Clicked += (IGLWidget, Args) => ModifyBlueprints((ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(0, 1)));
			box.DockedChildren.Add(moveDown);
			Button moveRight = new Button
			                   {
				                   DockMode = DockMode.Left,
				                   Width = 24,
				                   Text = "→",
				                   StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				                   StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				                   StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				                   StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				                   ToolTips = {Text = "Shifts the entire blueprints one to the right."}
			                   };
			moveRight.Clicked += (IGLWidget, Args) => ModifyBlueprints((ref PartSaveData[] parts, ref DoorSaveData[] doors) => ShiftSaveData(parts, doors, new IntVector2D(1, 0)));
			box.DockedChildren.Add(moveRight);
			Button rotCcw = new Button
			                {
				                DockMode = DockMode.Left,
				                Width = 24,
				                Text = "↺",
				                StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				                StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				                StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				                StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				                ToolTips = {Text = "Rotates the entire blueprints 90-degrees counter-clockwise."}
			                };
			// Rotation needs the ship rules to look up part footprints. -1 is counter-clockwise
			// and +1 clockwise in RotateSaveData.
			rotCcw.Clicked += (IGLWidget, Args) => ModifyBlueprints((ref PartSaveData[] parts, ref DoorSaveData[] doors) => RotateSaveData(_game.PlayerInput.SingleSelectedShip.Rules, parts, doors, -1));
			box.DockedChildren.Add(rotCcw);
			Button rotCw = new Button
			               {
				               DockMode = DockMode.Left,
				               Width = 24,
				               Text = "↻",
				               StateNormalNineSlice = {Flags = NineSliceFlags.Center},
				               StateHighlightedNineSlice = {Flags = NineSliceFlags.Center},
				               StatePressedNineSlice = {Flags = NineSliceFlags.Center},
				               StateDisabledNineSlice = {Flags = NineSliceFlags.Center},
				               ToolTips = {Text = "Rotates the entire blueprints 90-degrees clockwise."}
			               };
			rotCw.Clicked += (IGLWidget, Args) => ModifyBlueprints((ref PartSaveData[] parts, ref DoorSaveData[] doors) => RotateSaveData(_game.PlayerInput.SingleSelectedShip.Rules, parts, doors, 1));
			box.DockedChildren.Add(rotCw);

			MenuCategory menuBtn = new MenuCategory
			                       {
				                       Text = "...",
				                       DockMode = DockMode.Left
			                       };
			box.DockedChildren.Add(menuBtn);

			// Enabled in blueprint mode only when construction differs from a rebuild, that is,
			// when there are uncommitted blueprint changes.
			_discardBtn = menuBtn.AddItem("Discard Modifications");
			_discardBtn.ToolTips.Text = "Discards any changes made to the ship's blueprints that have not yet been committed.";
			_discardBtn.ToolTips.InputDisabledText = "Nothing to discard.";
			_discardBtn.Clicked += (IGLWidget, Args) => DiscardBlueprintChanges();
			// Enabled in blueprint mode only when the blueprints hold at least one part or door.
			_clearBtn = menuBtn.AddItem("Clear Blueprints");
			_clearBtn.ToolTips.Text = "Clears all existing blueprints so you can start designing from scratch.";
			_clearBtn.ToolTips.InputDisabledText = "Nothing to clear.";
			_clearBtn.Clicked += (IGLWidget, Args) => ClearBlueprints();

			MenuSeparator separator = menuBtn.AddSeparator();

			MenuItem saveBtn = menuBtn.AddItem("Save Blueprints");
			saveBtn.ToolTips.Text = "Save the ship's blueprints to a file so that they can be loaded later.";
			saveBtn.ToolTips.InputDisabledText = "The ship's blueprints are empty or invalid and cannot be saved.";
			// Refreshed each frame through _updatingUIState, from the ship's CanSaveBlueprints.
			_updatingUIState += () => saveBtn.WidgetInputEnabled = _game.PlayerInput.SingleSelectedShip.CanSaveBlueprints;
			// An async handler, so the ship is read when clicked and held across the dialog. A
			// null filename (the dialog closed without a choice) saves nothing.
			saveBtn.Clicked += async delegate
			{
				Ship ship = _game.PlayerInput.SingleSelectedShip;
				if(ship == null)
					return;

				string filename = await ShipDialog.Show(ShipDialogMode.Save, ship.Metadata.ShipName);
				if(filename != null)
					ship.SaveBlueprintsAs(filename, true);
			};

			MenuItem loadBtn = menuBtn.AddItem("Load Blueprints");
			loadBtn.ToolTips.Text = "Replaces the current blueprints with one loaded from a previously-saved file.";
			// Loads a saved ship's prototype and copies its blueprints onto the selected ship as
			// one undoable step. An unknown file or a missing prototype returns without changes.
			loadBtn.Clicked += async delegate
			{
				Ship ship = _game.PlayerInput.SingleSelectedShip;
				if(ship == null)
					return;

				string filename = await ShipDialog.Show(ShipDialogMode.Load);
				if(filename == null)
					return;

				Ship blueprints = SavedShipLibrary.GetSavedShip(filename)?.Prototype;
				if(blueprints == null)
					return;

				// The same order as the other blueprint edits here: register the update in history
				// first, then apply it without recalculation and without adding another history
				// step. The using block disposes the update afterwards.
				using(ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
				{
					sui.CopyBlueprintsFromShip(ship, blueprints);
					ship.History.RegisterUpdate(sui);
					sui.Apply(recalc: false, addNextHistoryStep: false);
				}

				App.Audio.Play(Rules.BlueprintAddSound, AudioGroups.Interface, loop: false);
				// Recomputing validity after the apply lets the construct button, the save item
				// and the validity tooltips reflect the loaded design.
				ship.UpdateBlueprintValidity();
			};

			// One toggle instance serves all blueprint-only title-bar controls, so they appear and
			// disappear together with blueprint mode.
			SelectionStateToggle blueprintOnlyToggle = new SelectionStateToggle(_editBlueprintsMode.SelectionController, true);
			_editBlueprintsMode.ComponentToggles[moveLeft] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[moveRight] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[moveUp] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[moveDown] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[rotCw] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[rotCcw] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[separator] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[_discardBtn] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[_clearBtn] = blueprintOnlyToggle;
			_editBlueprintsMode.ComponentToggles[loadBtn] = blueprintOnlyToggle;
		}

		/// <summary>
		/// The rotate buttons step _game.Gui.PartRotation down or up by one. A per-frame callback
		/// shows them only when the current build state asks for rotators.
		/// </summary>
		private void AddRotators(LayoutBox box, GameGui gameGui)
		{
			Button rotateLeftBtn = new Button
			                       {
				                       Size = new IntVector2D(50, 50),
				                       Text = "↺"
			                       };
			// Triples the glyph size in every visual state so the arrow fills the 50×50 button.
			rotateLeftBtn.StateNormalTextRenderer.FontSize *= 3;
			rotateLeftBtn.StateHighlightedTextRenderer.FontSize *= 3;
			rotateLeftBtn.StatePressedTextRenderer.FontSize *= 3;
			rotateLeftBtn.StateDisabledTextRenderer.FontSize *= 3;
			rotateLeftBtn.ToolTips.Text = "Rotates the currently-selected part counter-clockwise.\n\nHotkey: &lt;";
			rotateLeftBtn.ToolTips.InputDisabledText = "The selected part can't be rotated.";
			rotateLeftBtn.Hotkey = Inputs.RotateLeft;
			box.AddChild(rotateLeftBtn);
			rotateLeftBtn.Clicked += (IGLWidget, Args) => _game.Gui.PartRotation--;
			gameGui.AddIndicatorBlocker(rotateLeftBtn);

			Button rotateRightBtn = new Button
			                        {
				                        Size = new IntVector2D(50, 50),
				                        Text = "↻"
			                        };
			rotateRightBtn.StateNormalTextRenderer.FontSize *= 3;
			rotateRightBtn.StateHighlightedTextRenderer.FontSize *= 3;
			rotateRightBtn.StatePressedTextRenderer.FontSize *= 3;
			rotateRightBtn.StateDisabledTextRenderer.FontSize *= 3;
			rotateRightBtn.ToolTips.Text = "Rotates the currently-selected part clockwise.\n\nHotkey: >";
			rotateRightBtn.ToolTips.InputDisabledText = "The selected part can't be rotated.";
			rotateRightBtn.Hotkey = Inputs.RotateRight;
			box.AddChild(rotateRightBtn);
			rotateRightBtn.Clicked += (IGLWidget, Args) => _game.Gui.PartRotation++;
			gameGui.AddIndicatorBlocker(rotateRightBtn);

			// Runs before input on each frame while this widget is active. If the current
			// selection state is not a BaseBuildState, the ?. and ?? make showRotators false.
			this.BeforeInputWhileActive(delegate
			{
				bool showRotators = (_game.Gui.GetSelectionState() as BaseBuildState)?.ShowRotators ?? false;
				rotateLeftBtn.WidgetActive = showRotators;
				rotateRightBtn.WidgetActive = showRotators;
			});
		}

		/// <summary>
		/// The trash button discards the held part by clearing GrabbedState on the active
		/// GrabPartState. It is shown only while that state reports ShowTrashcan.
		/// </summary>
		private void AddTrashcan(LayoutBox box, GameGui gameGui)
		{
			ImageButton trashcanBtn = new ImageButton(Rules.TrashcanSprite)
			                          {
				                          Size = new Vector2D(50, 50),
				                          ToolTips = {Text = "Deletes the held part.\n\nHotkey: Del"},
				                          Hotkey = Inputs.DeleteGrabbedPart
			                          };
			box.AddChild(trashcanBtn);

			gameGui.AddIndicatorBlocker(trashcanBtn);
			trashcanBtn.Clicked += (IGLWidget, Args) =>
			                       {
				                       GrabPartState build = _game.Gui.GetSelectionState() as GrabPartState;
				                       if(build != null)
					                       build.GrabbedState = null;
			                       };

			this.BeforeInputWhileActive(delegate
			{
				GrabPartState build = _game.Gui.GetSelectionState() as GrabPartState;
				trashcanBtn.WidgetActive = build?.ShowTrashcan ?? false;
			});
		}

		/// <summary>
		/// Grab tool registered with the shared state selection manager. Selecting it activates its
		/// GrabPartState, and it is deselected when it deactivates. It becomes the default tool
		/// that the per-frame update falls back to.
		/// </summary>
		private void AddGrabPartButton(LayoutBox box, GameGui gameGui)
		{
			var grabBtn = new ImageListItem(Rules.GrabPartSprite, BLACK_IMAGE_LIST_ITEM)
			              {
				              ImageSprite = {ScaleMode = SpriteScaleMode.Center},
				              Size = new Vector2D(50, 50),
				              ToolTips = {Text = "When selected, clicking on a ship's part will grab it and put it in hand so that you can place it elsewhere.\n\nHotkey: G"},
				              Hotkey = Inputs.GrabPart,
				              SelectionController = {SelectionManager = gameGui.StateSelectionManager, DeselectWhenDeactivated = true}
			              };
			box.AddChild(grabBtn);
			gameGui.SelectionStates.Add(grabBtn, new GrabPartState(_game, this, false));
			_defaultTool = grabBtn;
		}

		/// <summary>
		/// Unlike the grab tool, EnableDeselect lets a second click drop this tool. The per-frame
		/// update then reselects the default grab tool, because no state is selected.
		/// </summary>
		private void AddRemovePartButton(LayoutBox box, GameGui gameGui)
		{
			var deleteBtn = new ImageListItem(Rules.RemovePartSprite, BLACK_IMAGE_LIST_ITEM)
			                {
				                ImageSprite = {ScaleMode = SpriteScaleMode.Center},
				                Size = new IntVector2D(50, 50),
				                ToolTips =
				                {
					                Text = "When selected, clicking on a ship's part will destroy that part.\n\nWhen a part is selected, hold alt and click to do the same.\n\nHotkey: E"
				                },
				                Hotkey = Inputs.ErasePart,
				                SelectionController = {SelectionManager = gameGui.StateSelectionManager, DeselectWhenDeactivated = true, EnableDeselect = true}
			                };
			box.AddChild(deleteBtn);
			gameGui.SelectionStates.Add(deleteBtn, new RemovePartState(_game, this));
		}

		/// <summary>
		/// The crew toggle starts selected. Its " X Crew" text is a placeholder that the blueprint
		/// update replaces with the hire or fire count and price.
		/// </summary>
		private void AddConfigOptions(LayoutBox configBox, GameGui gameGui)
		{
			_hireCrewToggle = new ToggleButton(ToggleButton.Style.DoubleImage)
			                  {
				                  Height = 28,
				                  Text = " X Crew",
				                  ToolTips = {Text = "Hire crew to fill empty beds. If you have more crew than beds, the extra crew will always be fired."},
				                  IsSelected = true,
				                  StateNormalNineSlice = {Flags = 0},
				                  StateDisabledNineSlice = {Flags = 0},
				                  StateNormalTextRenderer = {HAlignment = HAlignment.Left},
				                  StateHighlightedTextRenderer = {HAlignment = HAlignment.Left},
				                  StatePressedTextRenderer = {HAlignment = HAlignment.Left},
				                  StateDisabledTextRenderer = {HAlignment = HAlignment.Left},
				                  SelectedDisabledNineSlice = {Flags = 0},
				                  DeselectedDisabledNineSlice = {Flags = 0}
			                  };
			// Sets the disabled tooltip to the normal one, so the explanation still shows while
			// the toggle is disabled.
			_hireCrewToggle.ToolTips.InputDisabledText = _hireCrewToggle.ToolTips.Text;
			_hireCrewToggle.StateNormalTextRenderer.XmlFormatting = true;
			_hireCrewToggle.StateHighlightedTextRenderer.XmlFormatting = true;
			_hireCrewToggle.StatePressedTextRenderer.XmlFormatting = true;
			_hireCrewToggle.StateDisabledTextRenderer.XmlFormatting = true;
			configBox.AddChild(_hireCrewToggle);

			// Starts at range 0–0. OnBlueprintModeUpdatingUIState raises MaxValue to the number of
			// open beds each frame.
			_numCrewScrollBar = new ScrollBar(ScrollBar.Direction.Right)
			                    {
				                    Height = 24,
				                    MinValue = 0,
				                    MaxValue = 0,
				                    Value = 0,
				                    Interval = 1,
				                    Paddle = {ShowValueText = true},
				                    ToolTips = {Text = "The number of crew to hire."},
				                    NineSlice = {Flags = 0},
				                    DockedChildren = {BorderPadding = new Borders(28, 0, 0, 0)}
			                    };
			configBox.AddChild(_numCrewScrollBar);
		}

		/// <summary>
		/// Finds or creates the layout box for a group. A null group name goes to defaultBox, and a
		/// new name creates a tab and scroll box once and caches them in groupBoxes.
		/// </summary>
		private static LayoutBox<Widget, Widget> GetPartGroup(Dictionary<string, ScrollBox> groupBoxes,
		                                                      LayoutBox defaultBox,
		                                                      string groupName,
		                                                      WindowBox windowBox,
		                                                      ListBox groupButtonsBox)
		{
			if(groupName == null)
				return defaultBox;

			ScrollBox groupBox;
			if(!groupBoxes.TryGetValue(groupName, out groupBox))
				groupBoxes.Add(groupName, groupBox = AddPartGroup(groupName, windowBox, groupButtonsBox));
			return groupBox;
		}

		/// <summary>
		/// Adds a tab button and a matching scroll box, hidden at first. The tab's ComponentToggles
		/// show the box only while that tab is selected, so only one group's parts are visible at a
		/// time.
		/// </summary>
		private static ScrollBox AddPartGroup(string groupName, WindowBox windowBox, ListBox groupButtonsBox)
		{
			ListItem groupBtn = new ListItem(BLACK_TAB)
			                    {
				                    Size = new IntVector2D(100, 28),
				                    Text = groupName
			                    };
			groupButtonsBox.AddChild(groupBtn);

			// Height 84 fits one row of the 84×84 grouped buttons. The scroll increment of 94 is
			// 84 plus the 10-unit widget padding, so one step moves one row. The wheel uses the
			// negative of that.
			ScrollBox partsBox = new ScrollBox
			                     {
				                     DockMode = DockMode.Fill,
				                     Height = 84,
				                     NineSlice = {Flags = 0},
				                     Children =
				                     {
					                     LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap,
					                     WidgetPadding = new Vector2D(10, 10)
				                     },
				                     VerticalScrollBar = {IncrementAmount = 94},
				                     ScrollWheelController = {IncrementAmount = -94},
				                     WidgetActive = false,
				                     ScrollBarController =
				                     {
					                     ShowVertical = ScrollBarShowMode.AsNeeded,
					                     ShowHorizontal = ScrollBarShowMode.Hide
				                     }
			                     };
			windowBox.DockedChildren.Add(partsBox);

			groupBtn.ComponentToggles[partsBox] = new SelectionStateToggle(groupBtn.SelectionController, true);
			return partsBox;
		}

		/// <summary>
		/// Creates a part button whose selection enters an AddPartState for that part. Grouped
		/// parts get 84×84 buttons and ungrouped ones 50×50. The name falls back from IconName to
		/// Name, and a hotkey exists only when EditorHotkey has a value.
		/// </summary>
		private void AddPartButton(PartRules part, LayoutBox<Widget, Widget> box, GameGui gameGui)
		{
			ImageListItem partBtn = new ImageListItem(part.EditorIcon, BLACK_IMAGE_LIST_ITEM)
			                        {
				                        Text = part.IconName ?? part.Name,
				                        Size = (part.EditorGroup != null)
					                               ? new IntVector2D(84, 84)
					                               : new IntVector2D(50, 50),
				                        ToolTips = {Text = part.GetTooltipText(), InputDisabledText = part.GetTooltipText()},
				                        Hotkey =
					                        part.EditorHotkey == null
						                        ? null
						                        : App.Keyboard.CreateHotkey(part.EditorHotkey.Value),
				                        SelectionController =
				                        {
					                        SelectionManager = gameGui.StateSelectionManager,
					                        DeselectWhenDeactivated = true,
					                        EnableDeselect = true
				                        }
			                        };
			box.AddChild(partBtn);
			gameGui.SelectionStates.Add(partBtn, new AddPartState(_game, this, part));

			// Draws the cost in the top-left corner of the button, over its normal-state
			// nine-slice.
			WidgetTextRenderer costText = new WidgetTextRenderer(partBtn.StateNormalNineSlice)
			                              {
				                              Text = part.Cost.ToMoneyString(),
				                              HAlignment = HAlignment.Left,
				                              VAlignment = VAlignment.Top,
				                              FontSize = 10
			                              };
			partBtn.Components.Add(costText);
			// Per-frame affordability check that skips the money check in blueprint mode. In live
			// mode, a part costing 500 with 300 money shows red, disables the button and applies
			// the disabled-icon shader. With 600 money it is green and enabled.
			_updatingUIState += () =>
			                    {
				                    bool canAfford = IsEditingBlueprints || part.Cost <= _game.PlayerState.Money;
				                    costText.Color = canAfford ? Color.Green : Color.Red;
				                    partBtn.WidgetInputEnabled = canAfford;
				                    partBtn.ImageSprite.Shader = canAfford ? null : _game.Rules.GameGui.DisabledPartIconShader;
			                    };
		}

		/// <summary>
		/// The door equivalent of AddPartButton. Selecting it enters an AddDoorState, and the cost
		/// label and affordability refresh follow the same rules.
		/// </summary>
		private void AddDoorButton(DoorRules door, LayoutBox<Widget, Widget> box, GameGui gameGui)
		{
			ImageListItem doorBtn = new ImageListItem(door.EditorIcon, BLACK_IMAGE_LIST_ITEM)
			                        {
				                        Text = door.IconName ?? door.Name,
				                        Size = (door.EditorGroup != null)
					                               ? new IntVector2D(84, 84)
					                               : new IntVector2D(50, 50),
				                        ToolTips = {Text = door.GetTooltipText()},
				                        Hotkey =
					                        door.EditorHotkey == null
						                        ? null
						                        : App.Keyboard.CreateHotkey(door.EditorHotkey.Value),
				                        SelectionController =
				                        {
					                        SelectionManager = gameGui.StateSelectionManager,
					                        DeselectWhenDeactivated = true,
					                        EnableDeselect = true
				                        }
			                        };
			box.AddChild(doorBtn);
			gameGui.SelectionStates.Add(doorBtn, new AddDoorState(_game, this, door));

			WidgetTextRenderer costText = new WidgetTextRenderer(doorBtn.StateNormalNineSlice)
			                              {
				                              Text = door.Cost.ToMoneyString(),
				                              HAlignment = HAlignment.Left,
				                              VAlignment = VAlignment.Top,
				                              FontSize = 10
			                              };
			doorBtn.Components.Add(costText);
			_updatingUIState += () =>
			                    {
				                    bool canAfford = IsEditingBlueprints || door.Cost <= _game.PlayerState.Money;
				                    costText.Color = canAfford ? Color.Green : Color.Red;
				                    doorBtn.WidgetInputEnabled = canAfford;
				                    doorBtn.ImageSprite.Shader = canAfford ? null : _game.Rules.GameGui.DisabledPartIconShader;
			                    };
		}

		#endregion

		#region Events

		/// <summary>
		/// If edit-ship mode is already selected, clicking clears the mode selection, and the next
		/// frame's update closes the toolbox. Otherwise it needs legal construction, confirms
		/// discarding any uncommitted blueprint changes (Option2 is the "Cancel" button), offers
		/// any needed repairs, and only then selects the mode.
		/// </summary>
		private async void OnEditShipModeClicked(object sender, EventArgs e)
		{
			if(_editShipMode.IsSelected)
			{
				_modeSelectionManager.ClearSelected();
				return;
			}

			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(!ship.IsConstructionLegal)
				return;

			if(!ship.ConstructionEqualsRebuild())
			{
				TwoButtonDialog.DialogResponse response = await TwoButtonDialog.Show("There are uncomitted modifications to this ship's blueprints. Are you sure you wish to discard these modifications?",
				                                                                     "Discard Modifications",
				                                                                     "Cancel");
				if(response == TwoButtonDialog.DialogResponse.Option2)
					return;

				DiscardBlueprintChanges();
			}

			if(!await CheckForDestroyedParts(ship, "This ship has taken damage and has parts that must be repaired before it can be modified."))
				return;

			_modeSelectionManager.AttemptToSelect(_editShipMode);
		}

		/// <summary>
		/// Returns true straight away when nothing needs rebuilding. Otherwise it prices a
		/// RebuildDestroyed construction, asks the player, checks the debt rule through
		/// ValidateRepairDebt, then applies the repair and deducts the cost. This repair is applied
		/// without being registered in ship history.
		/// </summary>
		private async Task<bool> CheckForDestroyedParts(Ship ship, string msg)
		{
			if(ship.NeedsRebuild)
			{
				using(ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
				{
					sui.Construct(ship, ConstructionFlags.RebuildDestroyed);
					int cost = sui.GetTotalPhysicalCost();

					string costText = $"REPAIR\n{cost.ToXmlCostString(_game)}";
					TwoButtonDialog.DialogResponse repairDecision = await TwoButtonDialog.Show(msg, costText, "Cancel");
					if(repairDecision == TwoButtonDialog.DialogResponse.Option2)
						return false;

					if(!await _game.Gui.ValidateRepairDebt(cost))
						return false;

					sui.Apply(recalc: false, addNextHistoryStep: false);
					_game.PlayerState.Money -= cost;
					App.Audio.Play(_game.Rules.GameGui.Repairs.RepairAllSound, AudioGroups.Interface, loop: false);
				}
			}

			return true;
		}
		#endregion
		#region Handling Game Updates

		/// <summary>
		/// The per-frame driver while the toolbox is active. Close conditions come first so nothing
		/// below runs for a missing or uneditable ship. Mode-specific updates come before
		/// undo/redo, and the hotkeys and stat bars follow. The _updatingUIState refreshers run
		/// last, after any mode change this frame.
		/// </summary>
		private void OnUpdatingUIState(object sender, EventArgs e)
		{
			if(_modeSelectionManager.SelectedCount == 0)
			{
				// The user must have deleted the ship being edited. Close the toolbox.
				OnCloseClicked(null, null);
				return;
			}

			// With no ship selected, resets the crew slider to 0–0 so a stale count does not carry
			// over, then closes.
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship == null)
			{
				_numCrewScrollBar.MaxValue = 0;
				_numCrewScrollBar.Value = 0;

				OnCloseClicked(null, null);
				return;
			}

			// Live editing needs legal construction and non-negative money. Otherwise the button
			// is disabled and greyed with the disabled-icon shader.
			_editShipMode.WidgetInputEnabled = ship.IsConstructionLegal && _game.PlayerState.Money >= 0;
			_editShipMode.ImageSprite.Shader = _editShipMode.WidgetInputEnabled ? null : _game.Rules.GameGui.DisabledIconShader;

			if(!_editShipMode.WidgetInputEnabled)
			{
				// Debt takes priority in the explanation. Any other disabled case is reported as
				// combat.
				if(_game.PlayerState.Money < 0)
					_editShipMode.ToolTips.InputDisabledText = "Cannot modify this ship while in debt.";
				else
					_editShipMode.ToolTips.InputDisabledText = "Cannot modify this ship during combat.";
			}

			if(!IsEditingBlueprints)
			{
				// Check to see if the user has come back into a state that no longer requires blueprint mode, manually editing blueprints mode will bypass this check.
				if(_game.PlayerState.Money < 0
				   || ship.NeedsRebuild
				   || !ship.PhysicalMatchesBlueprints
				   || !ship.IsConstructionLegal)
				{
					OnCloseClicked(null, null);
					return;
				}
			}

			// Tints the window background dark blue in blueprint mode and plain translucent black
			// in live mode.
			_windowBox.NineSlice.CenterSprite.VertexColor = IsEditingBlueprints
				                                                  ? new Color(0, 0, 0.25f, 0.6f)
				                                                  : new Color(0, 0, 0, 0.6f);

			// Makes sure some build tool is always active by falling back to the grab tool.
			if(_game.Gui.StateSelectionManager.SelectedCount == 0)
				_defaultTool.IsSelected = true;

			string hudInfo = (_game.Gui.GetSelectionState() as BaseBuildState)?.HudInfo;
			_hudInfoLbl.Text = hudInfo ?? "";

			if(IsEditingBlueprints)
				OnBlueprintModeUpdatingUIState(ship, false);
			else
				OnLiveModeUpdatingUIState(ship);

			// An undo step with physical changes acts on the live ship. It shows its cost ahead of
			// the standard tooltip and needs legal construction. A blueprint-only step is always
			// allowed.
			if(ship.History.HasUndo)
			{
				// If there are physical modifications, then we are working directly on a live ship and can only undo if it's legal.
				if(ship.History.LatestUndo.HasPhysicalModifications)
				{
					if(ship.IsConstructionLegal)
					{
						_undoBtn.WidgetInputEnabled = true;
						int cost = ship.History.LatestUndo.GetTotalPhysicalCost();
						_undoBtn.ToolTips.Text = cost.ToXmlCostString(_game) + "\n\n" + UNDO_TOOLTIP;
					}
					else
					{
						_undoBtn.WidgetInputEnabled = false;
						_undoBtn.ToolTips.Text = "Can't undo during combat.";
					}
				}
				else
				{
					_undoBtn.WidgetInputEnabled = true;
					_undoBtn.ToolTips.Text = UNDO_TOOLTIP;
				}
			}
			else
			{
				_undoBtn.WidgetInputEnabled = false;
				_undoBtn.ToolTips.InputDisabledText = "Nothing to undo.";
			}
			// The undo hotkey goes through the same enabled state as the button, so it does
			// nothing whenever the button is disabled.
			if(_undoBtn.WidgetInputEnabled && Inputs.Undo.WasPressed)
				OnUndoClicked(null, null);

			if(ship.History.HasRedo)
			{
				// If there are physical modifications, then we are working directly on a live ship and can only redo if it's legal.
				if(ship.History.LatestRedo.HasPhysicalModifications)
				{
					if(ship.IsConstructionLegal)
					{
						_redoBtn.WidgetInputEnabled = true;
						int cost = ship.History.LatestRedo.GetTotalPhysicalCost();
						_redoBtn.ToolTips.Text = cost.ToXmlCostString(_game) + "\n\n" + REDO_TOOLTIP;
					}
					else
					{
						_redoBtn.WidgetInputEnabled = false;
						_redoBtn.ToolTips.Text = "Can't redo during combat.";
					}
				}
				else
				{
					_redoBtn.WidgetInputEnabled = true;
					_redoBtn.ToolTips.Text = REDO_TOOLTIP;
				}
			}
			else
			{
				_redoBtn.WidgetInputEnabled = false;
				_redoBtn.ToolTips.InputDisabledText = "Nothing to redo.";
			}
			if(_redoBtn.WidgetInputEnabled && Inputs.Redo.WasPressed)
				OnRedoClicked(null, null);


			// Invokes the other mode button's click handler, so the hotkey passes through the same
			// discard and repair checks as a mouse click.
			if(Inputs.ToggleBlueprints.WasPressed)
			{
				if(IsEditingBlueprints)
					_editShipMode.ClickController.InvokeClicked();
				else
					_editBlueprintsMode.ClickController.InvokeClicked();
			}

			// Power comes from blueprint stats. Crew uses blueprint capacity too, but in live mode
			// the provided count is replaced with the ship's actual crew.
			_powerStatBar.Update(ship.BlueprintParts.TotalPowerUIStats);

			PartUIStats crewStats = ship.BlueprintParts.TotalCrewUIStats;
			if(!IsEditingBlueprints)
				crewStats.Provided = ship.Crew.Count;
			_crewStatBar.Update(crewStats);

			_updatingUIState?.Invoke();
		}

		/// <summary>
		/// Live mode blinks the warning only after a funds flash and turns off the blueprint-mode
		/// pulse. Resetting ColorScale to white removes any leftover pulse tint.
		/// </summary>
		private void OnLiveModeUpdatingUIState(Ship ship)
		{
			_insufficientFundsLbl.WidgetActive = Mathx.Blink((float)(App.Clock.Time - _flashingNoFundsSince), 0.1f, 0.1f, 4) == 1;
			_insufficientFundsLbl.Animator.ComponentActive = false;
			_insufficientFundsLbl.RenderSettings.ColorScale = Color.White;
		}

		/// <summary>
		/// Simulates the construction the button would perform, with the current crew settings, to
		/// get its cost and whether any work is needed. It then enables the construct, discard,
		/// clear and crew controls. updateTooltips is true only when called for the construct
		/// tooltip.
		/// </summary>
		private void OnBlueprintModeUpdatingUIState(Ship ship, bool updateTooltips)
		{
			// Discard and clear should always be false during combat because the ship isn't editable.
			_discardBtn.WidgetInputEnabled = !ship.ConstructionEqualsRebuild();
			_clearBtn.WidgetInputEnabled = ship.BlueprintParts.Count > 0 || ship.BlueprintDoors.Count > 0;

			ConstructionFlags flags;
			int crewToHireOrFire;
			GetConstructionConfiguration(out flags, out crewToHireOrFire);

			int cost;
			bool constructionNeeded;
			BillOfSale billOfSale = null;
			using(ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
			{
				sui.Construct(ship, flags, crewToHireOrFire);
				cost = sui.GetTotalPhysicalCost();
				// Replaces the requested crew count with the value the simulation recorded for
				// this ship. A negative value means crew will be fired.
				sui.CrewToHireOrFire.TryGetValue(ship, out crewToHireOrFire);

				constructionNeeded = sui.HasPhysicalModifications;

				if(updateTooltips)
				{
					// Compute the receipt only when they are looking at the tooltip. If the player is hovering over the tooltip and the receipt changes, it won't update until they rehover.
					billOfSale = BillOfSale.Alloc();
					billOfSale.AddPhysicalShipUpdateInfo(sui);
				}
			}

			if(constructionNeeded)
			{
				_constructBtn.Text = $"MAKE IT SO\n{cost.ToXmlCostString(_game)}";
				if(updateTooltips)
					_constructBtn.ToolTips.Text = billOfSale.ToString();
			}
			else
			{
				_constructBtn.Text = "NO WORK NEEDED";
				if(updateTooltips)
					_constructBtn.ToolTips.Text = "";
			}

			// An empty design is treated as invalid even if it passes AreBlueprintsValid.
			bool blueprintsValid = ship.AreBlueprintsValid && ship.BlueprintParts.Count > 0;
			bool isConstructionLegal = ship.IsConstructionLegal;

			// A negative cost, meaning a net refund, is always affordable, even while in debt. For
			// example, cost -200 with money -50 passes, while cost 400 with money 300 fails.
			bool canAfford = (cost < 0) || (cost <= _game.PlayerState.Money);
			_constructBtn.WidgetInputEnabled = constructionNeeded && blueprintsValid && isConstructionLegal && canAfford;

			// Shows the warning whenever the simulated work is unaffordable. Turning the animator
			// on brings back the pulsing colour.
			_insufficientFundsLbl.WidgetActive = !canAfford;
			_insufficientFundsLbl.Animator.ComponentActive = true;

			if(updateTooltips)
			{
				// Only the first failing reason is shown, in this order: no work, invalid
				// blueprints, illegal construction, then funds. In the funds case the bill of sale
				// gets a red note appended.
				if(!constructionNeeded)
					_constructBtn.ToolTips.InputDisabledText = "There is no work to be done!";
				else if(!blueprintsValid)
					_constructBtn.ToolTips.InputDisabledText = "The ship's blueprints are invalid!";
				else if(!isConstructionLegal)
					_constructBtn.ToolTips.InputDisabledText = "Can't build during combat!";
				else if(!canAfford)
					_constructBtn.ToolTips.InputDisabledText = _constructBtn.ToolTips.Text + "\n\n<red>INSUFFICIENT FUNDS</red>";
			}

			// ReSharper disable once PossibleNullReferenceException
			int numBedsOpen = Math.Max(ship.BlueprintParts.TotalCrewCapacity - ship.Crew.Count, 0);
			_hireCrewToggle.WidgetInputEnabled = numBedsOpen > 0;

			// Firing is shown as a refund. With -2 crew and a refund of 50 per crewman, the text
			// reads "Fire 2 Crew" with a cost string for 100.
			if(crewToHireOrFire < 0)
			{
				int refund = -crewToHireOrFire * ship.Rules.Crew.RefundPerCrewman;
				_hireCrewToggle.Text = $" Fire {-crewToHireOrFire} Crew: {refund.ToXmlCostString()}";
			}
			else
			{
				int price = crewToHireOrFire * ship.Rules.Crew.CostPerCrewman;
				_hireCrewToggle.Text = $" Hire {crewToHireOrFire} Crew: {price.ToXmlCostString()}";
			}

			// If the slider sat at its old maximum, it follows the new bed count. For example,
			// value 3 with maximum 3 and beds rising to 5 gives 5. ClampValue then pulls a
			// too-high value down when beds shrink.
			if(_hireCrewToggle.WidgetInputEnabled && _hireCrewToggle.IsSelected)
			{
				_numCrewScrollBar.WidgetInputEnabled = numBedsOpen > 0;
				// Bump the number of crew to hire if the slider was at its maximum
				if(_numCrewScrollBar.Value == _numCrewScrollBar.MaxValue)
					_numCrewScrollBar.Value = numBedsOpen;
				_numCrewScrollBar.MaxValue = numBedsOpen;
				_numCrewScrollBar.ClampValue();
				_numCrewScrollBar.RenderSettings.ColorScale = Color.White;
			}
			else
			{
				// Disabled hiring also makes the slider invisible through a transparent colour
				// scale.
				_numCrewScrollBar.WidgetInputEnabled = false;
				_numCrewScrollBar.RenderSettings.ColorScale = Color.TransparentWhite;
			}

			// The bill of sale is only allocated when updating tooltips, so it is released here
			// only in that case.
			billOfSale?.Release();
		}

		private void OnConstructTooltipsDisplaying(object sender, EventArgs e)
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship == null)
				return;

			OnBlueprintModeUpdatingUIState(ship, true);
		}

		/// <summary>
		/// Recomputes the construction at click time, not from the displayed values. It checks
		/// funds (or a non-positive cost) and legality, records metrics from a bill of sale, and
		/// deducts money before registering and applying the update. Then it clears the destroyed
		/// state and chooses the next mode.
		/// </summary>
		private void OnConstructClicked(object sender, EventArgs e)
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;

			ConstructionFlags flags;
			int maxCrewToHire;
			GetConstructionConfiguration(out flags, out maxCrewToHire);

			using(ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
			{
				sui.Construct(ship, flags, maxCrewToHire);
				int cost = sui.GetTotalPhysicalCost();
				int money = _game.PlayerState.Money;
				if(cost <= money || cost <= 0)
				{
					if(ship.IsConstructionLegal)
					{
						using(BillOfSale bos = BillOfSale.Alloc())
						{
							bos.AddPhysicalShipUpdateInfo(sui);
							Metrics.OnShipConstruction(ship, bos, flags);
						}

						_game.PlayerState.Money -= cost;
						ship.History.RegisterUpdate(sui);
						sui.Apply(recalc: false, addNextHistoryStep: false);
						ship.UpdateBlueprintValidity();
						ship.ClearDestroyed();
						App.Audio.Play(Rules.MakeItSoSound, AudioGroups.Effects, loop: false);

						// After building, the toolbox closes if the ship still needs or wants
						// blueprint mode. Otherwise it drops into live editing.
						if(RequiresBlueprintsMode() || DesiresBlueprintsMode())
							OnCloseClicked(null, null);
						else
							_editShipMode.IsSelected = true;
					}
				}
			}
		}

		/// <summary>
		/// Repairing, matching blueprints and firing surplus crew are always requested. Hiring is
		/// added only when the toggle is selected and enabled, and the slider supplies the hire
		/// count.
		/// </summary>
		private void GetConstructionConfiguration(out ConstructionFlags flags, out int maxCrewToHire)
		{
			flags = ConstructionFlags.RepairExisting | ConstructionFlags.MatchBlueprints | ConstructionFlags.FireCrew;
			if(_hireCrewToggle.IsSelected && _hireCrewToggle.WidgetInputEnabled)
				flags |= ConstructionFlags.HireCrew;

			maxCrewToHire = (int)_numCrewScrollBar.Value;
		}

		/// <summary>
		/// Picks the starting mode with the same rules used after construction. It schedules a
		/// one-time camera focus before the next draw, turns on the build overlays, and starts the
		/// per-frame update.
		/// </summary>
		private void OnActivated(object sender, EventArgs e)
		{
			_modeToggleBox.WidgetActive = true;

			if(RequiresBlueprintsMode() || DesiresBlueprintsMode())
				_editBlueprintsMode.IsSelected = true;
			else
				_editShipMode.IsSelected = true;

			if(Settings.BuildAutoFocus)
				Root.AddOneTimePreDrawCallback(FocusCamera, int.MaxValue);

			GameRoot game = _game;
			game.Overlays.ShowProhibitedZones = true;
			game.Overlays.DimBackground = true;
			game.Overlays.ShowShipGrid = true;

			BeforeFrameInput += OnUpdatingUIState;
		}

		/// <summary>
		/// Clearing the mode selection leaves neither mode selected for the next activation.
		/// Unsubscribing stops the per-frame update while hidden.
		/// </summary>
		private void OnDeactivated(object sender, EventArgs e)
		{
			_modeSelectionManager.ClearSelected();

			_modeToggleBox.WidgetActive = false;

			GameRoot game = _game;
			game.Overlays.ShowProhibitedZones = false;
			game.Overlays.DimBackground = false;
			game.Overlays.ShowShipGrid = false;

			BeforeFrameInput -= OnUpdatingUIState;
		}

		/// <summary>
		/// Records the pause state before forcing a pause, so leaving blueprint mode can restore
		/// it.
		/// </summary>
		private void OnBlueprintEditingActivated(object sender, EventArgs eventArgs)
		{
			// ReSharper disable once InvertIf
			if(Settings.BlueprintAutoPause)
			{
				_wasPaused = _game.Paused;
				_game.Paused = true;
			}
			_game.Overlays.ShowBlueprints = true;
		}

		/// <summary>
		/// Restores the earlier pause state only if the game is still paused. If the player
		/// unpaused during blueprint editing, the game stays unpaused.
		/// </summary>
		private void OnBlueprintEditingDeactivated(object sender, EventArgs eventArgs)
		{
			// ReSharper disable once InvertIf
			if(Settings.BlueprintAutoPause && _game.Paused)
				_game.Paused = _wasPaused;
			_game.Overlays.ShowBlueprints = false;
		}

		/// <summary>
		/// Focuses the camera on a proxy for the selected ship and zooms to fit the blueprint
		/// bounds in world space. Absolute values handle negative sizes from the transform, and 2
		/// units are added per axis. A 10×4 area fits as 12×6, and no bounds becomes 2×2.
		/// </summary>
		private void FocusCamera(IGuiRoot root)
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship != null)
			{
				_game.Camera.ViewController.FocusOn(new SmartViewTargetProxy(_game, ship));

				Vector2D shipSize = ship.TransformShapeToWorld(ship.BlueprintParts.BoundingRect ?? Rect.Zero).Size;
				shipSize.X = Math.Abs(shipSize.X) + 2f;
				shipSize.Y = Math.Abs(shipSize.Y) + 2f;
				_game.Camera.ViewController.ZoomToFit(shipSize);
			}
		}

		/// <summary>
		/// All close paths (the button, the hotkey and the per-frame close checks) go through here.
		/// Deactivation then triggers OnDeactivated.
		/// </summary>
		private void OnCloseClicked(object sender, EventArgs e) { WidgetActive = false; }

		/// <summary>
		/// Passes the latest undo step and the history's undo action to DoHistoryStep, which
		/// applies the cost and legality rules.
		/// </summary>
		private void OnUndoClicked(object sender, EventArgs e)
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			// ReSharper disable once ImplicitlyCapturedClosure
			if(ship != null && ship.History.HasUndo)
				DoHistoryStep(ship, ship.History.LatestUndo, ship.History.PerformUndo);
		}

		private void OnRedoClicked(object sender, EventArgs e)
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship != null && ship.History.HasRedo)
				DoHistoryStep(ship, ship.History.LatestRedo, ship.History.PerformRedo);
		}

		/// <summary>
		/// Holds a retained reference to the step while it runs. A physical step needs legal
		/// construction, and pending repairs start the repair prompt instead of stepping. The
		/// step's cost is then checked against money and deducted before the history action runs.
		/// </summary>
		private void DoHistoryStep(Ship ship, ShipUpdateInfo sui, Action performStep)
		{
			using(sui.Retain())
			{
				bool hasPhysicalModifications = sui.HasPhysicalModifications;
				if(hasPhysicalModifications)
				{
					if(!ship.IsConstructionLegal)
						return;

					if(ship.NeedsRebuild)
					{
						// The repair prompt is started and this step is abandoned. The player has
						// to press undo or redo again after repairing.
						CheckForDestroyedParts(ship, "This ship has taken damage and has parts that must be repaired before continuing.");
						return;
					}
				}

				int cost = sui.GetTotalPhysicalCost();
				// A step costing 300 with 200 money flashes the warning, plays the error sound and
				// changes nothing. A negative cost passes and refunds money when deducted.
				if(cost > _game.PlayerState.Money)
				{
					FlashInsufficientFunds();
					_game.Gui.PlayBuildErrorSound();
					return;
				}

				_game.PlayerState.Money -= cost;

				performStep();

				// Unconditionally stepping through history when modifying the blueprints will result in the user going into build-mode.
				// Don't even bother to turn off blueprint-mode if the step only involves a blueprint-change. Just play a different sound.
				if(hasPhysicalModifications)
					App.Audio.Play(Rules.BuildSound, AudioGroups.Effects, false); // removal/repair sound
				else if(sui.HasBlueprintAdditions)
					App.Audio.Play(Rules.BlueprintAddSound, AudioGroups.Interface, false);
				else
					App.Audio.Play(Rules.BlueprintDeleteSound, AudioGroups.Interface, false);

				// Physical steps that leave the ship matching its blueprints return to live
				// editing. Every other step selects blueprint mode.
				if(hasPhysicalModifications && ship.PhysicalMatchesBlueprints)
					_editShipMode.IsSelected = true;
				else
					_editBlueprintsMode.IsSelected = true;
			}
		}

		/// <summary>
		/// Replaces the blueprints with an empty set as one undoable history step, then refreshes
		/// validity.
		/// </summary>
		private void ClearBlueprints()
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship != null)
			{
				using(ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
				{
					sui.ClearBlueprints(ship);
					ship.History.RegisterUpdate(sui);
					sui.Apply(recalc: false, addNextHistoryStep: false);
				}
				App.Audio.Play(Rules.BlueprintDeleteSound, AudioGroups.Interface, loop: false);
				ship.UpdateBlueprintValidity();
			}
		}

		/// <summary>
		/// Resets the blueprints to match the physical ship as one undoable step. It does nothing
		/// when there are no uncommitted changes.
		/// </summary>
		private void DiscardBlueprintChanges()
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship != null && !ship.ConstructionEqualsRebuild())
			{
				using(ShipUpdateInfo workFunc = ShipUpdateInfo.Alloc())
				{
					workFunc.MatchBlueprintsToPhysical(ship, true);
					ship.History.RegisterUpdate(workFunc);
					workFunc.Apply(recalc: false, addNextHistoryStep: false);
				}
				App.Audio.Play(Rules.BlueprintDeleteSound, AudioGroups.Interface, loop: false);
				ship.UpdateBlueprintValidity();
			}
		}

		/// <summary>
		/// The arrays are passed by ref so a modifier can replace them. The shift and rotate
		/// modifiers only change elements in place.
		/// </summary>
		private delegate void BlueprintsModifier(ref PartSaveData[] parts, ref DoorSaveData[] doors);

		/// <summary>
		/// Snapshots the blueprint parts and doors as save data, lets the modifier transform them,
		/// then reloads them as one undoable history step. Every whole-blueprint shift and rotate
		/// goes through here.
		/// </summary>
		private void ModifyBlueprints(BlueprintsModifier modifierFunc)
		{
			Ship ship = _game.PlayerInput.SingleSelectedShip;
			if(ship != null)
			{
				PartSaveData[] parts = ship.BlueprintParts.GetSaveData();
				DoorSaveData[] doors = ship.BlueprintDoors.GetSaveData();

				modifierFunc(ref parts, ref doors);

				using(ShipUpdateInfo sui = ShipUpdateInfo.Alloc())
				{
					sui.LoadBlueprintSaveData(ship, parts, doors);
					ship.History.RegisterUpdate(sui);
					sui.Apply(recalc: false, addNextHistoryStep: false);
				}
				App.Audio.Play(Rules.BlueprintAddSound, AudioGroups.Interface, loop: false);
				ship.UpdateBlueprintValidity();
			}
		}

		/// <summary>
		/// Moves every part and door cell by the same offset. With shift (-1, 0), a part at (3, 4)
		/// moves to (2, 4).
		/// </summary>
		private static void ShiftSaveData(PartSaveData[] parts, DoorSaveData[] doors, IntVector2D shift)
		{
			for(int i = 0; i < parts.Length; i++)
				parts[i].Location += shift;
			for(int i = 0; i < doors.Length; i++)
				doors[i].Location.Cell += shift;
		}

		/// <summary>
		/// Rotates the design's layout around the centre of the parts' save data. Each part's
		/// footprint is moved to its rotated position and its rotation index changes. Doors are
		/// moved around the same centre, so they stay aligned with the parts.
		/// </summary>
		private static void RotateSaveData(ShipRules shipRules, PartSaveData[] parts, DoorSaveData[] doors, int rotations)
		{
			IntVector2D center = PartSaveData.GetCenter(shipRules, parts);

			for(int i = 0; i < parts.Length; i++)
			{
				PartSaveData part = parts[i];

				// Doesn't actually rotate the part, just moves it to the correct position for the rotated spot.
				IntRect oldRect = PartSaveData.GetPartRect(shipRules, part);
				// Shrinking the rect by one cell per axis makes it span from the first to the last
				// occupied cell. A 2×1 part becomes a 1×0 rect before rotating.
				oldRect.Size -= IntVector2D.One;
				// Mathx.Wrap keeps the new rotation between 0 and 3 after adding the step.
				part.Rotation = Mathx.Wrap(part.Rotation + rotations, 0, 3);
				IntRect newRect = oldRect.Rotate90Around(center, rotations);

				// The rotated rect gives the footprint corner. The part's save location adds the
				// offset that the part definition reports for its new rotation.
				part.Location = newRect.Location + shipRules.GetPartByID(part.IDString).GetSaveLocationOffset(part.Rotation);
				parts[i] = part;
			}
			for(int i = 0; i < doors.Length; i++)
			{
				DoorSaveData door = doors[i];

				// Doesn't actually rotate the doors, just moves it to the correct spot.
				door.Location = door.Location.RotateAround(center, rotations);
				doors[i] = door;
			}
		}

		#endregion

		/// <summary>
		/// Camera target that tracks the ship through its current transform, but keeps the local
		/// centre captured when focusing began. It switches between the blueprint centre and the
		/// physical centre to match the blueprint overlay.
		/// </summary>
		private class SmartViewTargetProxy : IViewTarget
		{
			private readonly GameRoot _game;
			private readonly Ship _ship;
			private readonly Vector2D _initialPhysicalLocalCenter;
			private readonly Vector2D _initialBlueprintsLocalCenter;

			/// <summary>
			/// Forwards subscriptions to the ship's own focus-cancel event, so the camera sees the
			/// ship's cancellations directly.
			/// </summary>
			public event Action<IViewTarget> FocusCanceled
			{
				add { _ship.FocusCanceled += value; }
				remove { _ship.FocusCanceled -= value; }
			}

			/// <summary>
			/// Transforms the captured local centre each time it is read, so the focus follows the
			/// ship as it moves and turns.
			/// </summary>
			public Vector2D WorldCenter { get { return _ship.TransformPointToWorld(_game.Overlays.ShowBlueprints ? _initialBlueprintsLocalCenter : _initialPhysicalLocalCenter); } }

			/// <summary>
			/// The target still counts as existing after the ship is gone, as long as the game mode
			/// does not allow culling that ship.
			/// </summary>
			public bool Exists { get { return _ship.Exists || !_game.Mode.AllowCullShip(_ship); } }

			public Vector2D LinearVelocity { get { return _ship.Physics.Body.LinearVelocity; } }

			public SmartViewTargetProxy(GameRoot game, Ship ship)
			{
				// ReSharper disable once ThrowStatementNotPartOfLogicalFlow
				if(game == null)
					throw new ArgumentNullException("game");
				// ReSharper disable once ThrowStatementNotPartOfLogicalFlow
				if(ship == null)
					throw new ArgumentNullException("ship");

				_game = game;
				_ship = ship;
				// Both centres are captured once, so later part or blueprint edits do not shift
				// the camera target.
				_initialPhysicalLocalCenter = ship.Parts.LocalCenter;
				_initialBlueprintsLocalCenter = ship.BlueprintParts.LocalCenter;
			}
		}
	}
}
