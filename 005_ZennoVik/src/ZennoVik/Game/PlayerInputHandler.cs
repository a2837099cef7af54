using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Pooling;
using Halfling.Serialization;
using ZennoVik.Game.Cameras;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Game
{
    /// <summary>
    /// Handles player input.
    /// </summary>
    internal class PlayerInputHandler
    {
        private IntVector2D? _pendingCommandMouseOriginLoc = null;

        public GameRoot Game { get; }
        public GameRules Rules => Game.Rules;

        public IEnumerable<Ship> CommandableSelectedShips => SelectedShips.Where(s => s.Commands.CanReceiveCommandsFromLocalPlayer);
        public Ship SingleSelectedShip => SelectedShips.Count != 1 ? null : SelectedShips.First();

        /// <summary>
        /// The <see cref="Rect"/> (in world coordinates) of the area where the player
        /// is selecting ships, or <c>null</c> if a selection rectangle isn't being shown.
        /// </summary>
        public Rect? WorldSelectionRect { get; private set; }

        /// <summary>
        /// The ships that are currently selected.
        /// </summary>
        public HashSet<Ship> SelectedShips { get; } = new HashSet<Ship>();
        public Dictionary<Ship, Command> PendingCommands { get; } = new Dictionary<Ship, Command>();

        public Boolean IsPlayerControlEnabled => Game.Gui.GetSelectionState() == null &&
            !Game.Gui.ShipGui.HasToolboxBlockingInput;

        public PlayerInputHandler(GameRoot game)
        {
            if (game == null) throw new ArgumentNullException("game");

            Game = game;

            Game.Ships.Added += OnShipAdded;
            Game.Ships.Removing += OnShipRemoving;
        }

        #region Basic input methods

        /// <summary>
        /// Handles all player input.
        /// </summary>
        public void HandleInput()
        {
            // Perform player input to move a selection rectangle around.
            this.GetPlayerInputState(out Boolean showSelected, out Boolean appendMode,
                out Boolean widgetMode, out Boolean focusMode);

            Boolean selectionHandled = false;

            if (IsPlayerControlEnabled)
            {
                if (focusMode)
                    App.Window.Cursors.CurrentCursor = Rules.Overlays.FocusModeCursor;

                // Before selecting ships, check if the player is issuing commands for widgets,
                // which is something that occurs without having to release the mouse.
                Boolean gotWidgetCommands = InputCommandWidgets(widgetMode, appendMode);

                // If a command was given for a widget, we should assume the player definately
                // doesn't want to select a ship while doing that, so skip selection entirely.
                if (!gotWidgetCommands)
                {
                    InputSelectShips(appendMode, focusMode);

                    selectionHandled = true;

                    // Input ship commands. These occur without releasing the mouse.
                    InputCommandShips(appendMode);
                }
            }

            if (!selectionHandled)
                WorldSelectionRect = null;

            // Move camera to focus on selected ships, if pressed.
            if (SelectedShips.Count > 0 &&
                Inputs.FocusSelected.WasPressed)
            {
                Game.Camera.ViewController.FocusOn(SelectedShips, Inputs.AppendFocus, true);
            }
        }

        /// <summary>
        /// Removes ships from <see cref="PlayerInputHandler.SelectedShips"/> and
        /// <see cref="PlayerInputHandler.PendingCommands"/> if they are insignificant.
        /// This includes ships that have no modules, and ships that are not selectable.
        /// </summary>
        public void CullInsignificantSelectedShips()
        {
            SelectedShips.RemoveWhere(s => !s.Exists && Game.Mode.AllowCullShip(s) || !s.IsSelectableByLocalPlayer);
            PendingCommands.RemoveAll(kvp => !SelectedShips.Contains(kvp.Key));
        }

        /// <summary>
        /// Selects only the specified ship.
        /// </summary>
        /// <param name="ship">The ship to select.</param>
        /// <param name="playSound">If true, plays the selection sound.</param>
        public void SelectSingleShip(Ship ship, Boolean playSound = false)
        {
            SelectedShips.Clear();

            if (ship != null)
            {
                SelectedShips.Add(ship);

                if (playSound)
                    App.Audio.Play(Rules.GameGui.ShipSelectSound, AudioGroups.Interface);
            }
        }

        /// <summary>
        /// Gets the ship that's in the world where the mouse is pointing, if any.
        /// </summary>
        /// <param name="condition">If non-null, also causes a ship to only be found if the condition evaluates
        /// to true for that ship.</param>
        /// <returns>The ship under the cursor, or <c>null</c> if there is none.</returns>
        public Ship GetShipUnderCursor(Predicate<Ship> condition = null)
        {
            if (WorldSelectionRect == null || WorldSelectionRect.Value.Size != Vector2D.Zero)
                return null;

            using (var ships = TempList<Ship>.Alloc())
            {
                GetShipsInRect(WorldSelectionRect.Value.Regularize(), ships, condition);
                return ships.Count > 0 ? ships[0] : null;
            }
        }

        /// <summary>
        /// Gets the ships currently encapsulated by the <see cref="WorldSelectionRect"/> that are
        /// selectable.
        /// </summary>
        /// <param name="focusMode">If true, enables focus mode, which allows all ships to be found
        /// regardless of whether <see cref="Ship.IsSelectableByLocalPlayer"/> is true or not. This
        /// is desirable when focusing the camera.</param>
        /// <param name="found">Where to write found ships.</param>
        public void GetShipsInSelectionRect(Boolean focusMode, ICollection<Ship> found)
        {
            if (WorldSelectionRect != null)
            {
                if (focusMode)
                {
                    // Focus mode selects all ships, even non-selectable and uncommandable ones.
                    GetShipsInRect(WorldSelectionRect.Value.Regularize(),
                        found);
                }
                else
                {
                    GetShipsInRect(WorldSelectionRect.Value.Regularize(),
                        found, ship => ship.IsSelectableByLocalPlayer);
                }
            }
        }

        /// <summary>
        /// Determines whether or not there are any ships in the selected rectangle.
        /// </summary>
        /// <param name="focusMode">If true, enables focus mode, which allows all ships to be found
        /// regardless of whether <see cref="Ship.IsSelectableByLocalPlayer"/> is true or not. This
        /// is desirable when focusing the camera.</param>
        public Boolean HasShipsInSelectedRect(Boolean focusMode)
        {
            using (var ships = TempList<Ship>.Alloc())
            {
                GetShipsInSelectionRect(focusMode, ships);
                return ships.Count > 0;
            }
        }

        /// <summary>
        /// Gets the ships currently encapsulated by the <see cref="WorldSelectionRect"/> that are
        /// commandable.
        /// </summary>
        /// <param name="found">Where to write found ships.</param>
        public void GetCommandableShipsInSelectionRect(ICollection<Ship> found)
        {
            if (WorldSelectionRect != null)
            {
                // Find all shapes we are intersecting with and
                // are commandable.
                GetShipsInRect(WorldSelectionRect.Value.Regularize(),
                    found, ship => ship.Commands.CanReceiveCommandsFromLocalPlayer);
            }
        }

        /// <summary>
        /// Gets the current command context, or <c>null</c> if there isn't one.
        /// </summary>
        public CommandContext GetCommandContext()
        {
            // A ship is under the cursor we want to target...

            Ship targetShip = GetShipUnderCursor();
            if (targetShip == null || SelectedShips.Contains(targetShip))
                return new CommandContext.PointContext(Game.WorldMouseLoc);

            // Merely having any selected ship be able to handle
            // SOME COMMAND CONTEXT makes this valid!

            if (SelectedShips.Any(s => s.Commands.CanExecuteCommands && s.IsEnemiesWith(targetShip)))
                return new CommandContext.ShipContext(targetShip);

            return null;
        }

        #endregion
        #region Overview methods

        /// <summary>
        /// Gets certain values representing the player input status.
        /// </summary>
        /// <param name="showSelected">If true, the player wants the selection rectangle and selected ships
        /// to be shown.</param>
        /// <param name="appendMode">If true, the player wants to add to the existing selection.</param>
        /// <param name="widgetMode">If true, the player wants to control widgets in a quick way, that
        /// can be interrupted at any time.</param>
        /// <param name="focusMode">If true, the player wants to look at the selected ships regardless of
        /// any means.</param>
        public void GetPlayerInputState(out Boolean showSelected, out Boolean appendMode,
            out Boolean widgetMode, out Boolean focusMode)
        {
            appendMode = Inputs.AppendShipSelection;
            focusMode = Inputs.FocusMode;

            showSelected =
                appendMode ||
                focusMode ||

                // The player's mouse is not down.
                !Inputs.DragSelectShips ||

                // Player input is disabled.
                !IsPlayerControlEnabled ||

                // We allow deselection of ships. (full-rect deselect)
                // Consider the rectangle as existing at all times with it's actual value.
                (!Settings.AllowShipDeselection && !this.HasShipsInSelectedRect(false));

            widgetMode = appendMode;
        }

        #endregion

        /// <summary>
        /// Inputs commands for widgets, that don't conflict with anything else.
        /// They are always willing to be interrupted.
        /// </summary>
        /// <returns>True iff one or more ships received commands for widgets.</returns>
        private Boolean InputCommandWidgets(Boolean widgetMode, Boolean appendMode)
        {
            Single uScale = Game.Camera.UniformScale;

            Boolean gotWidgetCommands = false;
            foreach (Ship ship in this.CommandableSelectedShips)
            {
                gotWidgetCommands = ship.Commands.InputCommands(Game.WorldMouseLoc, uScale, Game.PixelToWorldScale,
                    widgetMode, appendMode) || gotWidgetCommands;
            }

            return gotWidgetCommands;
        }

        /// <summary>
        /// Inputs ship selection.
        /// </summary>
        private void InputSelectShips(Boolean appendMode, Boolean focusMode)
        {
            // Actual selection input.

            Rect? worldSelectionRect = WorldSelectionRect;

            // If a rectangle exists, the mouse button is held down,
            // and selection is not disabled...
            // Allow us to modify the selection.
            if (worldSelectionRect != null && Inputs.DragSelectShips && !Inputs.DragSelectShips.WasPressed)
            {
                Rect rect = worldSelectionRect.Value;
                rect.Right = Game.WorldMouseLoc.X;
                rect.Bottom = Game.WorldMouseLoc.Y;
                WorldSelectionRect = rect;
                return;
            }

            // If player just released the button, we have finished a selection.
            else if (Inputs.DragSelectShips.WasReleased)
            {
                // We must have been assigning a rectangle and still be assigning
                // it to select it.
                if (WorldSelectionRect != null)
                {
                    if (focusMode)
                    {
                        using (var ships = TempList<Ship>.Alloc())
                        {
                            this.GetShipsInSelectionRect(focusMode: true, found: ships);

                            if (ships.Count > 0)
                            {
                                Game.Camera.ViewController.FocusOn(ships, appendMode, true);
                            }
                        }
                    }
                    else
                    {
                        using (var newShips = TempList<Ship>.Alloc())
                        {
                            this.GetShipsInSelectionRect(focusMode: false, found: newShips);

                            if (Settings.AllowShipDeselection || newShips.Count > 0)
                            {
                                // If we are in append mode, simply add so we don't clear.
                                if (!appendMode)
                                    SelectedShips.Clear();

                                Boolean gotShips = false;

                                // Now actually add appropriately.
                                foreach (Ship ship in newShips)
                                {
                                    SelectedShips.Add(ship);
                                    gotShips = true;
                                }

                                if (gotShips)
                                {
                                    App.Audio.Play(Rules.GameGui.ShipSelectSound, AudioGroups.Interface);
                                }
                            }
                        }
                    }
                }
            }

            if (!Game.Gui.Reacted)
                WorldSelectionRect = new Rect(Game.WorldMouseLoc, Vector2D.Zero);
            else
                WorldSelectionRect = null;
        }

        /// <summary>
        /// Inputs ship commands.
        /// </summary>
        private void InputCommandShips(Boolean appendMode)
        {
            if (SelectedShips.Count > 0)
            {
                // Issue commands to all selected ships.
                if (Inputs.IssueCommand.WasPressed)
                {
                    var context = GetCommandContext();
                    foreach (Ship ship in SelectedShips.Where(s => s.Commands.CanExecuteCommands))
                    {
                        var command = ship.Commands.CreateCommand(context, appendMode);
                        if (command != null)
                            PendingCommands[ship] = command;
                    }

                    Command.SeparateCommands(PendingCommands.Values, Game.WorldMouseLoc);
                    _pendingCommandMouseOriginLoc = (IntVector2D)App.Mouse.Location;
                }

                // If the player stopped giving the input...
                else if (Inputs.IssueCommand.WasReleased)
                {
                    Int32 count = 0;
                    foreach (Command command in PendingCommands.Values)
                    {
                        // Give the last time for the command.
                        command.PlayerTimeGiven = App.Clock.Time;

                        // If the command is valid,
                        // give it to the ship.
                        if (command.IsValid()
                            && command.Ship.Commands.CanExecuteCommands)
                        {
                            command.Ship.Commands.GiveCommand(command, appendMode, ref count);
                        }
                    }

                    PendingCommands.Clear();
                    _pendingCommandMouseOriginLoc = null;
                }

                // Adjust the target locations if the player is holding down right-click.
                else if (Inputs.IssueCommand)
                {
                    foreach (Command command in PendingCommands.Values)
                    {
                        command.RightClickAdjust(Game.WorldMouseLoc, (Vector2D)App.Mouse.Location,
                            (Vector2D)_pendingCommandMouseOriginLoc.Value);
                    }
                }
                
                // Player took off input. Reset the command.
                else
                {
                    PendingCommands.Clear();
                    _pendingCommandMouseOriginLoc = null;
                }
            }
            else
            {
                PendingCommands.Clear();
                _pendingCommandMouseOriginLoc = null;
            }
        }

        /// <summary>
        /// Gets the ships currently encapsulated by the specified rectangle.
        /// </summary>
        private void GetShipsInRect(Rect rect, ICollection<Ship> found, Predicate<Ship> condition = null)
        {
            // The rect has a minimum size which is relative to the viewing scale.
            Vector2D minRectSize = new Vector2D(0.4f, 0.4f) * Game.Camera.UniformScale;

            // If the width or height are less than the minimum rect size, Inflate the rather centered to accomodate.
            // 
            // If the rect was negative or zero width, this is un-selectable and would throw an exception from the library.
            // Normally this isn't a problem at any viewing scale.
            Rect safeRect = rect.Inflate(Math.Max(0, (minRectSize.X - rect.Width) / 2),
                Math.Max(0, (minRectSize.Y - rect.Height) / 2));

            Game.Ships.FindIntersectingWith(safeRect, found, ship =>
            {
                if (condition != null && !condition(ship))
                    return false;

                Circle worldBoundingCircle =
                    ship.TransformShapeToWorld(ship.Parts.BoundingCircle.Value);

                return rect.IntersectsWith(worldBoundingCircle);
            });
        }

        private void OnShipAdded(Ship ship)
        {
            ship.StructureContiguity.ShipSplit += OnShipSplit;
        }
        private void OnShipRemoving(Ship ship)
        {
            ship.StructureContiguity.ShipSplit -= OnShipSplit;
        }
        private void OnShipSplit(Ship oldShip, Ship newShip)
        {
            // Automatically select new part, if old part was selected!
            if (SelectedShips.Contains(oldShip))
            {
                if (newShip.IsSignificant)
                    SelectedShips.Add(newShip);
            }
        }
    }
}
