/*
 * A window that edits a ship generator's ordered list of stages and replaces the selected owned
 * ships with newly generated ones. The constructor builds the title bar, toolbar, seed row,
 * scrollable stage list and a hidden drop-down listing stage types. Stage edits only set
 * `_needReloadStages`, and the `UpdatingUIState` handler rebuilds the list when that flag is set;
 * the same handler refreshes the Generate button and the seed text. Generating reseeds one shared
 * `Rand` from `_seed`, then fills each new ship either at once or step by step while the game is
 * paused.
 */
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Game;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Network;
using Halfling.Random;
using Halfling.Timing;
using Halfling.Utilities;
using ZennoVik.Game;
using ZennoVik.Game.Sandbox;
using ZennoVik.Networking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships.Generators.Editor
{
    class ShipGeneratorEditor : WindowBox
    {
        /// <summary>
        /// Reseeded from `_seed` once per Generate click, so every selected ship in that click
        /// draws from one continuing random sequence.
        /// </summary>
        private readonly Rand _rand = new Rand();
        /// <summary>
        /// Stepped generation rate: 50 gives one step per 0.02 seconds of real time.
        /// </summary>
        private const float STEPS_PER_SECOND = 50;

        private readonly SandboxEditor _editor;
        private readonly ShipGenerator _generator;
        private readonly Button _generateBtn;
        private readonly CheckButton _showGenerationSteps;
        private readonly InputButton _seedBtn;
        private readonly CheckButton _incrementSeed;
        private readonly Box _stagesBox;
        private readonly Box _addStageOptions;

        /// <summary>
        /// Starts at 0; with auto increment on, the first click raises it before reseeding, so the
        /// first ship uses seed 1.
        /// </summary>
        private ulong _seed;
        /// <summary>
        /// Stage buttons set this flag instead of rebuilding in their own handlers;
        /// `OnUpdatingUIState` does the rebuild, so the list is never cleared while one of its
        /// buttons is still handling a click.
        /// </summary>
        private bool _needReloadStages;

        public ShipGeneratorEditor(SandboxEditor editor, ShipGenerator generator)
            : base(true, true)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");
            if (generator == null)
                throw new ArgumentNullException("generator");

            _editor = editor;
            _generator = generator;

            this.Size = new IntVector2D(500, 500);
            this.Caption = generator.ShipName;
            this.LayoutMode = LayoutMode.Sticky;

            // Keeps stage windows as wide as this window after a resize.
            this.SizeChanged += this.OnSizeChanged;

            var saveBtn = new Button { Text = "Save", DrawFlags = DrawFlags.Full, DockMode = DockMode.Right, Size = new IntVector2D(50, 0) };
            this.TitleBox.Insert(1, saveBtn);
            saveBtn.Clicked += (param0, param1) => _generator.Save();

            _generateBtn = new Button
            {
                Size = new IntVector2D(120, 0),
                Text = "GENERATE!",
                ToolTip = _editor.GameState.ToolTipLabel,
                ToolTipText = "Replaces the selected ships with randomly-generated ships.",
                DisabledToolTipText = "No ships are selected.",
                DockMode = DockMode.Right,
            };
            _generateBtn.Clicked += this.OnGenerateClicked;


            _showGenerationSteps = new CheckButton
            {
                Text = "Show Steps",
                ToolTip = _editor.GameState.ToolTipLabel,
                ToolTipText = "Ships will be generated over time.",
                DockMode = DockMode.Fill,
                DrawFlags = DrawFlags.Full,
            };

            var toolbox = new Box
            {
                Size = new IntVector2D(0, 38),
                DockMode = DockMode.Top,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Sticky,
                BorderPadding = new BorderPadding(10, 10, 10, 0),
                ControlPadding = new ControlPadding(10, 10),
            };
            this.Add(toolbox);
            toolbox.Add(_generateBtn);
            toolbox.Add(_showGenerationSteps);

            var seedInputBox = new Box
            {
                Size = new IntVector2D(0, 48),
                DockMode = DockMode.Top,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Sticky,
                BorderPadding = new BorderPadding(10, 10, 10, 10),
                ControlPadding = new ControlPadding(10, 10),
            };
            this.Add(seedInputBox);

            _seedBtn = new InputButton
            {
                Size = new IntVector2D(120, 0),
                Text = _seed.ToString(),
                ToolTip = _editor.GameState.ToolTipLabel,
                ToolTipText = "The random seed used to generate the ship.",
                DockMode = DockMode.Right,
            };
            _seedBtn.TextChanged += this.OnSeedChanged;
            seedInputBox.Add(_seedBtn);


            _incrementSeed = new CheckButton
            {
                Text = "Auto Increment Seed",
                ToolTip = _editor.GameState.ToolTipLabel,
                ToolTipText = "The random seeds will be automatically incremented whenever a new ship is generated.",
                DockMode = DockMode.Fill,
                DrawFlags = DrawFlags.Full,
                Selected = true,
            };
            seedInputBox.Add(_incrementSeed);


            _stagesBox = new Box
            {
                DrawFlags = DrawFlags.None,
                AutoScrollbars = true,
                DockMode = DockMode.Fill,
                LayoutMode = LayoutMode.Vertical,
                LayoutStretchedMode = LayoutStretchedMode.None,
            };
            this.Add(_stagesBox);

            _addStageOptions = new Box
            {
                AutoScrollbars = true,
                LayoutMode = LayoutMode.Vertical,
                LayoutStretchedMode = LayoutStretchedMode.None,
                Visible = false,
                AutoHeight = true
            };
            // The stage-type list is registered with the game state rather than added to this
            // window, so closing the window must unregister it.
            _editor.GameState.AddDropTarget(_addStageOptions);
            this.CloseButton.Clicked += (param0, param1) =>
                _editor.GameState.RemoveDropTarget(_addStageOptions);

            // Builds one button per stage type once; these buttons outlive every rebuild of
            // `_stagesBox`.
            foreach (var stageType in GeneratorStage.GetAllGeneratorStageTypes())
                _addStageOptions.Add(this.CreateAddStageOfTypeUI(stageType));

            this.ReloadStages();
            _editor.GameState.UpdatingUIState += this.OnUpdatingUIState;
        }

        private void ReloadStages()
        {
            _stagesBox.Clear();

            // A fresh creator is made on each rebuild, and `PartChoiceEditor` is registered so
            // matching stage properties get that custom editor.
            var ec = new EditorCreator();
            ec.AllowPopouts = false;
            ec.SortAlphabetically = false;
            ec.RegisterCustomEditor(PartChoiceEditor.Instance);
            foreach (var stage in _generator.Stages)
            {
                _stagesBox.Add(this.CreateStageEditor(ec, stage));
            }

            // The "Add Stage" row is always the last child, after every stage editor.
            _stagesBox.Add(this.CreateAddStageUI());

            _needReloadStages = false;
        }

        private IGui CreateStageEditor(EditorCreator ec, GeneratorStage stage)
        {
            var wb = ec.CreateWindowBox(stage);
            // Only the first stage window draws a top border, so the stacked windows share single
            // borders.
            if (stage == _generator.Stages[0])
                wb.DrawFlags = DrawFlags.Fill | DrawFlags.Top;
            else
                wb.DrawFlags = DrawFlags.Fill;
            wb.AutoHeight = true;
            wb.Resizable = false;
            wb.Moveable = false;
            wb.AutoRaise = false;
            // Tracks the window's inner width; `OnSizeChanged` updates it later.
            wb.MinSize = new IntVector2D(this.InnerSize.X, 0);
            wb.Caption = stage.Name;

            // Disabled stages show a caption at half alpha (0.5); enabled stages show it at full
            // alpha (1).
            var color = wb.CaptionLabel.TextRenderer.Color;
            color.A = (stage.IsEnabled ? 1F : 0.5F);
            wb.CaptionLabel.TextRenderer.Color = color;

            stage.NameChanged += (param0, param1) =>
                wb.Caption = stage.Name;

            // Hides the window's first child, so after every rebuild each stage body starts
            // collapsed and the collapse button starts as "+".
            var mainBox = (Control)wb[0];
            mainBox.Visible = false;

            // Closing a stage window deletes the stage from the generator, not just the window.
            wb.CloseButton.Clicked += (param0, param1) =>
            {
                _generator.Stages.Remove(stage);
                _needReloadStages = true;
            };

            // Captured when the window is built; each move flags a rebuild, so the new buttons get
            // fresh indices.
            int idx = _generator.Stages.IndexOf(stage);


            var collapseButton = new Button
            {
                Text = mainBox.Visible ? "-" : "+",
                DrawFlags = DrawFlags.Full,
                Size = new IntVector2D(24, 0),
                DockMode = DockMode.Right,
            };
            collapseButton.Clicked += (param0, param1) =>
            {
                if (mainBox.Visible)
                {
                    mainBox.Visible = false;
                    collapseButton.Text = "+";
                }
                else
                {
                    mainBox.Visible = true;
                    collapseButton.Text = "-";
                }
            };
            wb.TitleBox.Insert(0, collapseButton);


            var enabledButton = new ListButton
            {
                Text = "Enabled",
                DrawFlags = DrawFlags.Full,
                Size = new IntVector2D(75, 0),
                DockMode = DockMode.Right,
                Selected = stage.IsEnabled
            };
            enabledButton.SelectedChanged += (param0, param1) =>
            {
                stage.IsEnabled = enabledButton.Selected;

                var color2 = wb.CaptionLabel.TextRenderer.Color;
                color2.A = (stage.IsEnabled ? 1F : 0.5F);
                wb.CaptionLabel.TextRenderer.Color = color2;
            };
            // Inserting at index 1 after the collapse button means later inserts come before
            // earlier ones, giving the child order collapse, Down, Up, Enabled.
            wb.TitleBox.Insert(1, enabledButton);


            var moveUpButton = new Button
            {
                Text = "Up",
                DrawFlags = DrawFlags.Full,
                Size = new IntVector2D(50, 0),
                DockMode = DockMode.Right,
                Enabled = (idx > 0)
            };
            moveUpButton.Clicked += (param0, param1) =>
            {
                // Swap with the previous stage; for example, with idx 2 the stage moves to slot 1
                // and the former slot 1 moves to slot 2.
                _generator.Stages[idx] = _generator.Stages[idx - 1];
                _generator.Stages[idx - 1] = stage;
                _needReloadStages = true;
            };
            wb.TitleBox.Insert(1, moveUpButton);

            var moveDownButton = new Button
            {
                Text = "Down",
                DrawFlags = DrawFlags.Full,
                Size = new IntVector2D(50, 0),
                DockMode = DockMode.Right,
                Enabled = (idx < _generator.Stages.Count - 1)
            };
            moveDownButton.Clicked += (param0, param1) =>
            {
                _generator.Stages[idx] = _generator.Stages[idx + 1];
                _generator.Stages[idx + 1] = stage;
                _needReloadStages = true;
            };
            wb.TitleBox.Insert(1, moveDownButton);


            return wb;
        }

        private IGui CreateAddStageUI()
        {
            var bb = new Box
            {
                DrawFlags = DrawFlags.None,
                BorderPadding = new BorderPadding(10, 10, 10, 10),
                LayoutMode = LayoutMode.Sticky,
                Size = new IntVector2D(0, 52),
            };

            // Opens the shared stage-type list as a floating drop-down.
            var c = new DropButton
            {
                Text = "Add Stage",
                DockMode = DockMode.Right,
                Size = new IntVector2D(300, 0),
                Target = _addStageOptions,
                DropperPosition = DropperPosition.Float,
            };
            bb.Add(c);

            return bb;
        }

        private IGui CreateAddStageOfTypeUI(Type stageType)
        {
            var button = new Button
            {
                Text = stageType.Name,
                Size = new IntVector2D(0, 24),
                DrawFlags = DrawFlags.Full,
            };

            button.Clicked += (param0, param1) =>
            {
                // Each type from `GetAllGeneratorStageTypes` needs a public parameterless
                // constructor, because `GetConstructor(Type.EmptyTypes)` returns null otherwise.
                var c = (GeneratorStage)stageType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
                // New stages are appended after all existing stages.
                _generator.Stages.Add(c);
                _needReloadStages = true;
            };

            return button;
        }

        private void OnGenerateClicked(object sender, EventArgs e)
        {
            // An invalid generator makes the click do nothing, and the seed is not advanced.
            if (!_generator.IsValid)
                return;

            // Increments before reseeding; for example, seed 5 generates with 6, and the seed box
            // shows 6 at the next UI update.
            if (_incrementSeed.Selected)
                ++_seed;
            _rand.Reseed(_seed);

            // `ToList` snapshots the selection because the loop removes from and adds to
            // `SelectedShips`; only owned ships are replaced.
            foreach (var ship in _editor.GameState.SelectedShips.ToList().Where(s => s.IsOwned))
            {
                // Saved before removal; the instant path uses it to re-center the generated ship,
                // while `Location` is copied before generation.
                var center = ship.Center;

                _editor.GameState.GameRoot.RemoveShip(ship, true, false);
                _editor.GameState.SelectedShips.Remove(ship);

                var newShip = new Ship(ShipRules.Player, _generator.ShipName, (OwnerID)_editor.GameState.Messenger.UniqueID, this.GetShipPlayerIndex());

                newShip.Location = ship.Location;

                // The stepped path returns at its first await, so the ship is added and selected
                // while it is still being built, and its center is not restored.
                if (_showGenerationSteps.Selected)
                    this.GenerateShipOverTime(newShip);
                else
                {
                    _generator.GenerateShipInstantly(newShip, _rand);
                    newShip.Center = center;
                }

                _editor.GameState.GameRoot.AddShip(newShip, true, false);
                _editor.GameState.SelectedShips.Add(newShip);
            }
        }

        /// <summary>
        /// Runs synchronously until the first await, then continues on later game updates while the
        /// caller goes on.
        /// </summary>
        private async void GenerateShipOverTime(Ship ship)
        {
            // The window stays disabled until generation ends; the pause state seen here is
            // restored afterwards.
            this.Enabled = false;
            bool appState = _editor.GameState.Paused;
            _editor.GameState.Paused.RequestChange(true);

            // `remaining` accumulates real frame time, and each step spends 0.02 s of it. For
            // example, a 0.05 s frame goes 0.05, 0.03, 0.01, -0.01, which runs three steps before
            // waiting again.
            Time remaining = 0;
            Time time = 1F / STEPS_PER_SECOND;
            var generator = _generator.GenerateShipInSteps(ship, _rand);
            while (!generator.IsFinished)
            {
                // Waits one game update at a time until real time has built up a positive budget.
                while (remaining <= 0)
                {
                    await _editor.GameState.GameRoot.UntilUpdate(1);
                    remaining += App.Clock.RealDeltaTime;
                }
                generator.Generate(1);
                remaining -= time;
            }

            _editor.GameState.Paused.RequestChange(appState);
            this.Enabled = true;
        }

        /// <summary>
        /// A negative local player index (for example -1) maps to 0.
        /// </summary>
        protected virtual int GetShipPlayerIndex()
        {
            int localPlayerIndex = _editor.GameState.GameRoot.LocalPlayerIndex;
            return (localPlayerIndex < 0 ? 0 : localPlayerIndex);
        }

        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            // Generation needs at least one owned ship in the selection.
            _generateBtn.Enabled = _editor.GameState.SelectedShips.Any(s => s.IsOwned);

            // Skips the update while the user is typing, so the box is not overwritten mid-edit.
            if (!_seedBtn.Focused)
                _seedBtn.Text = _seed.ToString();

            // Applies stage additions, removals and moves that were flagged since the last update.
            if (_needReloadStages)
                this.ReloadStages();
        }

        private void OnSeedChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores changes not made by user input, such as the text set in `OnUpdatingUIState`,
            // which would otherwise turn auto increment off.
            if (e.Source != PropertyChangedSource.Input)
                return;

            ulong val;
            // Text that is not a valid `ulong` (negative, too large or non-numeric) leaves `_seed`
            // unchanged; the box reverts once it loses focus.
            if (!ulong.TryParse(_seedBtn.Text, out val))
                return;

            _seed = val;
            // A typed seed turns off auto increment, so the next click generates with exactly that
            // seed.
            _incrementSeed.Selected = false;
        }

        private void OnSizeChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only `WindowBox` children are stage editors; the Add Stage row is skipped.
            foreach (var c in _stagesBox.Select(c => c as WindowBox).Where(c => c != null))
                c.MinSize = new IntVector2D(this.InnerSize.X, 0);
        }
    }
}
