/*
 * Provides an in-game window for editing a ship generator's ordered list of stages and for
 * replacing the currently selected ships with newly generated ones. The constructor adds a
 * title-bar generate button and an options menu for the step display, seed auto-increment and seed
 * value. The constructor also hooks up immediate-mode callbacks that redraw every frame.
 * OnEditorGui lists the stages with per-stage context menus, holds back any delete or move until
 * after its loop, and appends new stages of a chosen subclass. OnGenerateClicked reseeds the
 * shared random source, then swaps each selected ship for a new one built at once or step by step
 * through GenerateShipOverTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZennoVik.Game;
using ZennoVik.Ships.Generators;
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.IO;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Timing;
using Halfling.Particles;
using Halfling.Collections;
using Halfling.Developer;
using Halfling.Random;

namespace ZennoVik.Ships.Generators.Editor
{
    internal class ShipGeneratorEditor : QuickWindowBox
    {
        #region Constants

        /// <summary>
        /// Pace of stepped generation: at 50, each step uses up 0.02 seconds of real time in
        /// GenerateShipOverTime.
        /// </summary>
        const float STEPS_PER_SECOND = 50;

        #endregion

        #region Fields

        private readonly GameRoot _game;
        private readonly ShipGenerator _generator;
        private readonly EditorFactory _editorFactory = new EditorFactory();
        /// <summary>
        /// One random source serves every ship generated by a click, so ships after the first in a
        /// multi-selection get different results from the same seed.
        /// </summary>
        private readonly FastRand _rand = new FastRand();

        /// <summary>
        /// Reseeds _rand on each click, so repeating a seed with auto-increment off repeats the
        /// generated ships.
        /// </summary>
        private ulong _seed;
        private bool _showGenerationSteps;
        private bool _incrementSeed = true;

        #endregion Fields

        #region Methods

        public ShipGeneratorEditor(GameRoot game, ShipGenerator generator)
            : base(null)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            if (generator == null)
                throw new ArgumentNullException("generator");

            _game = game;
            _generator = generator;
            
            this.Size = new IntVector2D(500, 500);
            this.TitleText = generator.ShipName;

            var generateButton = new Button();
            generateButton.Text = " GENERATE! ";
            generateButton.DockMode = DockMode.Right;
            generateButton.AutoSize.AutoWidthMode = AutoSizeMode.MinMax;
            generateButton.ToolTips.InputDisabledText = "Must select one or more ships to replace with a generated ship.";
            generateButton.Clicked += OnGenerateClicked;

            this.TitleBox.DockedChildren.Add(generateButton);

            // Checked before input every frame, so the button, and its disabled tooltip, follow
            // the current selection count.
            generateButton.BeforeFrameInput += (a, b) =>
            {
                generateButton.WidgetInputEnabled = _game.PlayerInput.SelectedShips.Count > 0;
            };

            var optionsMenu = new MenuCategory();
            optionsMenu.Text = "...";
            optionsMenu.DockMode = DockMode.Right;
            
            this.TitleBox.DockedChildren.Add(optionsMenu);

            // The menu body is drawn each frame by OnOptionsMenuGui through its own widget
            // manager.
            optionsMenu.MenuBox.Components.Add(
                new QuickWidgetManager(this.OnOptionsMenuGui, optionsMenu.MenuBox));

            this.QuickWidgetManager.Callback += this.OnEditorGui;
        }

        private void OnOptionsMenuGui(QuickGui gui)
        {
            gui.MenuToggleItem(ToggleButton.Style.CheckBox,
                "Show Steps", ref _showGenerationSteps);
            gui.MenuToggleItem(ToggleButton.Style.CheckBox,
                "Auto Increment Seed", ref _incrementSeed);

            using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
                QuickWidgetModifiers.DisableAutoHeight,
                QuickWidgetModifiers.Height(28),
                QuickWidgetModifiers.AutoWidth,
                QuickWidgetModifiers.MinAutoWidth(150),
                QuickWidgetModifiers.MaxAutoWidth(150)))
            {
                gui.Label(" Seed: ",
                    QuickWidgetModifiers.PercentileWidth(40),
                    QuickWidgetModifiers.TextAlignLeft);
                gui.UInt64EditField(ref _seed,
                    QuickWidgetModifiers.Dock(DockMode.Right),
                    QuickWidgetModifiers.PercentileWidth(60));
            }
        }

        private void OnEditorGui(QuickGui gui)
        {
            gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;

            // Delete and reorder requests are recorded here and applied after the loop, so the
            // stage list never changes while it is being walked. If both are requested in one
            // frame, only the delete is applied.
            int? deleteIndex = null;
            Pair<int, int>? moveIndex = null;

            for (int i = 0; i < _generator.Stages.Count; i++)
            {
                var stage = _generator.Stages[i];

                ContextMenuRef cmRef = null;
                using (gui.ContextMenu(out cmRef))
                {
                    stage.IsEnabled = gui.MenuToggleItem(ToggleButton.Style.CheckBox,
                        "Enabled", stage.IsEnabled);

                    gui.MenuSeparator();

                    if (gui.MenuItem("Delete"))
                        deleteIndex = i;

                    // The first stage offers no Move Up and the last no Move Down, so both swap
                    // indices always stay within the list.
                    if (i > 0 && gui.MenuItem("Move Up"))
                        moveIndex = new Pair<int, int>(i, i - 1);
                    if (i < _generator.Stages.Count - 1 && gui.MenuItem("Move Down"))
                        moveIndex = new Pair<int, int>(i, i + 1);
                }

                // The stage's hash code keys its expanded flag and is handed to the editor
                // factory, so each stage keeps its own UI state across frames.
                string stageHash = stage.GetHashCode().ToString();
                var stageExpanded = gui.GetVariable<bool>(stageHash + ".expanded");

                using (gui.LayoutRegion(null,
                    QuickWidgetModifiers.Height(28),
                    QuickWidgetModifiers.DisableAutoHeight))
                {
                    string name = string.Format("<b>{0}</b> <gray>({1})</gray>", stage.Name, stage.GetType().Name);

                    gui.Label(name,
                        QuickWidgetModifiers.PercentileRect(0, 0, 100, 100),
                        QuickWidgetModifiers.XmlFormatting,
                        QuickWidgetModifiers.TextAlignLeft,
                        cmRef,
                        EditorHelpers.ContextMenuTooltip,
                        stage.IsEnabled ? null :
                            QuickWidgetModifiers.ColorScale(new Color(1, 1, 1, 0.5f)));

                    // Toggles the remembered expanded flag, which decides whether the stage's
                    // property editor is drawn below its header.
                    if (gui.Button(stageExpanded ? "-" : "+",
                        QuickWidgetModifiers.Width(28),
                        QuickWidgetModifiers.Dock(DockMode.Right)))
                    {
                        stageExpanded.Value = !stageExpanded;
                    }
                }

                if (stageExpanded)
                    _editorFactory.OnEditorGui(gui, null, stage, stageHash, EditorFlags.None, false, false);
                
                gui.HorizontalDivider();
            }

            using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
                QuickWidgetModifiers.DisableAutoHeight,
                QuickWidgetModifiers.Height(28)))
            {
                var newStageSubclasses = new List<Type>(
                    EditorHelpers.GetInstantiatableSubclassesOf(typeof(GeneratorStage)));
                var subclassNames = new List<string>(newStageSubclasses.Select(
                    subclass => subclass.Name));
                
                // The chosen type is remembered by name between frames, starting with the first
                // instantiable subclass.
                var newStageType = gui.GetVariable("newStageType", subclassNames[0]);
                // IndexOf gives -1 when the remembered name is not in the list.
                int index = subclassNames.IndexOf(newStageType);

                if (gui.Button(" New ",
                    QuickWidgetModifiers.AutoWidth))
                {
                    _generator.Stages.Add((GeneratorStage)EditorHelpers.CreateNewInstanceOf(
                        newStageSubclasses[index], false));
                }

                gui.DropList(subclassNames, ref index,
                    QuickWidgetModifiers.Width(200));

                // The drop list may change index; a -1 index is stored as null.
                newStageType.Value = index >= 0 ? subclassNames[index] : null;
            }
            
            if (deleteIndex != null)
            {
                // Applied after all stages have been drawn, using the index captured this frame.
                _generator.Stages.RemoveAt(deleteIndex.Value);
            }
            else if (moveIndex != null)
            {
                // Swaps two neighbouring stages, e.g. Move Up on stage 2 swaps positions 2 and 1.
                int fromIndex = moveIndex.Value.First,
                    toIndex = moveIndex.Value.Second;
                var temp = _generator.Stages[fromIndex];
                _generator.Stages[fromIndex] = _generator.Stages[toIndex];
                _generator.Stages[toIndex] = temp;
            }
        }

        private void OnGenerateClicked(object sender, EventArgs eventArgs)
        {
            // A generator with no stages does nothing here, because GenerateShipInSteps would
            // throw.
            if (!_generator.IsValid)
                return;

            // The increment happens before reseeding, so with seed 0 and auto-increment on, the
            // first click generates with seed 1.
            if (_incrementSeed)
                _seed++;

            _rand.Reseed(_seed);

            // Iterates over a copy, because the loop removes ships from SelectedShips and adds new
            // ones to it.
            foreach (var ship in new List<Ship>(_game.PlayerInput.SelectedShips))
            {
                // Captured before removal, so an instantly generated ship can be recentred on the
                // old ship's centre.
                var worldCenter = ship.WorldCenter;

                _game.Ships.Remove(ship, true);
                _game.PlayerInput.SelectedShips.Remove(ship);

                var newShip = new Ship(ShipRules.Player, _generator.ShipName, GetShipPlayerIndex());
                newShip.Location = ship.Location;

                // In step mode the new ship takes only the old Location; WorldCenter is not
                // restored.
                if (_showGenerationSteps)
                    this.GenerateShipOverTime(newShip);
                else
                {
                    _generator.GenerateShipInstantly(newShip, _rand, true);
                    newShip.WorldCenter = worldCenter;
                }

                // In step mode the ship is added while still being built; its remaining steps run
                // on later frames.
                _game.Ships.Add(newShip);
                _game.PlayerInput.SelectedShips.Add(newShip);
            }
        }

        /// <summary>
        /// Pauses the game and blocks this window's input while a ship is built step by step.
        /// Because the method is async void, OnGenerateClicked continues after the first await. The
        /// method runs one step before that point.
        /// </summary>
        private async void GenerateShipOverTime(Ship ship)
        {
            this.WidgetInputEnabled = false;

            bool wasPaused = _game.Paused;
            _game.Paused = true;

            // Each step spends timePerPart from this budget; once the budget reaches zero or less,
            // whole frames are awaited and their real time added. At 30 fps each frame adds about
            // 0.033 s, so the trace goes: -0.02, +0.013, step -0.007, +0.027, step +0.007, step
            // -0.013. That gives one or two steps per frame.
            Time curTimeAvailable = 0;
            Time timePerPart = 1.0f / STEPS_PER_SECOND;

            var progress = _generator.GenerateShipInSteps(ship, _rand, true);

            while (!progress.IsFinished)
            {
                progress.Generate(1);

                curTimeAvailable -= timePerPart;

                while (curTimeAvailable <= 0)
                {
                    await _game.UntilUpdate(1);
                    curTimeAvailable += App.Clock.RealDeltaTime;
                }
            }

            // Restores the earlier pause state instead of always unpausing.
            _game.Paused = wasPaused;
            this.WidgetInputEnabled = true;
        }

        /// <summary>
        /// A negative local player index falls back to player 0.
        /// </summary>
        protected virtual int GetShipPlayerIndex()
        {
            int index = (_game.PlayerState.LocalPlayerIndex);
            return index >= 0 ? index : 0;
        }

        #endregion Methods
    }
}
