using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using ZennoVik.Ships.SavedShipLibrary;
using ZennoVik.Game.Gui;
using ZennoVik.Game.Sandbox.SelectionStates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Game.Sandbox.Gui
{
    /// <summary>
    /// Toolbox with saved ship selection buttons.
    /// </summary>
    internal class ShipsToolbox : WindowBox<DataButton<SavedShip>>
    {
        #region Fields

        /// <summary>
        /// Gets the <see cref="SandboxEditor"/> this ToolBox belongs to.
        /// </summary>
        private readonly SandboxEditor _editor;

        private readonly Dictionary<SavedShip, DataButton<SavedShip>> _shipButtons = new Dictionary<SavedShip, DataButton<SavedShip>>();

        /// <summary>
        /// Tool which is selected by default, as a fallback for when the currently
        /// selected tool gets removed.
        /// </summary>
        private ISelectable _defaultSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="editor">The <see cref="SandboxEditor"/> this GUI toolbox belongs to.</param>
        /// <exception cref="ArgumentNullException">If editor is null.</exception>
        public ShipsToolbox(SandboxEditor editor) : base(minimizable: true, autoCulling: true)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));

            _editor = editor;

            // Init self.
            Caption = "Ships";
            DockMode = DockMode.Right;
            DrawFlags = DrawFlags.Border | DrawFlags.Fill;
            Moveable = true;
            Resizable = true;
            Size = new IntVector2D(258, 0);
            MinSize = new IntVector2D(156,0);
            LayoutMode = LayoutMode.TiledVertical;
            LayoutTiledMode = LayoutTiledMode.Fill;
            AutoScrollbars = true;
            BorderPadding = new BorderPadding(10, 10, 10, 10);
            ControlPadding = new ControlPadding(10, 10);
            UseStencil = true;
            AutoRaise = false;
            Visible = false;

            CloseButton.Clicked += OnCloseClicked;

            // Resync.
            editor.GameState.Pushing += OnPushing;
            editor.GameState.Popping += OnPopping;
            if (editor.GameState.IsOnStateStack)
                OnPushing(editor.GameState, EventArgs.Empty);
        }

        /// <summary>
        /// Selects the default tool (button with this set of tools).
        /// </summary>
        public void SelectDefaultTool()
        {
            if (_defaultSelected != null)
                _defaultSelected.SettableSelector.SetSelected(_defaultSelected, true);
        }

        /// <summary>
        /// Sets the sprite to show to the currently selected tool, if possible.
        /// Uses the NoneState sprite of the currently selected tool for the super
        /// control.
        /// </summary>
        public void SetSpriteToCurrentTool(Control control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));


            if (_defaultSelected != null)
            {
                var selectedControl = (Control)_defaultSelected;

                control.SetAllStateSprites(selectedControl.StateNoneSprite);
                control.SpriteSizeMode = selectedControl.SpriteSizeMode;
            }
            else
                control.SetAllStateSprites(null);
        }

        /// <summary>
        /// Called when a button is selected.
        /// </summary>
        private void OnToolSelected(object sender, PropertyChangedEventArgs e)
        {
            var selectable = (ISelectable)sender;

            if (selectable.SettableSelector.GetSelected(selectable))
                _defaultSelected = selectable;
        }

        private void OnPushing(object sender, EventArgs e)
        {
            // Add existing saved ships.
            foreach (var savedShip in ZennoVikApp.SavedShipLibrary)
                OnSavedShipAdded(savedShip);

            // And subscribe for events.
            ZennoVikApp.SavedShipLibrary.ShipAdded += OnSavedShipAdded;
            ZennoVikApp.SavedShipLibrary.ShipRemoved += OnSavedShipRemoved;
        }

        private void OnPopping(object sender, EventArgs e)
        {
            // Unsubscribe from saved ship events.
            ZennoVikApp.SavedShipLibrary.ShipAdded -= OnSavedShipAdded;
            ZennoVikApp.SavedShipLibrary.ShipRemoved -= OnSavedShipRemoved;

            // Remove all buttons.
            Clear();
            _shipButtons.Clear();
        }

        private void OnSavedShipAdded(SavedShip savedShip)
        {
            // Create button.
            var btn = new DataButton<SavedShip>(savedShip)
            {
                DrawFlags = DrawFlags.All,
                Size = new IntVector2D(66, 66),
                Text = "",
                ToolTipText = GetTooltipFor(savedShip),
                ToolTip = _editor.GameState.ToolTipLabel
            };

            btn.SelectedChanged += OnToolSelected;
            btn.SetAllStateSprites(savedShip.Icon64x64);

            Add(btn);

            // Add tool button to group.
            _editor.GameState.StateSelectionGroup.Add(btn);

            // Add to state selection members.
            var shipPlacer = new PlaceShipState(_editor, savedShip.Prototype);
            _editor.GameState.SelectionStates.Add(btn, shipPlacer);

            if (_defaultSelected == null)
                _defaultSelected = btn;

            _shipButtons.Add(savedShip, btn);

            Sort((btn1, btn2) => String.Compare(btn1.Data.ShipName, btn2.Data.ShipName, StringComparison.CurrentCulture));
        }

        private static string GetTooltipFor(SavedShip savedShip)
        {
            return
                "<b>" + StringTools.EscapeForXml(savedShip.ShipName) + "</b>" + "\n" +
                "<green>$" + savedShip.Prototype.TotalBlueprintCost + "</green>, " +
                "<yellow>" + savedShip.Prototype.BlueprintParts.TotalCrewToSpawn + " crew</yellow>";
        }

        private void OnSavedShipRemoved(SavedShip savedShip)
        {
            // Remove button.
            var btn = _shipButtons[savedShip];
            Remove(btn);
            _shipButtons.Remove(savedShip);

            // Fix up or removed references.
            if (_defaultSelected == btn)
                _defaultSelected = this.FirstOrDefault();
        }

        /// <summary>
        /// Occurs when the close button is clicked.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs e)
        {
            _editor.GameState.ClearSelectionState();
        }

        #endregion
    }
}
