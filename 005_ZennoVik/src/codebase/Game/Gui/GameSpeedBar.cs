/*
 * Builds a row of four game speed buttons (pause, 1x, 2x, 4x) and keeps it in step with the game's
 * pause flag and ClockScale. Each button is stored in a dictionary keyed by its speed. Clicks, the
 * pause toggle hotkey and the step hotkeys all write to GameRoot, and a per-frame hook selects the
 * button whose key equals the current effective speed. Pause is a flag separate from ClockScale,
 * so the effective speed is 0 while paused and ClockScale otherwise.
 */
using System.Collections.Generic;
using Halfling.Gui;
using Halfling.Gui.Components.ToolTips;
using Halfling.Geometry;

namespace ZennoVik.Game.Gui
{
    /// <summary>
    /// Represents the container of game speed controls, such as the pause and play buttons.
    /// </summary>
    internal class GameSpeedBar :
        ListBox
    {
        private readonly GameRoot _game;

        /// <summary>
        /// Keys are speeds, with 0 meaning paused; each key must be unique, since Add throws on a
        /// duplicate.
        /// </summary>
        private readonly Dictionary<float, ListItem> _gameSpeedButtons = new Dictionary<float, ListItem>();

        /// <summary>
        /// Creates a new GameSpeedBar.
        /// </summary>
        /// <param name="game">Game instance.</param>
        /// <param name="gameGui">GameGui instance containing this.</param>
        public GameSpeedBar(GameRoot game, GameGui gameGui)
        {
            if (game == null) { throw new System.ArgumentNullException(nameof(game)); }
            if (gameGui == null) { throw new System.ArgumentNullException(nameof(gameGui)); }

            _game = game;

            ToolTipDisplay = gameGui.ToolTipLabelBelow;

            Size = new IntVector2D(0, 32);
            AutoSize.AutoWidthMode = AutoSizeMode.OppositeResizePerUnused;
            NineSlice.Flags = NineSliceFlags.None;
            BlocksInput = false;
            Children.LayoutAlgorithm = LayoutAlgorithms.StretchLeftToRight;
            Children.WidgetPadding = new Vector2D(2, 2);
            RenderSettings.PerformanceMode = Halfling.Graphics.RenderTrees.RenderPerformanceMode.Dynamic;
            
            CreateGameSpeedButton("||", "Pause\n\nHotkey: Spacebar", 0f);
            CreateGameSpeedButton(">", "1x Speed\n\nHotkeys: Page-Up, Page-Down", 1f);
            CreateGameSpeedButton(">>", "2x Speed\n\nHotkeys: Page-Up, Page-Down", 2f);
            CreateGameSpeedButton(">>>", "4x Speed\n\nHotkeys: Page-Up, Page-Down", 4f);

            this.BeforeInputWhileActive(OnUpdatingUIState);
            this.AfterInputWhileActive(OnHandlingHotkeys);
        }

        private void CreateGameSpeedButton(string text, string tooltip, float speed)
        {
            var button = new ListItem()
            {
                Width = 32f,
                Text = text,
            };
            button.ToolTips.Text = tooltip;
            button.StateNormalNineSlice.Flags = NineSliceFlags.AllEdges;
            button.StateHighlightedNineSlice.Flags = NineSliceFlags.AllEdges;
            button.StatePressedNineSlice.Flags = NineSliceFlags.AllEdges;
            button.StateDisabledNineSlice.Flags = NineSliceFlags.AllEdges;
            button.StateNormalTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Centered;
            button.StateHighlightedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Centered;
            button.StatePressedTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Centered;
            button.StateDisabledTextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Centered;

            AddChild(button);
            _gameSpeedButtons.Add(speed, button);
            // Pausing leaves ClockScale as it was, so toggling pause off later resumes at that
            // scale; any non-zero speed unpauses and sets the scale.
            button.Clicked += (a, b) => { _game.Paused = (speed == 0f); if (speed != 0f) { _game.ClockScale = speed; }; };
        }

        private void OnHandlingHotkeys(object sender, System.EventArgs e)
        {
            if (Inputs.PauseToggle.WasPressed) { _game.Paused = !_game.Paused; }
            if (Inputs.DecreaseSpeed.WasPressed)
            {
                // Pick the largest speed strictly below the current one. From 2x this is 1; from
                // 1x it is 0, which pauses; while paused nothing is lower, so the key does
                // nothing.
                var gameSpeed = _game.Paused ? 0f : _game.ClockScale;
                var closestSpeedToCurrent = float.MinValue;

                foreach (var speed in _gameSpeedButtons.Keys)
                {
                    if (speed < gameSpeed && speed > closestSpeedToCurrent) { closestSpeedToCurrent = speed; }
                }

                if (closestSpeedToCurrent != float.MinValue)
                {
                    // A target of zero sets only the pause flag and keeps the old ClockScale.
                    if (closestSpeedToCurrent > 0f) { _game.ClockScale = closestSpeedToCurrent; }
                    else { _game.Paused = true; }
                }
            }
            if (Inputs.IncreaseSpeed.WasPressed)
            {
                // Pick the smallest speed strictly above the current one. From paused this is 1x,
                // whatever ClockScale was kept during the pause; at 4x nothing is higher.
                var gameSpeed = _game.Paused ? 0f : _game.ClockScale;
                var closestSpeedToCurrent = float.MaxValue;

                foreach (var speed in _gameSpeedButtons.Keys)
                {
                    if (speed > gameSpeed && speed < closestSpeedToCurrent) { closestSpeedToCurrent = speed; }
                }
                if (closestSpeedToCurrent != float.MaxValue) { _game.Paused = false; _game.ClockScale = closestSpeedToCurrent; }
            }
        }

        private void OnUpdatingUIState(object sender, System.EventArgs e)
        {
            UpdateSelectedButton();
        }

        private void UpdateSelectedButton()
        {
            var gameSpeed = _game.Paused ? 0f : _game.ClockScale;

            foreach (var kvp in _gameSpeedButtons)
            {
                var speed = kvp.Key;
                var speedButton = kvp.Value;

                // This is an exact float match, so a ClockScale set elsewhere to a value with no
                // button, such as 3, leaves no button selected.
                if (speed == gameSpeed) { SelectedWidget = speedButton; return; }
            }

            SelectedWidget = null;
        }
    }
}
