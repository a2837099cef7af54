/*
 * Presents a modal dialog for choosing a saved-game file to load, or naming one to save, and hands
 * the chosen path back to an awaiting caller. The constructor builds a window with a list of
 * existing saved games (newest first), a name field and a confirm button. It wires the field and
 * the list to each other, so typing selects a matching entry and selecting an entry fills in the
 * field. Show pushes the dialog as a director state and, after that await completes, reads
 * Response to return either Filename or null. In save mode, confirming over an existing file first
 * asks whether to overwrite it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using ZennoVik.Game;

namespace ZennoVik.Menus
{
    class LoadSaveGameDialog : DialogBase
    {
        public enum DialogResponse
        {
            None,
            Confirmed,
            Canceled
        }

        /// <summary>
        /// Starts as None and is set by OnConfirmed or OnCanceled just before the dialog pops
        /// itself; Show returns a path only when it is Confirmed.
        /// </summary>
        public DialogResponse           Response
        {
            get;
            private set;
        }

        public event EventHandler<EventArgs>    Canceled;
        public event EventHandler<EventArgs>    Confirmed;

        /// <summary>
        /// Built from the name field's current text rather than the list selection, so a typed name
        /// and a clicked entry both end up here; for example "slot1" gives SavedGamesFolder /
        /// "slot1.savedgame".
        /// </summary>
        public string                   Filename
        {
            get { return Paths.SavedGamesFolder / (_savedGameName.Text + ".savedgame"); }
        }



        private const int               DEFAULT_WIDTH = 350;
        private const int               DEFAULT_HEIGHT = 400;

        private readonly LoadSaveGameDialogMode
                                        _mode;

        private readonly WindowBox              
                                        _window;
        private readonly ListBox<ListItem>     
                                        _savedGameList;
        private readonly TextEditField  _savedGameName;

        public LoadSaveGameDialog(LoadSaveGameDialogMode mode, string defaultGameName = null)
        {
            _mode = mode;

            // Creating the folder first lets the Directory.GetFiles call below succeed on a first
            // run when no saves exist yet.
            if (!Directory.Exists(Paths.SavedGamesFolder))
            {
                Directory.CreateDirectory(Paths.SavedGamesFolder);
            }

            _window = new WindowBox
                {
                    Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT),
                    TitleText = GetTitleText(mode)
                };

            // Escape goes through the close button, so it takes the same cancel path as a click.
            _window.CloseButton.Hotkey = App.Keyboard.CreateHotkey(ViKey.Escape);
            _window.CloseButton.Clicked += OnCanceled;
            this.AddChild(_window);

            var windowLayout = new LayoutBox
                {
                    AnchorRect = AnchorPresets.Fill
                };
            windowLayout.Children.BorderPadding = new Borders(0, 0, 0, 10);
            windowLayout.DockedChildren.BorderPadding = new Borders(10f);
            windowLayout.DockedChildren.WidgetPadding = new Vector2D(10f, 10f);
            _window.AddChild(windowLayout);

            
            // The button starts with input disabled. The name field's TextChanged handler enables
            // it only while the name is non-empty.
            var okayBtn = new Button
                              {
                                  DockMode = DockMode.Bottom,
                                  Height = 32f,
                                  Text = GetOkayBtnText(mode),
                                  Hotkey = App.Keyboard.CreateHotkey(ViKey.Enter),
                                  WidgetInputEnabled = false
                              };

            okayBtn.Clicked += OnConfirmed;
            windowLayout.DockedChildren.Add(okayBtn);

            // The field is active only in save mode; in load mode its text is filled in from list
            // selections.
            _savedGameName = new TextEditField(TextEditField.Style.Single)
                                 {
                                     DockMode = DockMode.Bottom,
                                     Height = 32,
                                     WidgetActive = mode == LoadSaveGameDialogMode.Save
                                 };
            _savedGameName.StateEnabledTextRenderer.FontSize = 20;
            // The filter keeps to file-name characters, because this text becomes part of the
            // saved-game path.
            _savedGameName.TextEditController.CharFilter = new CharFilter(CharFilters.FileName);
            windowLayout.DockedChildren.Add(_savedGameName);


            // Every edit re-runs the case-insensitive lookup in the list and sets the button's
            // input state from the text length.
            _savedGameName.TextChanged += (a, b) =>
                                              {
                                                  SelectGameWithName(_savedGameName.Text);
                                                  okayBtn.WidgetInputEnabled = _savedGameName.Text.Length > 0;
                                              };

            _savedGameList = new ListBox<ListItem>();
            _savedGameList.AnchorRect = AnchorPresets.Fill;

            var gameFiles = new List<string>(Directory.GetFiles(Paths.SavedGamesFolder, "*.savedgame"));
            // The comparison runs f2 against f1, so the most recently written file sorts first.
            gameFiles.Sort((f1, f2) => File.GetLastWriteTime(f2).CompareTo(File.GetLastWriteTime(f1)));

            // Each file becomes an item showing the name from GameRoot.GetNameFromFilename;
            // double-clicking an item confirms at once.
            _savedGameList.Children.BindToData(gameFiles, filename =>
                                                              {
                                                                  var listItem = new ListItem
                                                                                     {
                                                                                         Text = GameRoot.GetNameFromFilename(filename)
                                                                                     };

                                                                  listItem.DoubleClicked += OnConfirmed;

                                                                  return listItem;
                                                              });
            // The button is disabled first and the item's text is then copied into the field. When
            // that assignment raises TextChanged, the field's handler re-enables the button for a
            // non-empty name.
            _savedGameList.SelectionManager.WidgetSelected += (a, b) =>
                                                                  {
                                                                      if (_savedGameList.SelectedWidget != null)
                                                                      {
                                                                          okayBtn.WidgetInputEnabled = false;
                                                                          _savedGameName.Text = _savedGameList.SelectedWidget.Text;
                                                                      }
                                                                  };

            windowLayout.AddChild(_savedGameList);

            // The default is treated as a filename and reduced to a display name; setting it also
            // preselects a matching list entry through TextChanged.
            if (defaultGameName != null)
            {
                _savedGameName.Text = GameRoot.GetNameFromFilename(defaultGameName);
            }

            // Focusing the field and selecting all of its text lets typing replace the suggested
            // name outright.
            if (mode == LoadSaveGameDialogMode.Save)
            {
                _savedGameName.FocusController.RequestFocus();
                _savedGameName.TextSelection.SelectAll();
            }
        }

        public static async Task<string> Show(LoadSaveGameDialogMode mode, string defaultGameName = null)
        {
            var lsgd = new LoadSaveGameDialog(mode, defaultGameName);
            await App.Director.PushState(lsgd);
            // A canceled dialog, or one still at None, yields null.
            return lsgd.Response == DialogResponse.Confirmed ? lsgd.Filename : null;
        }

        protected override void Pushed()
        {
            base.Pushed();

            // Centres the window by subtracting half its size from the screen centre; at the
            // default 350 by 400 that is an offset of (175, 200).
            _window.Location = ScaledBoundsProvider.ScreenRect.Center - _window.Size / 2f;
        }

        private void OnCanceled(object sender, EventArgs e)
        {
            // Response is set before PopState so that Show sees it when its await resumes.
            Response = DialogResponse.Canceled;
            App.Director.PopState(this);

            Canceled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Filename is read at confirm time, so the overwrite check uses whatever name is in the
        /// field at that moment.
        /// </summary>
        private async void OnConfirmed(object sender, EventArgs e)
        {
            if (_mode == LoadSaveGameDialogMode.Save &&
                File.Exists(Filename))
            {
                var result = await TwoButtonDialog.Show("Overwrite existing saved game?");

                // Any answer other than Option1 leaves the dialog open with Response unchanged.
                if (result != TwoButtonDialog.DialogResponse.Option1)
                    return;
            }

            Response = DialogResponse.Confirmed;
            App.Director.PopState(this);

            Confirmed?.Invoke(this, EventArgs.Empty);
        }

        private static string GetTitleText(LoadSaveGameDialogMode mode)
        {
            switch (mode)
            {
                case LoadSaveGameDialogMode.Load:
                    return "Load Game";
                case LoadSaveGameDialogMode.Save:
                    return "Save Game";
                default:
                    throw new NotSupportedException($"LoadSaveGameDialogMode '{mode}' is not supported.");
            }
        }

        private static string GetOkayBtnText(LoadSaveGameDialogMode mode)
        {
            switch (mode)
            {
                case LoadSaveGameDialogMode.Load:
                    return "Load Game";
                case LoadSaveGameDialogMode.Save:
                    return "Save Game";
                default:
                    throw new NotSupportedException($"LoadSaveGameDialogMode '{mode}' is not supported.");
            }
        }

        /// <summary>
        /// Selects the first item whose text matches the name, ignoring case under the current
        /// culture, and clears the selection when nothing matches; for example, typing a new name
        /// deselects any highlighted save.
        /// </summary>
        private void SelectGameWithName(string name)
        {
            foreach (ListItem widget in _savedGameList.Children)
            {
                if (widget.Text.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {   
                    _savedGameList.SelectedWidget = widget;
                    return;
                }
            }

            _savedGameList.SelectedWidget = null;
        }

    }
}
