using System;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Input;
using Halfling.ObjectText;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using ZennoVik.Game.Gui;
using ZennoVik.Game.Sandbox.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;
using ZennoVik.Ships.Generators.Stages.Structural;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game.Sandbox.Gui
{
    /// <summary>
    /// Toolbox with ship generator selection buttons.
    /// </summary>
    internal class GeneratedShipsToolbox : WindowBox
    {
        #region Fields

        /// <summary>
        /// Gets the <see cref="SandboxEditor"/> this ToolBox belongs to.
        /// </summary>
        private readonly SandboxEditor _editor;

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
        public GeneratedShipsToolbox(SandboxEditor editor) : base(minimizable: true, autoCulling: true)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));

            _editor = editor;

            // Init self.
            Caption = "Random Ships";
            DockMode = DockMode.Right;
            DrawFlags = DrawFlags.Border | DrawFlags.Fill;
            Moveable = true;
            Resizable = true;
            Size = new IntVector2D(258, 0);
            MinSize = new IntVector2D(156, 0);
            LayoutMode = LayoutMode.TiledVertical;
            LayoutTiledMode = LayoutTiledMode.Fill;
            AutoScrollbars = true;
            BorderPadding = new BorderPadding(10, 10, 10, 10);
            ControlPadding = new ControlPadding(10, 10);
            UseStencil = true;
            AutoRaise = false;
            Visible = false;

            CloseButton.Clicked += OnCloseClicked;

            // Add a number of tools.

            // Create a round trip serializer for generators.
            var generatorStageSerializer = new GeneratorStageSerializer();

            var structureModuleSerializer = new StructureModuleSerializer();

            var partRulesReferenceSerializer = new PartRulesReferenceSerializer(ShipRules.Player);

            var genericSerializer = new GenericSerializer();
            genericSerializer.RegisterCustomSerializer(generatorStageSerializer);
            genericSerializer.RegisterCustomSerializer(structureModuleSerializer);
            genericSerializer.RegisterCustomSerializer(partRulesReferenceSerializer);
            genericSerializer.RegisterCustomDeserializer(generatorStageSerializer);
            genericSerializer.RegisterCustomDeserializer(structureModuleSerializer);
            genericSerializer.RegisterCustomDeserializer(partRulesReferenceSerializer);

            var objectTextSerializer = new ObjectTextSerializer(App.ObjectTextSerializer, genericSerializer);

            // See files in %UserData/ships/ship generators
            string[] generatorFiles = Directory.GetFiles(Paths.ShipGeneratorsFolder, "*.generator.txt");
            foreach (string generatorFile in generatorFiles)
            {
                var objectTextFile = new ObjectTextFile(generatorFile);
                var shipGenerator = objectTextSerializer.Read<ShipGenerator>(objectTextFile);
                shipGenerator.ShipName = ShipGenerator.GetNameFromFilename(generatorFile);
                AddGeneratorButton(shipGenerator);
            }

            editor.GameState.UpdatingUIState += OnUpdatingUIState;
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
        /// Adds a button that will create the given generator for ships.
        /// </summary>
        private void AddGeneratorButton(ShipGenerator generator)
        {
            // Create the button.
            var btn = new DataButton<ShipGenerator>(generator)
            {
                DrawFlags = DrawFlags.All,
                Size = new IntVector2D(66, 66),
                Text = "",
                ToolTipText = generator.ShipName, 
                ToolTip = _editor.GameState.ToolTipLabel
            };

            btn.SelectedChanged += OnToolSelected;
            Add(btn);

            // Add the tool button to the group.
            _editor.GameState.StateSelectionGroup.Add(btn);

            // Add the tool state to the state selection members.
            var shipPlacer = new PlaceGeneratedShipState(_editor, generator);
            _editor.GameState.SelectionStates.Add(btn, shipPlacer);

            // Set icon. Show the ship as it will be built.
            btn.SetAllStateSprites(shipPlacer.Icon);

            btn.BeforeDraw += delegate(object sender, EventArgs args)
            {
                btn.SetAllStateSprites(shipPlacer.Icon);
            };

            if (_defaultSelected == null)
                _defaultSelected = btn;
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

        /// <summary>
        /// Called when the editor state is updating.
        /// </summary>
        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            if (App.Keyboard.KeyWasPressed(Key.R))
            {
                // Randomize currently selected generator.
                var state = _editor.GameState.GetSelectionState() as PlaceGeneratedShipState;
                if (state != null)
                    state.Randomize();
            }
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
