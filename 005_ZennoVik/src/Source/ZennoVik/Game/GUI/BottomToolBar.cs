using System;

using Halfling.Gui;
using Halfling.Geometry;

namespace ZennoVik.Game.Gui;

/// <summary>
/// The box at the bottom of the game window, which has controls for
///     changing the game state (pausing/resuming, modifying time scale, etc.)
/// </summary>
class BottomToolBar : Box
{
    #region Fields

    private readonly Halfling.Gui.ListButton _blueprintsButton;

    private readonly BlueprintsToolbox _blueprintsToolbox;

    /// <summary>
    /// The list box holding the toolbar's selectable buttons.
    /// At most one of them can be selected at a time.
    /// </summary>
    public ListBox ButtonsBox { get; private set; }

    #endregion
    #region Constructor

    public BottomToolBar(GameState game)
    {
        if (game == null)
            throw new ArgumentNullException("game");

        DockMode = DockMode.DockedBottom;
        AutoHeight = true;
        DrawFlags = DrawFlags.None;
        LayoutMode = LayoutMode.Centered;
        BorderPadding = new BorderPadding(5);

        //Add the game-speed UI.
        //A parent box enforces bounds/size.
        Box speedControlsBox = new Box
        {
            Size = new IntVector2D(175, 0),
            DockMode = DockMode.DockedRight,
            LayoutMode = LayoutMode.Centered,
            DrawFlags = DrawFlags.None,
            InputTransparent = true
        };
        Add(speedControlsBox);
        GameSpeedBar speedControlsContent = new GameSpeedBar(game);
        speedControlsBox.Add(speedControlsContent);

        //Add the list of buttons.
        ButtonsBox = new ListBox
        {
            DockMode = DockMode.DockedBottom,
            AutoHeight = true,
            MinSize = new IntVector2D(0, 50),
            LayoutMode = LayoutMode.Tiled,
            LayoutTiledMode = LayoutTiledMode.LeftToRight_WrapNewRows,
            ControlPadding = new ControlPadding(5),
            BorderPadding = new BorderPadding(0, 0, 0, 3),
            DrawFlags = DrawFlags.None,
            MinSelected = 0,
            MaxSelected = 1
        };
        Add(ButtonsBox);

        _blueprintsToolbox = new BlueprintsToolbox(game);

        _blueprintsButton = new ListButton { Size = new IntVector2D(100, 50), Text = "Blueprints" };
        _blueprintsButton.SelectedChanged += OnBlueprintsButtonSelectedChanged;
        ButtonsBox.Add(_blueprintsButton);
    }

    #endregion
    #region Functions

    /// <summary>
    /// Adds this UI's toolboxes to the specified parent.
    /// This is different from creating them, so that we can create
    /// this component long before we have real access to the parent
    /// (for example if the parent gets cleared and recreated).
    /// </summary>
    public void AddToolboxesTo(Box toolboxParent)
    {
        if (toolboxParent == null)
            throw new ArgumentNullException("toolboxParent");

        toolboxParent.Add(_blueprintsToolbox);
    }

    #region Event Handlers

    private void OnBlueprintsButtonSelectedChanged(object sender,
                                                   PropertyChangedEventArgs e)
    {
        _blueprintsToolbox.Visible = _blueprintsButton.Selected;

        if (_blueprintsButton.Selected)
        {
            _blueprintsToolbox.SelectDefaultTool();
        }
    }

	#endregion

	#endregion
}
