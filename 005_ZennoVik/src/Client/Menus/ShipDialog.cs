/*
 * Runs a popup dialog where the player picks a saved ship to load, or types a name to save under,
 * and returns the ship's file path. Show builds the dialog, pushes it as an app state and awaits
 * that push. Afterward it returns ShipFilename only if Response is Confirmed, and null otherwise.
 * While the dialog is pushed, it mirrors the shared saved-ship library as a tiled list of icon
 * buttons, following the library's add and remove events until Popped. The name field and the list
 * selection feed each other: typing a name selects the matching button, selecting a button fills
 * in the name, and either one enables the okay button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Assets;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Button;
using Halfling.Gui.InputButton;
using Halfling.Gui.Label;
using Halfling.Gui.Progress;
using Halfling.Gui.Text;
using Halfling.Gui.Texture;
using Halfling.Gui.WindowBar;
using Halfling.Gui.WindowBox;
using Halfling.Gui.WindowFrame;
using Halfling.Input;
using Halfling.Input.KeyboardEvents;
using Halfling.Timing;
using Halfling.Graphics;
using Halfling.Graphics.Shading;
using Halfling.Graphics.Text;
using ZennoVik.Cloud;
using ZennoVik.Game;
using ZennoVik.Ships;

namespace ZennoVik.Menus
{
	internal class ShipDialog : PopupDialog
	{
		public enum DialogResponse
		{
			None,
			Confirmed,
			Canceled,
		}

		const int DEFAULT_WIDTH = 800;
		const int DEFAULT_HEIGHT = 600;

		/// <summary>
		/// Shared by all dialogs and built once in the static constructor.
		/// </summary>
		static readonly ButtonSettings _shipBtnSettings;
		static readonly InputButtonSettings _shipNameSettings;

		#region Events

		public event EventHandler<EventArgs> Canceled;
		public event EventHandler<EventArgs> Confirmed;

		#endregion

		#region Constructors and Properties

		/// <summary>
		/// Ship buttons get white 16pt text at the bottom centre on a half-transparent black
		/// backing, so names sit over the icons. The name field gets black 32pt centred text, the
		/// input cursor, the default caret sprites and a 3px caret that blinks every half second.
		/// </summary>
		static ShipDialog()
		{
			var shipBtnTextAppearance = new GuiTextSettings
			{
				XmlFormatting = false,
				Font = DynamicFont.Default,
				Color = Color.White,
				BackColor = new Color(0, 0, 0, 0.5f),
				FontSize = 16,
				FontStyle = System.Drawing.FontStyle.Regular,
				HAlignment = HAlignment.Center,
				VAlignment = VAlignment.Bottom,
				AutoWrap = true,
			};
			_shipBtnSettings = new ButtonSettings
			{
				ControlSettings = ControlSettings.Default,
				
				StateNoneTextAppearance = shipBtnTextAppearance,
				StateOverTextAppearance = shipBtnTextAppearance,
				StateDownTextAppearance = shipBtnTextAppearance,
				StateDisabledTextAppearance = shipBtnTextAppearance,

				HoldIntervalInit = 0.3f,
				HoldIntervalNorm = 0.05f,
				DoubleClickInterval = 0.5f,

				MouseOverCursor = null,

				ClickSound = null,
				MouseEnterSound = null,
			};

			var shipNameTextAppearance = new GuiTextSettings
			{
				XmlFormatting = false,
				Font = DynamicFont.Default,
				Color = Color.Black,
				BackColor = Color.Zero,
				FontSize = 32,
				FontStyle = System.Drawing.FontStyle.Regular,
				HAlignment = HAlignment.Center,
				VAlignment = VAlignment.Center,
				AutoWrap = true,
			};
			var shipNameSettings = new ButtonSettings
			{
				ControlSettings = ControlSettings.DefaultInput,

				StateNoneTextAppearance = shipNameTextAppearance,
				StateOverTextAppearance = shipNameTextAppearance,
				StateDownTextAppearance = shipNameTextAppearance,
				StateDisabledTextAppearance = shipNameTextAppearance,

				HoldIntervalInit = 0.3f,
				HoldIntervalNorm = 0.05f,
				DoubleClickInterval = 0.5f,

				MouseOverCursor = ButtonSettings.DefaultInput.MouseOverCursor, 

				ClickSound = null,
				MouseEnterSound = null,
			};
			_shipNameSettings = new InputButtonSettings
			{
				ButtonSettings = shipNameSettings,

				StateNoneCaretSprite = InputButtonSettings.Default.StateNoneCaretSprite,
				StateOverCaretSprite = InputButtonSettings.Default.StateOverCaretSprite,
				StateDownCaretSprite = InputButtonSettings.Default.StateDownCaretSprite,
				StateDisabledCaretSprite = InputButtonSettings.Default.StateDisabledCaretSprite,

				CaretWidth = 3,
				CaretBlinkInterval = 0.5f,
			};
		}

		readonly ShipDialogMode _mode;
		readonly ToolTipLabel _toolTipLabel;

		readonly ListBox<DataButton<SavedShipLibrary.SavedShip>> _shipsList;
		readonly InputButton _shipName;
		/// <summary>
		/// Lets OnSavedShipRemoved find the button for a library entry. Dictionary.Add throws if
		/// the same entry is added twice, so this map must be emptied whenever the list is.
		/// </summary>
		readonly Dictionary<SavedShipLibrary.SavedShip, DataButton<SavedShipLibrary.SavedShip>> _shipButtons = new Dictionary<SavedShipLibrary.SavedShip, DataButton<SavedShipLibrary.SavedShip>>();

		public DialogResponse Response { get; private set; }
		/// <summary>
		/// Built from the name field even in Load mode, where list selection fills the field. For
		/// example, the name "Viper" gives "Viper.ship.png" under the saved ships folder.
		/// </summary>
		public string ShipFilename { get { return Paths.SavedShipsFolder / (_shipName.Text + ".ship.png"); } }

		public ShipDialog(ShipDialogMode mode, string defaultShipName = null)
		{
			_mode = mode;

			var root = new Box
			{
				PositionMode = PositionMode.Relative,
				DrawFlags = DrawFlags.None,
				LayoutMode = LayoutMode.AbsoluteXY,
				InputTransparent = true,
			};
            Root = root;

			var toolTipLabelSettings = new LabelSettings(LabelSettings.Default)
			{
				ControlSettings =
				{
					StateNoneAppearance =
					{
						Center = new Sprite(null, new Color(0, 0, 0, 0.75f))
					},
				},
				DefaultTextAppearance =
				{
					XmlFormatting = true,
				},
			};
			_toolTipLabel = new ToolTipLabel(toolTipLabelSettings)
			{
				MaxSize = new IntVector2D(200, 10000),
				AutoWidth = true,
				AutoHeight = true,
				DrawFlags = DrawFlags.Border,
				GuiRenderer = PlainGuiRenderer.Instance,
                TextRenderer =
                {
                    HAlignment = HAlignment.Left,
                },
			};
			root.Add(_toolTipLabel);

			var window = new WindowBox(true, true)
			{
				Location = new IntVector2D(App.Window.Size.X / 2 - 400, App.Window.Size.Y / 2 - 300),
				Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT),
				Caption = GetCaption(mode),
				BorderPadding = new BorderPadding(10, 10, 10, 10),
				ControlPadding = new ControlPadding(10, 10),
				LayoutMode = LayoutMode.VerticalTight,
				UseStencil = true,
				AutoRaise = false,
			};
			// Closing the window through its close button counts as a cancel.
			window.CloseButton.Clicked += OnCanceled;
			root.Add(window);

			var buttons = new Box
			{
				DockMode = DockMode.Bottom,
				Size = new IntVector2D(0, 48),
				DrawFlags = DrawFlags.None,
				ControlPadding = new ControlPadding(10, 10),
				LayoutMode = LayoutMode.VerticalTight,
			};
			window.Add(buttons);

			var okayBtn = new Button
			{
				DockMode = DockMode.Left,
				Size = new IntVector2D(128, 0),
				Text = GetOkayBtnText(mode),
				Enabled = false,
			};
			okayBtn.Clicked += OnConfirmed;
			buttons.Add(okayBtn);

			_shipName = new InputButton(_shipNameSettings)
			{
				DockMode = DockMode.Client,
				Visible = (mode == ShipDialogMode.Save),
				CharFilter = new CharFilter(CharFilters.FileName),
				MaxLength = 32,
			};
			buttons.Add(_shipName);
			// Every edit re-selects the matching ship, and clearing the text disables the okay
			// button again.
			_shipName.TextChanged += (_, __) =>
			{
				SelectShipWithName(_shipName.Text);
				okayBtn.Enabled = _shipName.Text.Length > 0;
			};
			
			_shipsList = new ListBox<DataButton<SavedShipLibrary.SavedShip>>
			{
				DockMode = DockMode.Client,
				LayoutMode = LayoutMode.Tiled,
                LayoutTiledMode = LayoutTiledMode.LeftTop,
				UseStencil = true,
			};
			// Reacts only when something is selected, so deselecting leaves the name and the okay
			// button as they were.
			_shipsList.SelectedChildrenChanged += (_, __) =>
			{
				if (_shipsList.SelectedChildren.Count > 0)
				{
					okayBtn.Enabled = true;

					var shipFilename = _shipsList.SelectedChildren[0].Data.Filename;
					_shipName.Text = Ship.GetNameFromFilename(shipFilename);
				}
			};
			window.Add(_shipsList);

			// Raised after the window is added so the tooltip draws on top of it.
			root.Raise(_toolTipLabel);

			// Passed through GetNameFromFilename, so a filename can be given as the default.
			if (defaultShipName != null)
			{
				_shipName.Text = Ship.GetNameFromFilename(defaultShipName);
			}
		}
		#endregion

		/// <summary>
		/// The Confirmed and Canceled events also fire, but callers of Show get the result from the
		/// return value, where null means the dialog was not confirmed.
		/// </summary>
		public static async Task<string> Show(ShipDialogMode mode, string defaultShipName = null)
		{
			var dlg = new ShipDialog(mode, defaultShipName);
			await App.Controller.PushState(dlg);

			if (dlg.Response == DialogResponse.Confirmed) return dlg.ShipFilename;
			return null;
		}

		protected override void Pushed()
		{
			base.Pushed();

			// Existing ships get buttons through the same handler as later additions, before the
			// handler is subscribed to new ones.
			foreach (var savedShip in ZennoVikApp.SavedShipLibrary)
			{
				OnSavedShipAdded(savedShip);
			}

			ZennoVikApp.SavedShipLibrary.ShipAdded += OnSavedShipAdded;
			ZennoVikApp.SavedShipLibrary.ShipRemoved += OnSavedShipRemoved;
		}

		protected override void Popped()
		{
			base.Popped();

			ZennoVikApp.SavedShipLibrary.ShipAdded -= OnSavedShipAdded;
			ZennoVikApp.SavedShipLibrary.ShipRemoved -= OnSavedShipRemoved;

			// Emptying both containers means a later push of the same instance rebuilds the list
			// without adding duplicate keys to _shipButtons.
			_shipsList.Clear();
			_shipButtons.Clear();
		}

		public override void Input()
		{
			//We need to clear this each frame; any tooltips will need to be re-added by the buttons themselves
			_toolTipLabel.SetTipTarget(null);

			base.Input();
		}

		/// <summary>
		/// Pre-selects the new button if its text equals the current name. It then re-sorts the
		/// whole list by ship name using current-culture ordering, which keeps the list
		/// alphabetical after every addition.
		/// </summary>
		private void OnSavedShipAdded(SavedShipLibrary.SavedShip savedShip)
		{
			var btn = new DataButton<SavedShipLibrary.SavedShip>(_shipBtnSettings, savedShip)
			{
				Size = new IntVector2D(128, 128),
				Text = StringTools.EscapeForXml(savedShip.ShipName),
				ToolTipText = GetTooltipFor(savedShip),
				ToolTip = _toolTipLabel,
			};
			btn.SetAllStateSprites(savedShip.Icon128x128);
			btn.DoubleClicked += OnConfirmed;
			_shipsList.Add(btn);
			_shipButtons.Add(savedShip, btn);

			if (btn.Text == _shipName.Text) btn.Selected = true;

			_shipsList.Sort((btn1, btn2) => String.Compare(btn1.Data.ShipName, btn2.Data.ShipName, StringComparison.CurrentCulture));
		}

		private static string GetTooltipFor(SavedShipLibrary.SavedShip savedShip)
		{
			// Uses colour markup because the tooltip label enables XML formatting. For example, a
			// cost of 1500 and 4 crew gives "<green>$1500</green>, <yellow>4 crew</yellow>".
			return "<green>$" + savedShip.Prototype.TotalBlueprintCost + "</green>, " +
				"<yellow>" + savedShip.Prototype.BlueprintParts.TotalCrewToSpawn + " crew</yellow>";
		}

		private void OnSavedShipRemoved(SavedShipLibrary.SavedShip savedShip)
		{
			// The indexer throws KeyNotFoundException for a ship that never got a button.
			var btn = _shipButtons[savedShip];
			_shipsList.Remove(btn);
			_shipButtons.Remove(savedShip);
		}

		private void OnCanceled(object sender, EventArgs e)
		{
			Response = DialogResponse.Canceled;
			App.Controller.PopState(this);
			InvokeCanceled();
		}

		/// <summary>
		/// Declared async void because it is an event handler. In Save mode, an existing file
		/// triggers an overwrite prompt, and any answer other than Okay returns and leaves the
		/// dialog open.
		/// </summary>
		private async void OnConfirmed(object sender, EventArgs e)
		{
			if (_mode == ShipDialogMode.Save && File.Exists(ShipFilename))
			{
				var response = await OkayCancelDialog.Show("Overwrite existing ship?", "Okay", "Cancel");

				if (response != OkayCancelDialog.DialogResponse.Okay) return;
			}

			// Response is set before the pop so that Show reads it once the pushed state ends.
			Response = DialogResponse.Confirmed;
			App.Controller.PopState(this);
			InvokeConfirmed();
		}

		/// <summary>
		/// Any mode other than Load or Save throws, which makes the constructor fail.
		/// </summary>
		private static string GetCaption(ShipDialogMode mode)
		{
			switch (mode)
			{
				case ShipDialogMode.Load:
					return "Load Ship";
				case ShipDialogMode.Save:
					return "Save Ship";
				default:
					throw new NotSupportedException("ShipDialogMode '" + mode + "' is not supported.");
			}
		}

		private static string GetOkayBtnText(ShipDialogMode mode)
		{
			switch (mode)
			{
				case ShipDialogMode.Load:
					return "Load Ship";
				case ShipDialogMode.Save:
					return "Save Ship";
				default:
					throw new NotSupportedException("ShipDialogMode '" + mode + "' is not supported.");
			}
		}

		/// <summary>
		/// Clears the selection, then selects only the first button whose text matches the name,
		/// ignoring case. If nothing matches, nothing stays selected.
		/// </summary>
		private void SelectShipWithName(string name)
		{
			_shipsList.SelectNone();
			foreach (var btn in _shipsList)
			{
				if (btn.Text.Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					btn.Selected = true;
					return;
				}
			}
		}

		private void InvokeCanceled()
		{
			// Copying the handler to a local means an unsubscribe between the null check and the
			// call cannot cause a null invoke.
			var tmp = Canceled;
			if (tmp != null) tmp.Invoke(this, EventArgs.Empty);
		}

		private void InvokeConfirmed()
		{
			var tmp = Confirmed;
			if (tmp != null) tmp.Invoke(this, EventArgs.Empty);
		}
	}
}
