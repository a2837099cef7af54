using System;
using System.Collections.Generic;

using Halfling.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.App;

namespace ZennoVik.Game.Gui;

/// <summary>
/// GUI for selecting and performing actions that alter blueprints.
/// </summary>
class BlueprintsToolbox : WindowBox
{
    #region Fields

    private const int ListButton_Size = 50;
    private const int ListButton_GroupedSize = 84;
    private const int ListButton_Padding = 10;
    private const int Rotator_Size = 50;
    private const int TabButton_Size = 28;
    private const int TabButton_Padding = 2;

    private static readonly WindowBox.WindowSettings _settings;

    private static readonly Button.ButtonSettings _btnSettings;
    private static readonly Button.ButtonSettings _tabBtnSettings;

    private readonly GameState _game;
    private ISelectable _defaultSelected;
    private readonly Button _undoBtn,
                            _redoBtn;

    #endregion
    #region Constructor

    static BlueprintsToolbox()
    {
        _settings = new WindowBox.WindowSettings(WindowBox.WindowSettings.Default);
        {
            Control.ControlSettings controlSettings = new Control.ControlSettings(Control.ControlSettings.Default);
            controlSettings.StateNoneAppearance.Center.VertexColor = new Color(0.0f, 0.0f, 0.0f, 0.6f);
            _settings.BoxSettings.ControlSettings = controlSettings;
        }

        _btnSettings = new Button.ButtonSettings(Button.ButtonSettings.Default);
        {
            Control.ControlSettings controlSettings = new Control.ControlSettings(Control.ControlSettings.Default);
            //Buttons are generally transparent, and become translucent when hovered.
            controlSettings.StateNoneAppearance.Center.VertexColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            controlSettings.StateOverAppearance.Center.VertexColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);
            controlSettings.StateDownAppearance.Center.VertexColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            controlSettings.StateDisabledAppearance.Center.VertexColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            //Add some translucent borders.
            controlSettings.StateNoneAppearance.AllBorders = new Sprite(controlSettings.StateNoneAppearance.BorderBL) { VertexColor = new Color(0.4f, 0.4f, 0.4f, 0.5f) };
            controlSettings.StateOverAppearance.AllBorders = new Sprite(controlSettings.StateOverAppearance.BorderBL) { VertexColor = new Color(0.4f, 0.4f, 0.4f, 0.5f) };
            controlSettings.StateDownAppearance.AllBorders = new Sprite(controlSettings.StateDownAppearance.BorderBL) { VertexColor = new Color(0.6f, 0.6f, 0.6f, 1.0f) };
            controlSettings.StateDisabledAppearance.AllBorders = new Sprite(controlSettings.StateDisabledAppearance.BorderBL) { VertexColor = new Color(0.4f, 0.4f, 0.4f, 0.0f) };

            _btnSettings.StateDisabledTextAppearance.Color *= new Color(1.0f, 1.0f, 1.0f, 0.5f);
            _btnSettings.ControlSettings = controlSettings;
        }
        _tabBtnSettings = new Button.ButtonSettings(_btnSettings);
        {
            //Make selected group-tabs blend into the group contents.
            _tabBtnSettings.ControlSettings.StateDownAppearance.BorderBottom = _tabBtnSettings.ControlSettings.StateDownAppearance.Center;
        }
    }
    public BlueprintsToolbox(GameState game)
        : base(_settings, true, true)
    {
        if (game == null)
            throw new ArgumentNullException("game");
        this._game = game;

        Caption = "Blueprints";
        DockMode = DockMode.DockedBottom;
        DrawFlags = DrawFlags.Foreground | DrawFlags.ChildrenForeground;
        Moveable = false;
        Resizable = false;
        Size = new IntVector2D(0, 157);
        LayoutMode = LayoutMode.Centered;
        BorderPadding = new BorderPadding(10, 10, 10, 0);
        ControlPadding = new ControlPadding(10);
        Visible = false;
        CloseButton.Clicked += OnCloseClicked;

        //Add undo/redo buttons.
        _undoBtn = new Button { DockMode = DockMode.DockedRight, DrawFlags = DrawFlags.Foreground,
                                                Size = new IntVector2D(24, 0), Text = "<",
                                                ToolTipText="Undoes the last change made to the selected ship.\n\nHotkey: Ctrl-Z",
                                                DisabledToolTipText="Nothing to undo.", ToolTip=game.ToolTipLabel };
        TitleBox.Insert(1, _undoBtn);
        _undoBtn.Clicked += (param0, param1) =>
        {
            var curShip = game.GetSingleSelectedShip();
            if (curShip != null)
            {
                game.GetShipInterfaceFor(curShip).RequestUndo();
            }
        };
        _redoBtn = new Button { DockMode=DockMode.DockedRight, DrawFlags=DrawFlags.Foreground,
                                                Size=new IntVector2D(24, 0), Text=">",
                                                ToolTipText="Redoes the last change made to the selected ship.\n\nHotkey: Ctrl-Y",
                                                DisabledToolTipText="Nothing to redo.", ToolTip=game.ToolTipLabel };
        TitleBox.Insert(1, _redoBtn);
        _redoBtn.Clicked += (param0, param1) =>
        {
            var curShip = game.GetSingleSelectedShip();
            if (curShip != null)
            {
                game.GetShipInterfaceFor(curShip).RequestRedo();
            }
        };

        //Area consisting of part-placement stuff.
        Box blueprintsBox = new Box
        {
            DockMode = DockMode.DockedLeft,
            Size = new IntVector2D(170, 0),
            DrawFlags = DrawFlags.None,
            LayoutMode = LayoutMode.Tiled,
            LayoutTiledMode = LayoutTiledMode.Free,
            ControlPadding = new ControlPadding(10)
        };
        Add(blueprintsBox);

        //Add buttons for the player to rotate new parts.
        AddRotators(blueprintsBox);

        //Area at the top: tabs for the part groups.
        ListBox mainBtnsBox = new ListBox(new Box.BoxSettings(Box.BoxSettings.Default)
        {
            VerticalScrollbarIncrementCount = TabButton_Size
        })
        {
            DockMode = DockMode.DockedTop,
            Size = new IntVector2D(0, TabButton_Size),
            DrawFlags = DrawFlags.None,
            LayoutMode = LayoutMode.Tiled,
            LayoutTiledMode = LayoutTiledMode.Free,
            ControlPadding = new ControlPadding(TabButton_Padding, 0)
        };
        Add(mainBtnsBox);

        //Split part buttons into groups; each button goes in a single group.
        var groupBoxes = new Dictionary<string, Box>();
        {
            ISelectable firstSelected = null;

            Box curPartGroup;
            ListButton curBtn;
            foreach (var part in ShipRules.Player.Parts)
            {
                curPartGroup = GetPartGroup(groupBoxes, blueprintsBox, part.EditorGroup, mainBtnsBox);
                curBtn = AddPartButton(part, curPartGroup);
                if (firstSelected == null)
                    firstSelected = curBtn;
            }

            //Add remove-part and remove-door tools.
            AddRemovePartButton(blueprintsBox);
            AddRemoveDoorButton(blueprintsBox);

            //Add door tools.
            var door = ShipRules.Player.Doors;
            var curDoorGroup = GetPartGroup(groupBoxes, blueprintsBox, door.EditorGroup, mainBtnsBox);
            AddDoorButton(door, curDoorGroup);

            //Select the first group tab.
            mainBtnsBox[0].Selected = true;
            //The first part tool is the default until another tool is selected.
            _defaultSelected = firstSelected;
        }

        BeforeInput += OnBeforeInput;
        BeforeDraw += OnBeforeDraw;
        game.Root.BeforeDraw += OnDrawBackgroundMasking;
    }

    #endregion
    #region Functions

    /// <summary>
    /// Selects the default tool, which is the most recently selected tool
    ///     or else the first part tool.
    /// </summary>
    public void SelectDefaultTool()
    {
        _defaultSelected.SettableSelector.SetSelected(_defaultSelected, true);
    }

    /// <summary>
    /// Adds the "Rotate Left/Right" buttons.
    /// </summary>
    /// <param name="box">The box to which to add these buttons.</param>
    private void AddRotators(Box box)
    {
        var rotatorBtnSettings = new Button.ButtonSettings(_btnSettings);
        rotatorBtnSettings.StateNoneTextAppearance.FontSize *= 2;
        rotatorBtnSettings.StateOverTextAppearance.FontSize *= 2;
        rotatorBtnSettings.StateDownTextAppearance.FontSize *= 2;
        rotatorBtnSettings.StateDisabledTextAppearance.FontSize *= 2;

        Button rotateLeftBtn = new Button(rotatorBtnSettings)
        {
            Size = new IntVector2D(Rotator_Size, Rotator_Size),
            Text = "↺",     //Counter-clockwise - https://www.compart.com/en/unicode/U+21BA
            ToolTipText = "Rotates the currently-selected part to the left.\n\nHotkey: &lt;",
            DisabledToolTipText = "The selected part can't be rotated.",
            ToolTip = _game.ToolTipLabel,
            Hotkey = Key.OemCloseBrackets
        };
        box.Add(rotateLeftBtn);
        rotateLeftBtn.Clicked += (param0, param1) => { _game.PartRotation -= 1; };

        Button rotateRightBtn = new Button(rotatorBtnSettings)
        {
            Size = new IntVector2D(Rotator_Size, Rotator_Size),
            Text = "↻",     //Clockwise
            ToolTipText = "Rotates the currently-selected part to the right.\n\nHotkey: >",
            DisabledToolTipText = "The selected part can't be rotated.",
            ToolTip = _game.ToolTipLabel,
            Hotkey = Key.OemOpenBrackets
        };
        box.Add(rotateRightBtn);
        rotateRightBtn.Clicked += (param0, param1) => { _game.PartRotation += 1; };

        _game.UpdatingUIState += (param0, param1) =>
        {
            bool buttonsAreEnabled = _game.GetSelectionState() is SelectionStates.AddPartState addPartState &&
                                     addPartState.ShowRotators;
            rotateLeftBtn.Enabled = buttonsAreEnabled;
            rotateRightBtn.Enabled = buttonsAreEnabled;
        };
    }


    /// <summary>
    /// Adds a Brush-With-Red-X button to the given box.
    /// </summary>
    /// <param name="box">The box to which to add the button.</param>
    private void AddRemovePartButton(Box box)
    {
        ListButton brushButton = new ListButton(_btnSettings)
        {
            Size = new IntVector2D(ListButton_Size, ListButton_Size),
            ToolTipText = "When selected, clicking on a ship's part will destroy that part.\n\nWhen a part is selected, hold alt and click to do the same.\n\nHotkey: E",
            ToolTip = _game.ToolTipLabel,
            DrawFlags = DrawFlags.ChildrenResizeHandles,
            Hotkey = Key.E
        };
        brushButton.SelectedChanged += OnToolSelected;
        brushButton.SetAllStateSprites(_game.Rules.Blueprints.RemovePartSprite);
        box.Add(brushButton);

        _game.StateSelectionGroup.Add(brushButton);
        _game.SelectionStates.Add(brushButton,
                                  new SelectionStates.RemovePartState(_game, false, IntVector2D.One));
    }
    /// <summary>
    /// Adds a Brush-With-Red-X button to the given box.
    /// </summary>
    /// <param name="box">The box to which to add the button.</param>
    private void AddRemoveDoorButton(Box box)
    {
        ListButton btn = new ListButton(_btnSettings)
        {
            Size = new IntVector2D(ListButton_Size, ListButton_Size),
            ToolTipText = "When selected, clicking on a ship's door will destroy that door.\n\nWhen a door part is selected, hold alt and click to do the same.\n\nHotkey: R",
            ToolTip = _game.ToolTipLabel,
            DrawFlags = DrawFlags.ChildrenResizeHandles,
            Hotkey = Key.R
        };
        btn.SelectedChanged += OnToolSelected;
        btn.SetAllStateSprites(_game.Rules.Blueprints.RemoveDoorSprite);
        box.Add(btn);

        _game.StateSelectionGroup.Add(btn);
        _game.SelectionStates.Add(btn,
                                  new SelectionStates.RemoveDoorState(_game, false));
    }


    /// <summary>
    /// Retrieves the <see cref="Box"/> for a given part group,
    ///     creating one if necessary.
    /// If the group name is null, just returns the default box.
    /// </summary>
    /// <param name="groupBoxes">The list of existing group boxes.</param>
    /// <param name="defaultBox">
    /// The box to return for parts that don't belong in any group.
    /// </param>
    /// <param name="groupName">The name of the group.</param>
    /// <param name="groupButtonsBox">
    /// The box containing group buttons which the user can select to view a group.
    /// Used to instantiate a new group.
    /// </param>
    private Box GetPartGroup(Dictionary<string, Box> groupBoxes,
                             Box defaultBox, string groupName,
                             ListBox groupButtonsBox)
    {
        if (groupName == null)
        {
            return defaultBox;
        }
        else
        {
            if (!groupBoxes.TryGetValue(groupName, out Box groupBox))
            {
                groupBoxes.Add(groupName,
                               groupBox = AddPartGroup(groupName, groupButtonsBox));
            }

            return groupBox;
        }
    }
    /// <summary>
    /// Adds a part group, returning the final group for adding parts to.
    /// </summary>
    /// <param name="groupName">The name of the group to add.</param>
    /// <param name="groupButtonsBox">
    /// The box containing group buttons which the user can select to view a group.
    /// </param>
    private Box AddPartGroup(string groupName, ListBox groupButtonsBox)
    {
        //Add a button for the group.
        var groupButton = new ListButton(_tabBtnSettings)
        {
            DrawFlags = DrawFlags.ChildrenResizeHandles,
            Size = new IntVector2D(100, TabButton_Size),
            Text = groupName
        };
        groupButtonsBox.Add(groupButton);

        //Create a box that will be viewable while this group's button is selected.
        var partsBox = new Box(new Box.BoxSettings(Box.BoxSettings.Default)
            {
                VerticalScrollbarIncrementCount = ListButton_GroupedSize + ListButton_Padding
            })
        {
            DockMode = DockMode.DockedFill,
            DrawFlags = DrawFlags.None,
            LayoutMode = LayoutMode.Tiled,
            LayoutTiledMode = LayoutTiledMode.Free,
            ControlPadding = new ControlPadding(ListButton_Padding),
            AutoScrollbars = true,
            Visible = false
        };
        Add(partsBox);

        //Subscribe to the group button.
        groupButton.SelectedChanged += (param0, param1) =>
        {
            partsBox.Visible = groupButton.Selected;
        };

        return partsBox;
    }

    /// <summary>
    /// Adds a button in the given group for a given part to place in the ship.
    /// </summary>
    /// <param name="part">The part that can be added by this button.</param>
    /// <param name="box">The box to which to add the button.</param>
    private ListButton AddPartButton(PartRules part, Box box)
    {
        ListButton newPartButton = new ListButton(_btnSettings)
        {
            DrawFlags = DrawFlags.ChildrenResizeHandles,
            Size = (part.EditorGroup == null) ? new IntVector2D(ListButton_Size, ListButton_Size) : new IntVector2D(ListButton_GroupedSize, ListButton_GroupedSize),
            SpriteSizeMode = SpriteSizeMode.Fit,
            ToolTipText = part.GetTooltipText(),
            ToolTip = _game.ToolTipLabel,
            Hotkey = part.EditorHotkey
        };
        newPartButton.SelectedChanged += OnToolSelected;
        newPartButton.SetAllStateSprites(part.EditorIcon);
        box.Add(newPartButton);

        _game.StateSelectionGroup.Add(newPartButton);
        _game.SelectionStates.Add(newPartButton,
                                  new SelectionStates.AddPartState(_game, false, part));
        return newPartButton;
    }
    /// <summary>
    /// Adds a button to the given group for doors.
    /// </summary>
    private void AddDoorButton(DoorRules door, Box box)
    {
        ListButton newButton = new ListButton(_btnSettings)
        {
            DrawFlags = DrawFlags.ChildrenResizeHandles,
            Size = (door.EditorGroup == null) ? new IntVector2D(ListButton_Size, ListButton_Size) : new IntVector2D(ListButton_GroupedSize, ListButton_GroupedSize),
            SpriteSizeMode = SpriteSizeMode.Fit,
            ToolTipText = door.GetTooltipText(),
            ToolTip = _game.ToolTipLabel,
            Hotkey = door.EditorHotkey
        };
        newButton.SelectedChanged += OnToolSelected;
        newButton.SetAllStateSprites(door.EditorIcon);
        box.Add(newButton);

        _game.StateSelectionGroup.Add(newButton);
        _game.SelectionStates.Add(newButton,
                                  new SelectionStates.AddDoorState(_game, false, door));
    }


    #region Event Handlers

    private void OnToolSelected(object sender, PropertyChangedEventArgs e)
    {
        ISelectable asSelectable = (ISelectable)sender;
        if (asSelectable.SettableSelector.GetSelected(asSelectable))
        {
            _defaultSelected = asSelectable;
        }
    }

    private void OnCloseClicked(object sender, EventArgs e)
    {
        _game.ClearSelectionState();
    }

    private void OnBeforeInput(object sender, EventArgs e)
    {
        //Update undo/redo buttons.
        var curShip = _game.GetSingleSelectedShip();
        _undoBtn.Enabled = (curShip != null) && curShip.BlueprintHistory.CanUndo;
        _redoBtn.Enabled = (curShip != null) && curShip.BlueprintHistory.CanRedo;

        //Check undo/redo hotkeys.
        if (_undoBtn.Enabled)
        {
            if (Keyboard.KeysWerePressed(Key.LeftControl, Key.Z))
            {
                _game.GetShipInterfaceFor(curShip).RequestUndo();
            }
        }
        if (_redoBtn.Enabled)
        {
            if (Keyboard.KeysWerePressed(Key.LeftControl, Key.Y) ||
                Keyboard.KeysWerePressed(Key.LeftControl, Key.LeftShift, Key.Z))
            {
                _game.GetShipInterfaceFor(curShip).RequestRedo();
            }
        }
    }
    private void OnBeforeDraw(object sender, EventArgs e)
    {
        //Draw edited ships.
        _game.GameRoot.ShowBlueprints = true;
    }

    private void OnDrawBackgroundMasking(object sender, EventArgs e)
    {
        if (!Visible)
        {
            return;
        }

        //Mask out the camera's drawings in the area where
        //    this window is drawn.
        var sprite = GetCurAppearance().Center;
        var rect = AbsolutePosition;
        var fullScreenRect = IntRect.FromEdges(rect.Left, rect.Bottom, rect.Right, Window.Size.Y);
        DrawTile(sprite, Vector2D.One, fullScreenRect, DrawFlags.Background | DrawFlags.ChildrenForeground | DrawFlags.ChildrenBackground);
    }

    #endregion

    #endregion
}
