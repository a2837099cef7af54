/*
 * Builds a modal settings screen with five tabs (Display, Audio, Gameplay, Interface, Misc) whose
 * controls are seeded from the current Settings values and App.Window. Most edits are only copied
 * back when Okay is pressed; Cancel pops the dialog without writing them. Enum choices go through
 * DataBinder objects that map list items to values and back, and that mapping is how the chosen
 * value is read when the dialog is applied. Some controls depend on others: window mode enables or
 * disables the monitor and resolution rows, the monitor choice refills the resolution list,
 * edge-pan mode enables its speed slider, and the auto-save toggle enables the interval row. The
 * volume sliders play a preview tone while they are being dragged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Audio;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.Windows;
using ZennoVik.Menus;
using Geometry = Halfling.Geometry;
using Time = Halfling.Timing.Time;

namespace ZennoVik.Menus
{
	/// <summary>
	/// A DialogBase whose widget tree is built entirely in the constructor. Its state lives in the
	/// control fields below, which OnOkayClicked reads when the dialog is applied.
	/// </summary>
	internal class SettingsDialog : DialogBase
	{
		/// <summary>
		/// Decides both which window modes the drop list offers and in what order. A current mode
		/// missing from this list makes the dialog fall back to ResizableWindow.
		/// </summary>
		private static readonly List<WindowMode> SELECTABLE_WINDOW_MODES = new List<WindowMode>
		{
			WindowMode.FullScreen,
			WindowMode.ResizableWindow,
			WindowMode.BorderlessWindow,
		};
		
		private DropList _windowMode;
		/// <summary>
		/// Maps each window-mode list item back to its WindowMode. OnOkayClicked and the selection
		/// handler both use it to read the chosen mode.
		/// </summary>
		private DataBinder<SelectableButton, WindowMode> _windowModeBinding;
		private DropList _monitor;
		private DropList _fullscreenResolution;
		/// <summary>
		/// Bound to a live ListDataSource rather than a fixed list, so the items are rebuilt
		/// whenever a new monitor is picked.
		/// </summary>
		private DataBinder<SelectableButton, Geometry.IntVector2D> _fullscreenResolutionBinding;
		/// <summary>
		/// The VSync options offered, in display order. A current value not listed here falls back
		/// to Off.
		/// </summary>
		private static readonly List<VSyncMode> SELECTABLE_VSYNC_MODES = new List<VSyncMode>
		{
			VSyncMode.Off,
			VSyncMode.On,
			VSyncMode.TripleBuffered,
		};
		
		private DropList _vSync;
		private DataBinder<SelectableButton, VSyncMode> _vSyncBinding;
		private ToggleButton _highDpiMode;
		
		private ScrollBar _masterVolume;
		private ScrollBar _effectsVolume;
		private ScrollBar _interfaceVolume;
		
		private ToggleButton _autoSave;
		private TextEditField _autoSaveInterval;
		private ToggleButton _onShipIndicators;
		private ToggleButton _pauseOnLostFocus;
		private ToggleButton _showTutorials;

		private ToggleButton _lockCursor;
		private DropList _edgePanMode;
		/// <summary>
		/// The edge-pan options offered, in display order. A saved value not listed here falls back
		/// to Analog.
		/// </summary>
		private static readonly List<EdgePanMode> SELECTABLE_EDGE_PAN_MODES = new List<EdgePanMode>
		{
			EdgePanMode.None,
			EdgePanMode.Analog,
			EdgePanMode.EightWay,
		};
		
		private DataBinder<SelectableButton, EdgePanMode> _edgePanModeBinding;
		private ScrollBar _edgePanSpeed;
		private ScrollBar _keyPanSpeed;
		private ScrollBar _keyZoomSpeed;
		private ScrollBar _wheelZoomSpeed;
		private ToggleButton _invertWheelZoom;
		private ToggleButton _wheelZoomAtCursor;
		private ToggleButton _partToolTips;
		
		private ToggleButton _allowShipDeselection;
		private ToggleButton _rightClickDeselect;
		private ToggleButton _preferBlueprintMode;
		
		private ToggleButton _blueprintAutoPause;
		private ToggleButton _buildAutoFocus;
		private ToggleButton _repairAutoFocus;
		private ToggleButton _buildAllowOverwrite;
		private ToggleButton _buildAutoDoors;
		private ToggleButton _repairAutoDoors;
		private ToggleButton _autoHireCrew;
		
		private ToggleButton _checkForNewVersion;
		private ToggleButton _sendMetrics;

		public SettingsDialog()
		{
			ScrollBox contentBox;
			
			// The label is registered as a drop target and then used as the dialog's tooltip
			// display, so tooltips from every control in the tabs show up in it.
			var tooltipDisplay = new ToolTipLabel();
			AddDropTarget(tooltipDisplay);
			ToolTipDisplay = tooltipDisplay;

			// The edges -175, -200, 175, 200 around the centre anchor make a 350 by 400 box.
			var tabBox = new TabBox
			{
				AnchorRect    = AnchorPresets.Center,
				Rect          = Geometry.Rect.FromEdges(-175, -200, 175, 200),
			};
			
			AddChild(tabBox);

			// AddTab returns the scroll box for the new tab. Each Create method then sets that
			// box's layout and fills it, so the tab and its filler call must stay paired in this
			// order.
			contentBox = tabBox.AddTab("Display");
			
			CreateDisplayControls(contentBox);
			
			contentBox = tabBox.AddTab("Audio");
			
			CreateAudioControls(contentBox);

			contentBox = tabBox.AddTab("Gameplay");
			
			CreateGameplayControls(contentBox);
			
			contentBox = tabBox.AddTab("Interface");
			
			CreateInterfaceControls(contentBox);
			
			contentBox = tabBox.AddTab("Misc");
			
			CreateMiscControls(contentBox);

			// Runs after all the tabs exist, so the button row docks to the bottom of the tab box
			// under every tab's content.
			CreateOkayCancelButtons(tabBox);
		}

		/// <summary>
		/// Adds a 50-high row docked at the bottom of the tab box and splits it in half between
		/// Okay and Cancel. The Right of -1 and Left of 1 leave a small gap where the two halves
		/// meet.
		/// </summary>
		private void CreateOkayCancelButtons(TabBox parent)
		{
			var buttonWell = new SimpleBox
			{
				DockMode       = DockMode.Bottom,
				Height         = 50,
				Children       = { BorderPadding = new Borders(2) },
				NineSlice      = { Flags = NineSliceFlags.None },
			};
			
			parent.DockedChildren.Add(buttonWell);
			
			var okayButton = new Button
			{
				PercentileRect = Geometry.Rect.FromEdges(0, 0, 50, 100),
				Right          = -1,
				Text           = "Okay",
			};

			buttonWell.AddChild(okayButton);
			okayButton.Clicked += OnOkayClicked;
				
			var cancelButton = new Button
			{
				PercentileRect = Geometry.Rect.FromEdges(50, 0, 100, 100),
				Left           = 1,
				Text           = "Cancel",
			};
			
			buttonWell.AddChild(cancelButton);
			cancelButton.Clicked += OnCancelClicked;
		}

		/// <summary>
		/// Fills the Display tab. The order here matters: the monitor handler uses the resolution
		/// binding created later, and the window-mode handler is attached before the initial
		/// window-mode selection.
		/// </summary>
		private void CreateDisplayControls(ScrollBox parent)
		{
			// These four layout lines are repeated at the top of every tab filler: children
			// stacked and stretched top to bottom, 8 pixels of padding around the content, 10
			// pixels between widgets, and a vertical scroll bar that is always shown.
			parent.Children.LayoutAlgorithm              = LayoutAlgorithms.StretchTopToBottom;
			parent.DockedChildren.RemainderPadding       = new Borders(8);
			parent.Children.WidgetPadding                = new Vector2D(10, 10);
			parent.ScrollBarController.ShowVertical      = ScrollBarShowMode.Always;
			
			_windowMode = new DropList
			{
				ToolTips = { Text = "The style of window used to display the game." },
			};
			
			// The factory runs once per entry in SELECTABLE_WINDOW_MODES. A mode not covered by
			// the switch would still get a ListItem, but one with no text.
			_windowModeBinding = _windowMode.ListBox.Children.BindToData(SELECTABLE_WINDOW_MODES, 
				(WindowMode mode) =>
				{
					var button = new ListItem();
					
					switch (mode)
					{
						case WindowMode.FullScreen:
							button.Text         = "Full Screen";
							button.ToolTips.Text = "The game will use your entire monitor and allow you to select the display resolution.";
							break;
						
						case WindowMode.ResizableWindow:
							button.Text         = "Resizable Window";
							button.ToolTips.Text = "The game will run in a window on your desktop. You may freely move and resize the window.";
							break;
						
						case WindowMode.BorderlessWindow:
							button.Text         = "Borderless Window";
							button.ToolTips.Text = "The game will use your entire monitor and run at your current desktop resolution. " +
							                       "Use this mode if Full Screen causes problems or if you want a Full Screen-like experience while still being able to quickly switch to other applications.";
							break;
					}

					return button;
				});
			
			// WrapInLabeledBox adds the row to the tab straight away, so the order of these calls
			// sets the row order on screen.
			WrapInLabeledBox(_windowMode, parent, "Window Mode", 40);

			_monitor = new DropList
			{
				ToolTips = { Text = "The monitor on which the game will be played while running in Full Screen or Borderless Window." },
			};
			
			// Every visual state of the monitor button gets the same settings: single-line,
			// left-aligned, clipped text. Setting only some states would let long monitor names
			// wrap or overflow in the others.
			_monitor.StateNormalTextRenderer.AutoWrap        = false;
			_monitor.StateNormalTextRenderer.HAlignment      = HAlignment.Left;
			_monitor.StateNormalTextRenderer.Clip            = true;
			
			_monitor.StateHighlightedTextRenderer.AutoWrap   = false;
			_monitor.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
			_monitor.StateHighlightedTextRenderer.Clip       = true;
			
			_monitor.StatePressedTextRenderer.AutoWrap       = false;
			_monitor.StatePressedTextRenderer.HAlignment     = HAlignment.Left;
			_monitor.StatePressedTextRenderer.Clip           = true;
			
			_monitor.StateDisabledTextRenderer.AutoWrap      = false;
			_monitor.StateDisabledTextRenderer.HAlignment    = HAlignment.Left;
			_monitor.StateDisabledTextRenderer.Clip          = true;

            // A list item's position in this list is used as the monitor index, both in the
            // selection handler and in OnOkayClicked. Only the item whose MonitorInfo.MonitorIndex
            // matches the window's current monitor starts out selected.
            foreach (MonitorInfo monitorInfo in App.Window.GetAvailableMonitors())
            {
    	        var monitorButton = new ListItem();

                monitorButton.Text = monitorInfo.ToString();
    	        _monitor.AddChild(monitorButton);
    	        
                if (monitorInfo.MonitorIndex == App.Window.MonitorIndex)
                {
                    monitorButton.IsSelected = true;
                }
            }

            // A shared, mutable source of resolutions. It starts with
            // App.Window.GetMonitorResolutions() and is refilled by the monitor handler below. The
            // resolution drop list is bound to it, so clearing it and adding to it changes that
            // list's items.
            var monitorResolutions = new ListDataSource<Geometry.IntVector2D>(App.Window.GetMonitorResolutions(), true);
            
            // Attached only after the loop above has made its initial selection. The handler
            // dereferences _fullscreenResolution and its binding, and both are only assigned
            // further down.
            _monitor.ListBox.SelectionManager.WidgetSelected += (sender, e) =>
            {
	            // The selected item's list position is taken as the monitor index. For example,
	            // picking the second monitor entry asks for the resolutions of monitor index 1.
	            int monitorIndex = _monitor.ListBox.Children.IndexOf((SelectableButton)e.Widget);
                monitorResolutions.Clear();
                monitorResolutions.AddRange(App.Window.GetMonitorResolutions(monitorIndex));

                // Keeps the current full-screen resolution selected if the newly picked monitor
                // supports it, and otherwise picks the last entry of the refilled list.
                _fullscreenResolution.SelectedWidget = _fullscreenResolutionBinding.HasWidgetForData(App.Window.FullscreenResolution)   
                                                     ? _fullscreenResolutionBinding.GetWidgetForData(App.Window.FullscreenResolution)
                                                     : _fullscreenResolutionBinding.GetWidgetForData(monitorResolutions.Last());
            };
			
			// The returned row is kept so the window-mode handler can enable or disable the whole
			// Monitor row, label included.
			var fullscreenMonitorBox = WrapInLabeledBox(_monitor, parent, "Monitor", 40);
			
			_fullscreenResolution = new DropList
			{
				ToolTips = { Text = "The resolution at which the game will run when Full Screen is selected above." },
			};
			
			_fullscreenResolutionBinding = _fullscreenResolution.ListBox.Children.BindToData(monitorResolutions, 
				res =>
				{
					var button = new ListItem { Text = $"{res.X} x {res.Y}" };
					return button;
				});
			
			// The same pick as in the monitor handler, applied once to the initial list: the
			// current full-screen resolution if it is listed, otherwise the last entry.
			_fullscreenResolution.SelectedWidget = _fullscreenResolutionBinding.HasWidgetForData(App.Window.FullscreenResolution)   
			                                     ? _fullscreenResolutionBinding.GetWidgetForData(App.Window.FullscreenResolution)
			                                     : _fullscreenResolutionBinding.GetWidgetForData(monitorResolutions.Last());
			
			var fullscreenResolutionBox = WrapInLabeledBox(_fullscreenResolution, parent, "Resolution", 40);
			
            // Resolution is only active for Full Screen, while Monitor is active for Full Screen
            // and Borderless Window. Choosing Resizable Window disables both rows.
            _windowMode.ListBox.SelectionManager.WidgetSelected += (a, b) =>
            {
				WindowMode selectedMode = _windowModeBinding.GetDataForWidget(_windowMode.SelectedWidget);
				
				fullscreenResolutionBox.WidgetActive = selectedMode == WindowMode.FullScreen;
				fullscreenMonitorBox   .WidgetActive = selectedMode != WindowMode.ResizableWindow;
			};
			
			// The window-mode handler is attached above this first selection; this method sets the
			// two rows' active state nowhere else. A current mode missing from
			// SELECTABLE_WINDOW_MODES shows as Resizable Window.
			_windowMode.SelectedWidget = _windowModeBinding.HasWidgetForData(App.Window.WindowMode)
		                               ? _windowModeBinding.GetWidgetForData(App.Window.WindowMode)
		                               : _windowModeBinding.GetWidgetForData(WindowMode.ResizableWindow);
			
			_vSync = new DropList
			{
				ToolTips = {Text = "Whether the game will be synchronized with your monitor's refresh rate, which eliminates tearing but increases input lag."},
			};
			
			_vSyncBinding = _vSync.ListBox.Children.BindToData(SELECTABLE_VSYNC_MODES, 
				(VSyncMode mode) =>
				{
					var button = new ListItem();
					
					switch (mode)
					{
						case VSyncMode.Off:
							button.Text          = "Off";
							button.ToolTips.Text = "The game will not be synchronized with your monitor's refresh rate. " +
							                       "It will run at the maximum possible frame rate and with minimal input lag.";
							break;

						case VSyncMode.On:
							button.Text          = "On";
							button.ToolTips.Text = "The game will be synchronized with your monitor's refresh rate. This will eliminate screen tearing but will also limit the frame rate to your monitor's refresh rate and may increase input lag.";
							break;
						
						case VSyncMode.TripleBuffered:
							button.Text          = "On (Triple-Buffered)";
							button.ToolTips.Text = "This variant of VSync may improve the frame rate but may also increase input lag.";
							break;
					}

					return button;
				});
			
			WrapInLabeledBox(_vSync, parent, "VSync", 40);
			
			// The VSync list has no selection handler, so this only chooses the row shown at open.
			// Off is used when the current mode isn't listed.
			_vSync.SelectedWidget = _vSyncBinding.HasWidgetForData(App.Window.VSync)   
                                  ? _vSyncBinding.GetWidgetForData(App.Window.VSync)
                                  : _vSyncBinding.GetWidgetForData(VSyncMode.Off);
			
			_highDpiMode = new ToggleButton
			{
				Text         = "High D.P.I. Mode",
				ToolTips     = {Text = "If checked, the user interface and gameplay will be rendered at twice the normal scale. This can be useful when playing the game on high-resolution displays."},
				Height = 32,
				IsSelected   = Settings.HighDpiMode,
			};
			
			parent.AddChild(_highDpiMode);
		}

		/// <summary>
		/// Fills the Audio tab with three sliders. Each slider runs from 0 to 1 in steps of 0.1,
		/// starts from its saved volume, and plays a preview tone whenever its value changes.
		/// </summary>
		private void CreateAudioControls(ScrollBox parent)
		{
			parent.Children.LayoutAlgorithm              = LayoutAlgorithms.StretchTopToBottom;
			parent.DockedChildren.RemainderPadding       = new Borders(8);
			parent.Children.WidgetPadding                = new Vector2D(10, 10);
			parent.ScrollBarController.ShowVertical      = ScrollBarShowMode.Always;

			_masterVolume = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls the overall volume of all game sounds and music." },
				MinValue         = 0.0f,
				MaxValue         = 1.0f,
				PageSize         = 0.1f,
				IncrementAmount  = 0.1f,
				Value            = Settings.MasterVolume,
			};
			
			// A fixed 28-pixel paddle is used on every slider in this dialog, so the paddle does
			// not resize with PageSize or the value range.
			_masterVolume.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_masterVolume.Paddle.RectController.PaddlePixelSize      = 28;
			
			_masterVolume.ValueChanged += (sender, args) => { PlayVolumeTone(_masterVolume.Value); };
			
			WrapInLabeledBox(_masterVolume, parent, "Master vol.", 35);

			_effectsVolume = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls the overall volume of all gameplay sound effects." },
				MinValue         = 0.0f,
				MaxValue         = 1.0f,
				PageSize         = 0.1f,
				IncrementAmount  = 0.1f,
				Value            = Settings.EffectsVolume,
			};
			
			_effectsVolume.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_effectsVolume.Paddle.RectController.PaddlePixelSize      = 28;
			
			// Effects and interface previews are scaled by the master slider so the tone matches
			// what would really be heard. For example, master 0.5 and effects 0.8 play the tone at
			// 0.4, while the master slider's own preview uses only its own value.
			_effectsVolume.ValueChanged += (sender, args) => { PlayVolumeTone(_effectsVolume.Value * _masterVolume.Value); };
			
			WrapInLabeledBox(_effectsVolume, parent, "Effects Vol.", 35);

			_interfaceVolume = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls the overall volume of all user interface sounds." },
				MinValue         = 0.0f,
				MaxValue         = 1.0f,
				PageSize         = 0.1f,
				IncrementAmount  = 0.1f,
				Value            = Settings.InterfaceVolume,
			};
			
			_interfaceVolume.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_interfaceVolume.Paddle.RectController.PaddlePixelSize      = 28;

			_interfaceVolume.ValueChanged += (sender, args) => { PlayVolumeTone(_interfaceVolume.Value * _masterVolume.Value); };
			
			WrapInLabeledBox(_interfaceVolume, parent, "Interface Vol.", 35);
		}

		/// <summary>
		/// The preview tone most recently started by PlayVolumeTone. It is reused while it is still
		/// playing, so repeated value changes adjust one sound instead of starting new ones.
		/// </summary>
		private SoundInstance _volTone;

		/// <summary>
		/// Starts the preview sound only when none exists or the last one has stopped; otherwise it
		/// changes the live sound's volume. The stop listener is subscribed whenever a sound is
		/// started, or when looping has to be turned back on. If Loop is still true the listener is
		/// already attached, which avoids subscribing it twice.
		/// </summary>
		private void PlayVolumeTone(float volume)
        {
			if (_volTone == null || _volTone.IsStopped)
			{
				_volTone = App.Audio.Play(ZennoVikApp.Rules.Menus.VolumeAdjustSound,
					AudioGroups.Unscaled, volume, 1.0f, true);
				
				BeforeFrameInput += OnListenForStopVolumeTone;
			}
			else
			{
				_volTone.Volume = volume;
				
				// A tone whose Loop was cleared may still be finishing its last play. Turning
				// looping back on keeps it going for a new drag, and the listener is reattached
				// because it removed itself when it cleared the loop.
				if (!_volTone.Loop)
				{
					_volTone.Loop = true;
					BeforeFrameInput += OnListenForStopVolumeTone;
				}
			}
        }

		/// <summary>
		/// Runs before each frame's input while a preview is active. Once the left mouse button is
		/// up it clears Loop, so the sound ends after its current play, and then it unsubscribes. A
		/// change made without holding the left button therefore stops looping on the first frame.
		/// </summary>
		private void OnListenForStopVolumeTone(object sender, EventArgs e)
        {
			if (!App.Mouse.LeftButton)
			{
				_volTone.Loop = false;
				BeforeFrameInput -= OnListenForStopVolumeTone;
			}
		}
		
		/// <summary>
		/// Fills the Gameplay tab. Its one action with an immediate effect is Reset Tutorials,
		/// which does not wait for Okay.
		/// </summary>
		private void CreateGameplayControls(ScrollBox parent)
		{
			parent.Children.LayoutAlgorithm              = LayoutAlgorithms.StretchTopToBottom;
			parent.DockedChildren.RemainderPadding       = new Borders(8);
			parent.Children.WidgetPadding                = new Vector2D(10, 10);
			parent.ScrollBarController.ShowVertical      = ScrollBarShowMode.Always;

			_autoSave = new ToggleButton
			{
				Text       = "Auto-Save",
				ToolTips   = { Text = "If checked, the game will be automatically saved at regular intervals." },
				Height     = 32,
				IsSelected = Settings.AutoSave,
			};
			
			parent.AddChild(_autoSave);
			
			// Indented 32 pixels from the left so the "Every N minutes" row sits under the
			// Auto-Save toggle.
			var intervalBox = new LayoutBox
			{
				Height        = 28,
				NineSlice     = { Flags = NineSliceFlags.None },
				Children      = { LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight, BorderPadding = new Borders(32, 0, 0, 0) },
			};
			
			parent.AddChild(intervalBox);
			
			var intervalText1 = new Label { Text = "Every ", AutoSize = { AutoWidthMode = AutoSizeMode.Grow } };
			intervalBox.AddChild(intervalText1);
			
			// The character filter limits typing to unsigned decimal input. Even so, the text is
			// re-parsed and clamped by GetAutoSaveInterval both on defocus and on Okay.
			_autoSaveInterval = new TextEditField
			{
				Width             = 50,
				ToolTips          = { Text = "The number of minutes that must elapse since the last save before the game will auto-save." },
				TextEditController = { CharFilter = CharFilters.UnsignedDecimal },
			};
			
			// Seeds the field from the Minutes property of the saved interval.
			_autoSaveInterval.Text = Settings.AutoSaveInterval.Minutes.ToString();
			intervalBox.AddChild(_autoSaveInterval);
			// When focus leaves the field, its text is rewritten from the parsed and clamped
			// interval. Empty text, for example, becomes the minimum interval's minutes.
			_autoSaveInterval.FocusController.Defocused += (a, b) => { _autoSaveInterval.Text = GetAutoSaveInterval().Minutes.ToString(); };

			var intervalText2 = new Label { Text = " minutes", AutoSize = { AutoWidthMode = AutoSizeMode.Grow } };
			intervalBox.AddChild(intervalText2);

			// The interval row's active state follows the Auto-Save toggle, both at open and
			// through its Selected and Deselected events.
			intervalBox.WidgetActive = _autoSave.IsSelected;
			_autoSave.Selected   += (a, b) => { intervalBox.WidgetActive = true; };
			_autoSave.Deselected += (a, b) => { intervalBox.WidgetActive = false; };

			_onShipIndicators = new ToggleButton
			{
				Text       = "On-Ship Indicators",
				ToolTips = { Text = "If checked, displays on-ship indicators such as no-crew, no-ammo, and no-power." },
				Height     = 32,
				IsSelected = Settings.ShowOnShipIndicators,
			};
			
			parent.AddChild(_onShipIndicators);
			
			_pauseOnLostFocus = new ToggleButton
			{
				Text       = "Pause When Window Loses Focus",
				ToolTips   = { Text = "If checked, the game will automatically pause when the user clicks outside of or alt-tabs away from the game." },
				Height     = 32,
				IsSelected = Settings.AutoPauseOnLostFocus,
			};
			
			parent.AddChild(_pauseOnLostFocus);
			
			_showTutorials = new ToggleButton
			{
				Text       = "Show Tutorials",
				ToolTips   = { Text = "If checked, \"How to Play\" tutorials will be displayed during gameplay." },
				Height     = 32,
				IsSelected = Settings.ShowTutorials,
			};
			
			parent.AddChild(_showTutorials);
			
			// Reset the state of all tutorials
			var resetTutorialsButton = new Button { Text = "Reset Tutorials", Height = 32, };
			// Asks for confirmation and resets the tutorials at once if Option1 is returned. This
			// change is not held until Okay, so Cancel does not undo it.
			resetTutorialsButton.Clicked += async (a, b) =>
			{
				if (await TwoButtonDialog.Show("This will cause all tutorials to be displayed again.") == TwoButtonDialog.DialogResponse.Option1)
				{
					Settings.ResetTutorials();
				}
			};
			
			parent.AddChild(resetTutorialsButton);
		}

		/// <summary>
		/// Fills the Interface tab: cursor locking, edge and keyboard panning, zoom speeds and
		/// ship/build toggles. Each is seeded from Settings.
		/// </summary>
		private void CreateInterfaceControls(ScrollBox parent)
		{
			parent.Children.LayoutAlgorithm              = LayoutAlgorithms.StretchTopToBottom;
			parent.DockedChildren.RemainderPadding       = new Borders(8);
			parent.Children.WidgetPadding                = new Vector2D(10, 10);
			parent.ScrollBarController.ShowVertical      = ScrollBarShowMode.Always;
			
			_lockCursor = new ToggleButton
			{
				Text       = "Lock Mouse Cursor",
				ToolTips   = { Text = "If checked, then the mouse cursor won't be able to leave the game window during gameplay. If playing in a Full Screen window, then the cursor won't leave the window regardless of whether this option is selected." },
				Height     = 32,
				IsSelected = Settings.LockCursor,
			};
			
			parent.AddChild(_lockCursor);
			
			_edgePanMode = new DropList
			{
				ToolTips = {Text = "Whether or not and how the view can be panned by moving the mouse cursor to the edge of the screen."},
			};
			
			_edgePanModeBinding = _edgePanMode.ListBox.Children.BindToData(SELECTABLE_EDGE_PAN_MODES, 
				(EdgePanMode mode) =>
				{
					var button = new ListItem();
					
					switch (mode)
					{
						case EdgePanMode.None:
							button.Text          = "Disabled";
							button.ToolTips.Text = "The view will not pan when you move the mouse cursor to the edge of the screen. " +
							                       "It can still be panned using the arrow keys or the middle mouse button.";
							break;

						case EdgePanMode.Analog:
							button.Text          = "Analog";
							button.ToolTips.Text = "When moving the mouse cursor to the edge of the screen, the view will pan in the exact direction drawn from the center of the screen to the mouse cursor.";
							break;
						
						case EdgePanMode.EightWay:
							button.Text          = "Eight-Way";
							button.ToolTips.Text = "When moving the mouse cursor to the edge of the screen, the view will pan in only one of eight directions depending on which side or corner the mouse cursor is touching.";
							break;
					}

					return button;
				});
			
			// The initial selection is made before the speed row exists. This is fine because the
			// edge-pan handler is attached later, and the speed row's starting state is set
			// directly below.
			_edgePanMode.SelectedWidget = _edgePanModeBinding.HasWidgetForData(Settings.EdgePanMode)   
                                        ? _edgePanModeBinding.GetWidgetForData(Settings.EdgePanMode)
                                        : _edgePanModeBinding.GetWidgetForData(EdgePanMode.Analog);
			
			WrapInLabeledBox(_edgePanMode, parent, "Edge Pan", 40);
			
			// No PageSize or IncrementAmount is set on this slider or on the other speed sliders,
			// so those behave as the ScrollBar defaults. Only the value range is set here.
			_edgePanSpeed = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls how fast the view will pan when moving the mouse cursor to the edge of the screen." },
				MinValue         = 10.0f,
				MaxValue         = 100.0f,
				Value            = Settings.EdgePanSpeed,
			};
			
			_edgePanSpeed.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_edgePanSpeed.Paddle.RectController.PaddlePixelSize      = 28;
			
			// A 50 percent label width is used because these labels are longer, leaving 50 percent
			// for the slider.
			var edgePanSpeedBox = WrapInLabeledBox(_edgePanSpeed, parent, "Edge Pan Speed", 50);
			// The speed row is disabled when edge panning is None. It is evaluated once here and
			// again on every later edge-pan selection.
			edgePanSpeedBox.WidgetActive = _edgePanModeBinding.GetDataForWidget(_edgePanMode.SelectedWidget) != EdgePanMode.None;
			
			_edgePanMode.ListBox.SelectionManager.WidgetSelected += 
				(a, b) => { edgePanSpeedBox.WidgetActive = _edgePanModeBinding.GetDataForWidget(_edgePanMode.SelectedWidget) != EdgePanMode.None; };
			
			_keyPanSpeed = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls how fast the view will pan pressing the arrow keys." },
				MinValue         = 10.0f,
				MaxValue         = 100.0f,
				Value            = Settings.KeyboardPanSpeed,
			};
			
			_keyPanSpeed.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_keyPanSpeed.Paddle.RectController.PaddlePixelSize      = 28;
			
			WrapInLabeledBox(_keyPanSpeed, parent, "Key Pan Speed", 50);
			
			_keyZoomSpeed = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls how fast the view will zoom in and out when using the +/- keys." },
				MinValue         = 1.44f,
				MaxValue         = 100.0f,
				Value            = Settings.KeyboardZoomSpeed,
			};
			
			_keyZoomSpeed.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_keyZoomSpeed.Paddle.RectController.PaddlePixelSize      = 28;
			
			WrapInLabeledBox(_keyZoomSpeed, parent, "Key Zoom Speed", 50);
			
			_wheelZoomSpeed = new ScrollBar(ScrollBar.Direction.Right)
			{
				ToolTips         = { Text = "Controls how fast the view will zoom in and out when using the mouse scroll wheel." },
				MinValue         = 1.03f,
				MaxValue         = 1.25f,
				Value            = Settings.MouseWheelZoomSpeed,
			};
			
			_wheelZoomSpeed.Paddle.RectController.PaddleSizeMode      = PaddleSizeMode.FixedPixelSize;
			_wheelZoomSpeed.Paddle.RectController.PaddlePixelSize      = 28;
			
			WrapInLabeledBox(_wheelZoomSpeed, parent, "Wheel Zoom Speed", 50);

			_invertWheelZoom = new ToggleButton
			{
				Text       = "Invert Mouse Wheel Zoom",
				ToolTips     = {Text = "If checked, then the direction when zooming using the mouse scroll wheel will be reversed."},
				Height     = 32,
				IsSelected = Settings.InvertMouseWheelZoom,
			};
			
			parent.AddChild(_invertWheelZoom);

			_wheelZoomAtCursor = new ToggleButton
			{
				Text       = "Mouse Wheel Zoom at Cursor",
				ToolTips   = { Text = "If checked, then zooming the view using the mouse wheel will zoom in and out of the mouse cursor. If not checked, it will zoom in and out of the center of the screen." },
				Height     = 32,
				IsSelected = Settings.MouseWheelZoomAtCursor,
			};
			
			parent.AddChild(_wheelZoomAtCursor);

			_partToolTips = new ToggleButton
			{
				Text       = "Show Ship Part Tool-Tips",
				ToolTips   = { Text = "If checked, then information will be displayed after briefly pausing the mouse cursor over a friendly ship's part in Build mode or an enemy ship's part when targeting." },
				Height     = 32,
				IsSelected = Settings.PartToolTips,
			};
			
			parent.AddChild(_partToolTips);

			_allowShipDeselection = new ToggleButton
			{
				Text       = "Allow Ship Deselection",
				ToolTips   = { Text = "If checked, then left-clicking on empty space will deselect any currently-selected ships." },
				Height     = 32,
				IsSelected = Settings.AllowShipDeselection,
			};
			
			parent.AddChild(_allowShipDeselection);

			_rightClickDeselect = new ToggleButton
			{
				Text       = "Right-Click Deselects Tool",
				ToolTips   = { Text = "If checked, then right-clicking while a tool is selected will deselect that tool." },
				Height     = 32,
				IsSelected = Settings.RightClickDeselect,
			};
			
			parent.AddChild(_rightClickDeselect);

			_preferBlueprintMode = new ToggleButton
			{
				Text       = "Prefer Blueprint Mode",
				ToolTips   = { Text = "If checked, then opening clicking on the Build button will always default to using Blueprint mode." },
				Height     = 32,
				IsSelected = Settings.PreferBlueprintMode,
			};
			
			parent.AddChild(_preferBlueprintMode);

			_blueprintAutoPause = new ToggleButton
			{
				Text       = "Blueprint Auto-Pause",
				ToolTips   = { Text = "If checked, then opening the blueprints panel will automatically pause the game." },
				Height     = 32,
				IsSelected = Settings.BlueprintAutoPause,
			};
			
			parent.AddChild(_blueprintAutoPause);

			_buildAutoFocus = new ToggleButton
			{
				Text       = "Build-Mode Auto-Focus",
				ToolTips   = { Text = "If checked, then opening the build panel will automatically focus the view on the selected ship." },
				Height     = 32,
				IsSelected = Settings.BuildAutoFocus,
			};
			
			parent.AddChild(_buildAutoFocus);

			_repairAutoFocus = new ToggleButton
			{
				Text       = "Repair-Mode Auto-Focus",
				ToolTips   = { Text = "If checked, then opening the repairs panel will automatically focus the view on the selected ship." },
				Height     = 32,
				IsSelected = Settings.RepairAutoFocus,
			};
			
			parent.AddChild(_repairAutoFocus);

			_buildAllowOverwrite = new ToggleButton
			{
				Text       = "Overwrite Existing Parts",
				ToolTips   = { Text = "If checked, then trying to add a part to a ship where another part already exists will overwrite the existing part." },
				Height     = 32,
				IsSelected = Settings.BuildAllowOverwrite,
			};
			
			parent.AddChild(_buildAllowOverwrite);

			_buildAutoDoors = new ToggleButton
			{
				Text       = "Automatically Add Doors",
				ToolTips   = { Text = "If checked, then doors will automatically be added when adding a part to a ship." },
				Height     = 32,
				IsSelected = Settings.BuildAutoDoors,
			};
			
			parent.AddChild(_buildAutoDoors);

			_repairAutoDoors = new ToggleButton
			{
				Text       = "Automatically Rebuild Doors",
				ToolTips   = { Text = "If checked, then rebuilding a destroyed part will automatically rebuild any connecting doors as well." },
				Height     = 32,
				IsSelected = Settings.RepairAutoDoors,
			};
			
			parent.AddChild(_repairAutoDoors);

			_autoHireCrew = new ToggleButton
			{
				Text       = "Automatically Hire Crew",
				ToolTips   = { Text = "If checked, then building or repairing a part that provides beds for crew will automatically hire those crew." },
				Height     = 32,
				IsSelected = Settings.AutoHireCrew,
			};
			
			parent.AddChild(_autoHireCrew);
		}

		/// <summary>
		/// Fills the Misc tab: the version-check toggle, an explanatory label and the metrics
		/// toggle.
		/// </summary>
		private void CreateMiscControls(ScrollBox parent)
		{
			parent.Children.LayoutAlgorithm              = LayoutAlgorithms.StretchTopToBottom;
			parent.DockedChildren.RemainderPadding       = new Borders(8);
			parent.Children.WidgetPadding                = new Vector2D(10, 10);
			parent.ScrollBarController.ShowVertical      = ScrollBarShowMode.Always;
			
			_checkForNewVersion = new ToggleButton
			{
				Text       = "Check For New Versions",
				ToolTips   = { Text = "If checked, then the game will automatically check for newly-released versions on startup." },
				Height     = 32,
				IsSelected = Settings.CheckForNewVersion,
			};
			
			parent.AddChild(_checkForNewVersion);
			
			// XmlFormatting is on so the <b> and <i> tags in the text are treated as formatting.
			// The Grow height mode lets the label become as tall as the wrapped paragraph.
			var privacyPolicy = new Label
			{
				Text = 
					"By default, ZennoVik sends a small amount of <b>completely anonymous</b> gameplay statistics to us " +
					"so that we can improve the game and fix bugs. This data contains <i>absolutely no personally-identifiable information</i>. " +
					"Most games do this without telling you, but we're telling you and giving you the option to turn it off by clicking the button below. " +
					"But please consider leaving this on so that we can make ZennoVik the best game possible.",
				
				TextRenderer =
				{
					XmlFormatting  = true,
					HAlignment     = HAlignment.Left,
					VAlignment     = VAlignment.Top,
					FontSize       = 14,
					Padding        = new Borders(0, 15, 0, 0)
				},
				
				AutoSize = { AutoHeightMode = AutoSizeMode.Grow },
			};
			
			parent.AddChild(privacyPolicy);
			
			_sendMetrics = new ToggleButton
			{
				Text       = "Send Anonymous Metrics",
				ToolTips     = {Text = "If checked, completely anonymous gameplay metrics will be sent to the developer."},
				Height     = 32,
				IsSelected = Settings.EnableMetrics,
			};
			
			parent.AddChild(_sendMetrics);
		}

		/// <summary>
		/// Adds a 32-high row to the parent holding a label and the given widget side by side. The
		/// label takes labelPercWidth percent of the width and the widget takes the rest; for
		/// example 40 gives a 40/60 split. The row is returned so callers can toggle WidgetActive
		/// on the label and control together.
		/// </summary>
		private static LayoutBox WrapInLabeledBox(Widget toWrap, ScrollBox parent, string label, float labelPercWidth)
		{
			var wrapBox = new LayoutBox
			{
				Height        = 32,
				NineSlice     = { Flags = NineSliceFlags.None },
				Children      = { LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight },
			};
			
			parent.AddChild(wrapBox);
			
			var labelWidget = new Label
			{
				PercentileWidth = labelPercWidth,
				Text            = label,
			};
			
			wrapBox.AddChild(labelWidget);

			toWrap.PercentileWidth = (100 - labelPercWidth);
			wrapBox.AddChild(toWrap);

			return wrapBox;
		}

		/// <summary>
		/// Copies every control's value into App.Window and Settings, closes the dialog, and then
		/// logs and reports the new settings. The metrics check must come first, because it
		/// compares the old EnableMetrics value with the checkbox before that value is overwritten
		/// below.
		/// </summary>
		private void OnOkayClicked(object sender, EventArgs e)
		{
			if (Settings.EnableMetrics && !_sendMetrics.IsSelected)
			{
				Metrics.OnMetricsDisabled();
			}
			
			// WINDOW
			App.Window.WindowMode = _windowModeBinding.GetDataForWidget(_windowMode.SelectedWidget);
			
			// Only Full Screen and Borderless Window change this preference. Choosing Resizable
			// Window leaves its previous value in place.
			if (App.Window.WindowMode == WindowMode.FullScreen)
            {
				Settings.PreferBorderlessWindowToggle = false;
            }
            else if (App.Window.WindowMode == WindowMode.BorderlessWindow)
            {
				Settings.PreferBorderlessWindowToggle = true;
            }
            
			App.Window.FullscreenResolution = _fullscreenResolutionBinding.GetDataForWidget(_fullscreenResolution.SelectedWidget);
			// The selected item's position in the monitor list becomes the monitor index, matching
			// how the selection handler picks a monitor's resolutions.
			App.Window.MonitorIndex = _monitor.ListBox.Children.IndexOf(_monitor.SelectedWidget);
			App.Window.VSync        = _vSyncBinding.GetDataForWidget(_vSync.SelectedWidget);
			
			Settings.HighDpiMode = _highDpiMode.IsSelected;
			
			Settings.MasterVolume    = _masterVolume.Value;
			Settings.EffectsVolume   = _effectsVolume.Value;
			Settings.InterfaceVolume = _interfaceVolume.Value;
			
			Settings.AutoSave         = _autoSave.IsSelected;
			// Uses the same parse and clamp as the defocus handler, so text that was never
			// defocused is still normalized. Empty or unparsable text is saved as the minimum
			// interval.
			Settings.AutoSaveInterval = GetAutoSaveInterval();
			
			Settings.ShowOnShipIndicators = _onShipIndicators.IsSelected;
			
			Settings.AutoPauseOnLostFocus = _pauseOnLostFocus.IsSelected;
			Settings.ShowTutorials        = _showTutorials.IsSelected;
			
			Settings.LockCursor          = _lockCursor.IsSelected;
			Settings.EdgePanMode         = _edgePanModeBinding      .GetDataForWidget(_edgePanMode.SelectedWidget);
			Settings.EdgePanSpeed        = _edgePanSpeed.Value;
			Settings.KeyboardPanSpeed    = _keyPanSpeed.Value;
			Settings.KeyboardZoomSpeed   = _keyZoomSpeed.Value;
			Settings.MouseWheelZoomSpeed = _wheelZoomSpeed.Value;
			Settings.InvertMouseWheelZoom = _invertWheelZoom.IsSelected;
			Settings.MouseWheelZoomAtCursor = _wheelZoomAtCursor.IsSelected;
			Settings.PartToolTips        = _partToolTips.IsSelected;
			
			Settings.AllowShipDeselection = _allowShipDeselection.IsSelected;
			Settings.RightClickDeselect   = _rightClickDeselect.IsSelected;
			Settings.PreferBlueprintMode  = _preferBlueprintMode.IsSelected;
			
			Settings.BlueprintAutoPause   = _blueprintAutoPause.IsSelected;
			Settings.BuildAutoFocus       = _buildAutoFocus.IsSelected;
			Settings.RepairAutoFocus      = _repairAutoFocus.IsSelected;
			Settings.BuildAllowOverwrite  = _buildAllowOverwrite.IsSelected;
			Settings.BuildAutoDoors       = _buildAutoDoors.IsSelected;
			Settings.RepairAutoDoors      = _repairAutoDoors.IsSelected;
			Settings.AutoHireCrew         = _autoHireCrew.IsSelected;
			
			Settings.CheckForNewVersion   = _checkForNewVersion.IsSelected;
			Settings.EnableMetrics        = _sendMetrics.IsSelected;

			// Pops the dialog before logging, so Settings already holds every new value when
			// WriteSettingsToLog and OnSettingsChanged run.
			App.Director.PopState(this);
			
			Halfling.Logging.Logger.Log("Settings changed:");
			Settings.WriteSettingsToLog("\t");
			Metrics.OnSettingsChanged();
		}

		/// <summary>
		/// Pops the dialog without writing anything. Tutorials already reset from the Gameplay tab
		/// stay reset.
		/// </summary>
		private void OnCancelClicked(object sender, EventArgs e)
		{
			App.Director.PopState(this);
		}

		/// <summary>
		/// float.TryParse leaves minutes at 0 when parsing fails, and the result is then raised to
		/// at least Settings.MIN_AUTO_SAVE_INTERVAL. For example, "" gives 0 minutes and then the
		/// minimum, while a value above the minimum is kept as typed. The two Time values are
		/// compared through their float conversion.
		/// </summary>
		private Time GetAutoSaveInterval()
		{
			float   minutes;
			float.TryParse(_autoSaveInterval.Text, out minutes);
			
			var interval = Time.FromMinutes(minutes);
			return (Time)Math.Max((float)interval, (float)Settings.MIN_AUTO_SAVE_INTERVAL);
		}
	}
}
