/*
 * Lets the player pick a saved-game file to load or name one to save, and hands the chosen path
 * back through the static Show method. The constructor builds a window with a bottom-docked
 * confirm button, a file-name input that is only visible in Save mode, and a list with one button
 * per ".savedgame" file in the saved-games folder. Typing in the input selects the list entry with
 * the same name, and selecting an entry copies its name into the input, so Filename is always
 * built from the input text. Confirming or cancelling records Response, pops this dialog's state
 * and then raises the matching event.
 */
using System;
using System.IO;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Input;
using ZennoVik.Game;

namespace ZennoVik.Menus
{
    /// <summary>
    /// Dialog used to save or load a game.
    /// </summary>
    internal class LoadSaveGameDialog : PopupDialog
    {
        /// <summary>
        /// None stays the value until the player confirms or cancels; Show treats it like Canceled
        /// and returns null.
        /// </summary>
        public enum DialogResponse
        {
            None,
            Confirmed,
            Canceled
        }

        public event EventHandler<EventArgs> Canceled;
        public event EventHandler<EventArgs> Confirmed;

        private const int DEFAULT_WIDTH = 300;
        private const int DEFAULT_HEIGHT = 400;
        /// <summary>
        /// Built once in the static constructor and shared by the name input of every instance.
        /// </summary>
        private static readonly InputButton.InputButtonSettings _gameNameSettings;
        /// <summary>
        /// Only read on confirmation, to decide whether an overwrite prompt is needed.
        /// </summary>
        private readonly LoadSaveGameDialogMode _mode;
        private readonly ListBox<DataButton<string>> _savedGameList;
        private readonly InputButton _savedGameName;

        /// <summary>
        /// Gets the response of this dialog.
        /// </summary>
        public DialogResponse Response { get; private set; }

        /// <summary>
        /// Gets the filename of the selected game.
        /// </summary>
        public string Filename { get { return Paths.SavedGamesFolder / (_savedGameName.Text + ".savedgame"); } }

        /// <summary>
        /// Gives the name input centered, black, 32-point wrapping text that looks the same in
        /// every button state, no click or mouse-enter sound, and the library's default caret
        /// sprites with a 3-pixel caret blinking every half second.
        /// </summary>
        static LoadSaveGameDialog()
        {
            var textSettings = new GuiTextSettings
            {
                XmlFormatting = false,
                Font = DynamicFont.Default,
                Color = Color.Black,
                BackColor = Color.Zero,
                FontSize = 32,
                FontStyle = System.Drawing.FontStyle.Regular,
                HAlignment = HAlignment.Center,
                VAlignment = VAlignment.Center,
                AutoWrap = true
            };

            var buttonSettings = new Button.ButtonSettings
            {
                ControlSettings = Control.ControlSettings.DefaultInput,

                StateNoneTextAppearance = textSettings,
                StateOverTextAppearance = textSettings,
                StateDownTextAppearance = textSettings,
                StateDisabledTextAppearance = textSettings,

                HoldIntervalInit = 0.3f,
                HoldIntervalNorm = 0.05f,
                DoubleClickInterval = 0.5f,

                MouseOverCursor = Button.ButtonSettings.DefaultInput.MouseOverCursor,
                ClickSound = null,
                MouseEnterSound = null
            };

            _gameNameSettings = new InputButton.InputButtonSettings
            {
                ButtonSettings = buttonSettings,

                StateNoneCaretSprite = InputButton.InputButtonSettings.Default.StateNoneCaretSprite,
                StateOverCaretSprite = InputButton.InputButtonSettings.Default.StateOverCaretSprite,
                StateDownCaretSprite = InputButton.InputButtonSettings.Default.StateDownCaretSprite,
                StateDisabledCaretSprite = InputButton.InputButtonSettings.Default.StateDisabledCaretSprite,

                CaretWidth = 3,
                CaretBlinkInterval = 0.5f
            };
        }

        public LoadSaveGameDialog(LoadSaveGameDialogMode mode, string defaultGameName = null)
        {
            _mode = mode;

            // Initialize window box.
            var root = new WindowBox(true, true);
            // The offsets 150 and 200 are half of DEFAULT_WIDTH and DEFAULT_HEIGHT, so the window
            // is centered; an 800 by 600 window puts it at (250, 100).
            root.Location = new IntVector2D((App.Window.Size.X / 2) - 150, (App.Window.Size.Y / 2) - 200);
            root.Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT);
            root.Caption = GetCaption(mode);
            root.BorderPadding = new BorderPadding(10, 10, 10, 10);
            root.ControlPadding = new ControlPadding(10, 10);
            root.LayoutMode = LayoutMode.Fill;
            root.UseStencil = true;

            // Closing the window counts as cancelling.
            root.CloseButton.Clicked += OnCanceled;

            Root = root;

            // Okay button
            var okayBtn = new Button
            {
                DockMode = DockMode.Bottom,
                Size = new IntVector2D(0, 32),
                Text = GetOkayBtnText(mode),
                Enabled = false
            };
            // The button starts disabled; the name input's TextChanged handler sets it to whether
            // the text is non-empty, and selecting a list entry enables it.
            okayBtn.Clicked += OnConfirmed;

            root.Add(okayBtn);

            // Saved game name text box.
            _savedGameName = new InputButton(_gameNameSettings)
            {
                DockMode = DockMode.Bottom,
                Size = new IntVector2D(0, 32),
                Visible = (mode == LoadSaveGameDialogMode.Save),
                CharFilter = new CharFilter(CharFilters.FileName)
            };

