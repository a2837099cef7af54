/*
 * Builds a row of four speed buttons (4x, 2x, 1x and pause) and keeps them in step with the game's
 * pause flag and clock scale. Clicks and hotkeys only request changes on the game state.
 * OnUpdatingUIState then selects the button whose speed matches the current state, so the
 * selection follows the game rather than the last click. Page-Up and Page-Down step through the
 * dictionary's keys, and a paused game counts as speed zero.
 */
using System;
using System.Collections.Generic;

using Halfling;
using Halfling.App;
using Halfling.Gui;
using Halfling.Geometry;
using Halfling.Input;

namespace ZennoVik.Game.Gui;

/// <summary>
/// A horizontal list of buttons to select the game speed.
/// </summary>
class GameSpeedBar : ListBox
{
    #region Fields

    private const int regularButton_Size = 37;

    private readonly GameState _gameState;

    /// <summary>
    /// Keys are speeds, with zero standing for pause; adding the same speed twice would throw in
    /// Add.
    /// </summary>
    private readonly Dictionary<float, ListButton> _gameSpeedButtons = new Dictionary<float, ListButton>();

    #endregion

    #region Constructor

    public GameSpeedBar(GameState gameState)
    {
        if (gameState == null)
            throw new ArgumentNullException("gameState");

        _gameState = gameState;

        DockMode = DockMode.DockedBottom;
        Size = new IntVector2D(0, regularButton_Size);
        MaxSize = Size;
        DrawFlags = DrawFlags.None;
        InputTransparent = true;

        LayoutMode = LayoutMode.StretchedGrid;
        LayoutStretchedMode = LayoutStretchedMode.FillEvenRows;
        ControlPadding = new ControlPadding(2);
        BorderPadding = new BorderPadding(5, 5, 0, 0);

        //Set up the buttons.
        CreateGameSpeedButton(">>>", "4x Speed\n\nHotkeys: Page-Up, Page-Down", 4.0f);
        CreateGameSpeedButton(">>", "2x Speed\n\nHotkeys: Page-Up, Page-Down", 2.0f);
        CreateGameSpeedButton(">", "1x Speed\n\nHotkeys: Page-Up, Page-Down", 1.0f);
        CreateGameSpeedButton("||", "Pause\n\nHotkey: Spacebar", 0.0f);

        //Bind to the game.
        gameState.HandlingHotkeys += OnHandlingHotkeys;
        gameState.UpdatingUIState += OnUpdatingUIState;
    }
    private void CreateGameSpeedButton(string text, string tooltip, float speed)
    {
        var btn = new ListButton
        {
            Size = new IntVector2D(regularButton_Size, 0),
            Text = text,
            ToolTipText = tooltip,
            ToolTip = _gameState.ToolTipLabel,
            DrawFlags = DrawFlags.ChildrenResizeHandles
        };
        Add(btn);
        _gameSpeedButtons.Add(speed, btn);

        btn.Clicked += (param0, param1) =>
        {
            // The pause button requests Paused true; any other speed unpauses and then sets the
            // clock scale, so a click on ">>" gives Paused false and ClockScale 2.
            _gameState.Paused.RequestChange(speed == 0.0f);
            if (speed != 0.0f)
            {
                _gameState.ClockScale.RequestChange(speed);
            }
        };
    }

    #endregion

	#region Event Handlers

	private void OnHandlingHotkeys(object sender, EventArgs e)
    {
        //Pause/resume.
        if (Keyboard.KeyWasPressed(Key.Space))
        {
            _gameState.Paused.RequestChange(!_gameState.Paused);
        }

        //Current speed up/down.
        if (Keyboard.KeyWasPressed(Key.PageDown))
        {
            //Search for the highest speed less than the current one.
            float currentSpeed = _gameState.Paused ? 0.0f : _gameState.ClockScale;
            // float.MinValue marks "no lower speed found". At 2x with keys 4, 2, 1 and 0, the loop
            // ends with 1. When paused (0), no key is lower, so nothing is requested.
            float newSpeed = float.MinValue;
            foreach (float speed in _gameSpeedButtons.Keys)
            {
                if ((speed < currentSpeed) && (speed > newSpeed))
                {
                    newSpeed = speed;
                }
            }

            //Update game state.
            if (newSpeed != float.MinValue)
            {
                if (newSpeed > 0.0f)
                {
                    _gameState.ClockScale.RequestChange(newSpeed);
                }
                else
                {
                    // Stepping down to zero, for example from 1x, pauses the game instead of
                    // setting a zero clock scale, so ClockScale keeps its previous value.
                    _gameState.Paused.RequestChange(true);
                }
            }
        }
        if (Keyboard.KeyWasPressed(Key.PageUp))
        {
            //Search for the lowest speed higher than the current one.
            //If the game is paused, this picks the lowest non-zero speed.
            float currentSpeed = _gameState.Paused ? 0.0f : _gameState.ClockScale;
            float newSpeed = float.MaxValue;
            foreach (float speed in _gameSpeedButtons.Keys)
            {
                if ((speed > currentSpeed) && (speed < newSpeed))
                {
                    newSpeed = speed;
                }
            }

            //Update game state.
            if (newSpeed != float.MaxValue)
            {
                // Unpausing here lets Page-Up from pause resume at the lowest speed, 1x. At 4x no
                // key is higher, so newSpeed stays float.MaxValue and nothing changes.
                _gameState.Paused.RequestChange(false);
                _gameState.ClockScale.RequestChange(newSpeed);
            }
        }
    }

    private void OnUpdatingUIState(object sender, EventArgs e)
    {
        //Check the button that represents the current game state.
        float currentSpeed = _gameState.Paused ? 0.0f : (float)_gameState.ClockScale;
        foreach (var pair in _gameSpeedButtons)
        {
            float speed = pair.Key;
            var speedButton = pair.Value;

            // This is an exact float comparison, so if ClockScale holds a value that is not one of
            // the keys, no button ends up selected.
            speedButton.Selected = (speed == currentSpeed);
        }
    }

	#endregion
}