            root.Add(_savedGameName);

            _savedGameName.TextChanged += delegate
            {
                // Clears the list selection and reselects the entry whose text matches the typed
                // name ignoring case, so typing an existing save's name highlights it.
                SelectGameWithName(_savedGameName.Text);

                // An empty name disables confirming, even if a list entry was selected just
                // before.
                okayBtn.Enabled = _savedGameName.Text.Length > 0;
            };

            _savedGameList = new ListBox<DataButton<string>>
            {
                DockMode = DockMode.Fill,
                LayoutMode = LayoutMode.VBox,
                LayoutStretchedMode = LayoutStretchedMode.ParentWidth,
                UseStencil = true
            };

            _savedGameList.SelectedChildrenChanged += delegate
            {
                // With nothing selected this handler does nothing, leaving the okay button's state
                // to the name input's handler.
                if (_savedGameList.SelectedChildren.Count > 0)
                {
                    okayBtn.Enabled = true;

                    // Data holds the full file path; GetNameFromFilename turns it into the same
                    // text the entry shows, and putting that in the input makes Filename point
                    // back at this file.
                    var filename = _savedGameList.SelectedChildren[0].Data;
                    _savedGameName.Text = GameState.GetNameFromFilename(filename);
                }
            };

            // Add the list box after the bottom-docked controls so that it fills the remaining space.
            root.Add(_savedGameList);

            // Setup the initial text of the save name.
            if (defaultGameName != null)
            {
                // The TextChanged handler is already attached here but the list is still empty, so
                // matching against this name happens in the loop below instead.
                _savedGameName.Text = GameState.GetNameFromFilename(defaultGameName);
            }

            // Make sure the directory exists.
            if (!Directory.Exists(Paths.SavedGamesFolder))
            {
                // Directory.GetFiles below throws if the folder does not exist.
                Directory.CreateDirectory(Paths.SavedGamesFolder);
            }

            // Create a button for each existing saved game.
            foreach (var filename in Directory.GetFiles(Paths.SavedGamesFolder, "*.savedgame"))
            {
                var button = new DataButton<string>(filename)
                {
                    Size = new IntVector2D(0, 24),
                    Text = GameState.GetNameFromFilename(filename)
                };

                // Double-clicking an entry confirms directly, without going through the okay
                // button.
                button.DoubleClicked += OnConfirmed;

                _savedGameList.Add(button);

                // Preselects the entry matching the default name; unlike SelectGameWithName, this
                // comparison is case-sensitive.
                if (button.Text == _savedGameName.Text)
                {
                    button.Selected = true;
                }
            }
        }

        /// <summary>
        /// Opens the dialog.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> Show(LoadSaveGameDialogMode mode, string defaultGameName = null)
        {
            var dialog = new LoadSaveGameDialog(mode, defaultGameName);
            await App.Controller.PushState(dialog);

            // Once the awaited PushState completes, a confirmed dialog yields the full path from
            // Filename and any other response yields null.
            return (dialog.Response == DialogResponse.Confirmed) ? dialog.Filename : null;
        }

        private void OnCanceled(object sender, EventArgs e)
        {
            // Response is set before the state is popped and before listeners run, so anything
            // reacting to either already sees the final answer.
            Response = DialogResponse.Canceled;
            App.Controller.PopState(this);

            InvokeCanceled();
        }

        private async void OnConfirmed(object sender, EventArgs e)
        {
            // Ask before overwriting an existing saved game.
            if (_mode == LoadSaveGameDialogMode.Save && File.Exists(Filename))
            {
                var result = await OkayCancelDialog.Show("Overwrite existing saved game?", "Okay", "Cancel");
                // Declining returns early, leaving the dialog open with Response unchanged so the
                // player can choose another name.
                if (result != OkayCancelDialog.DialogResponse.Okay)
                {
                    return;
                }
            }

            Response = DialogResponse.Confirmed;
            App.Controller.PopState(this);

            InvokeConfirmed();
        }

        private static string GetCaption(LoadSaveGameDialogMode mode)
        {
            switch (mode)
            {
                case LoadSaveGameDialogMode.Load:
                    return "Load Game";
                case LoadSaveGameDialogMode.Save:
                    return "Save Game";
                default:
                    // Any mode other than Load or Save makes the constructor throw here while it
                    // sets the caption.
                    throw new NotSupportedException("LoadSaveGameDialogMode '" + mode + "' is not supported.");
            }
        }

        private static string GetOkayBtnText(LoadSaveGameDialogMode mode)
        {
            switch (mode)
            {
                case LoadSaveGameDialogMode.Load:
                    return "Load Game";
                case LoadSaveGameDialogMode.Save:
                    // Each mode's button text matches its caption.
                    return "Save Game";
                default:
                    throw new NotSupportedException("LoadSaveGameDialogMode '" + mode + "' is not supported.");
            }
        }

        private void SelectGameWithName(string name)
        {
            // Look for a game with the same name.
            _savedGameList.SelectNone();
            foreach (var button in _savedGameList)
            {
                if (button.Text.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    button.Selected = true;
                    // Stops at the first match, so at most one entry ends up selected.
                    break;
                }
            }
        }

        private void InvokeCanceled()
        {
            // With no subscribers, nothing is raised.
            if (Canceled != null)
            {
                Canceled(this, EventArgs.Empty);
            }
        }

        private void InvokeConfirmed()
        {
            // With no subscribers, nothing is raised.
            if (Confirmed != null)
            {
                Confirmed(this, EventArgs.Empty);
            }
        }
    }
}
