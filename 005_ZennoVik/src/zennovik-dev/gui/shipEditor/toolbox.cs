/*
 * Builds the ship editor's side window. The undo and redo buttons sit in the title bar. Below them
 * is a row of tools: grab, remove, two rotators and a trashcan. Then come the part and door
 * buttons, sorted into collapsible groups inside a scroll box. Every action goes through the
 * shared GameState. Grab, remove and each part or door button are registered in
 * GameState.SelectionStates and joined to its StateSelectionManager. The rotators and trashcan
 * subscribe to UpdatingUIState, which switches them on or off to match the current selection
 * state. The BeforeFrameInput handler is attached only while the window is active.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui;
using Halfling.Gui.Components.Rects;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Geometry;
using ZennoVik.Game;
using ZennoVik.Ships.Parts;
using ZennoVik.Game.Gui;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Game.BountyMode.Gui
{
    /// <summary>
    /// A section of the UI which shows the parts that are available to the player in the ship editor.
    /// </summary>
    internal partial class ShipEditorToolbox : WindowBox
    {
        /// <summary>
        /// The game session that every button handler and UpdatingUIState subscription in this
        /// class reads from and writes to; it is assigned once in the constructor before any of the
        /// Add* helpers run.
        /// </summary>
        private readonly GameState _gameState;
        private readonly Button _undoBtn;
        private readonly Button _redoBtn;

        /// <summary>
        /// Gets the GUI rules for blueprints.
        /// </summary>
        public BlueprintGuiRules Rules => _gameState.Rules.GameGui.Blueprints;

        /// <summary>
        /// Creates a new instance of ShipEditorToolbox.
        /// </summary>
        /// <param name="gameState">The state for the current game session.</param>
        public ShipEditorToolbox(GameState gameState)
        {
            // The check runs before any field is set, so a null session stops construction before
            // any widget or event subscription is created.
            if (gameState == null)
                throw new ArgumentNullException(nameof(gameState));

            _gameState = gameState;

            // Title

            this.TitleText = "Ship Editor";

            // Zero border padding on the window's docked area lets the tool and part boxes reach
            // its edges; each of those boxes sets its own inner padding instead.
            this.DockedChildren.BorderPadding = new Borders(0);
            this.DockedChildren.WidgetPadding = new Vector2D(10, 10);

            // The nested braces such as StateNormalNineSlice = {Flags = ...} set members on the
            // objects the properties already hold rather than replacing them, so each state keeps
            // its other settings and only drops the outline.
            _undoBtn = new Button{
                DockMode = DockMode.Header,
                StateNormalNineSlice              = {Flags = NineSliceFlags.NoOutline},
                StateHighlightedNineSlice         = {Flags = NineSliceFlags.NoOutline},
                StatePressedNineSlice             = {Flags = NineSliceFlags.NoOutline},
                StateDisabledNineSlice            = {Flags = NineSliceFlags.NoOutline},
                AutoSize                          = {AutoWidthMode = AutoSizeMode.Auto},
                Text                              = " Undo ",
                ToolTips = {
                    Text              = "Undoes the last change made to the selected ship.\n"
                                      + "\n"
                                      + "Hotkey: Ctrl-Z",
                    InputDisabledText = "Nothing to undo.",
                },
            };

            // Insert at index 0 and, further down, at index 1 puts Undo first and Redo second in
            // the title box, ahead of any docked children it already has.
            this.TitleBox.DockedChildren.Insert(0, _undoBtn);

            // Undo acts only on a single selected ship. When GetSingleSelectedShip returns null,
            // nothing happens. When the ship's history has nothing left to undo, nothing happens
            // either.
            _undoBtn.Clicked += (a,b) => {
                Ship ship = _gameState.GetSingleSelectedShip();

                if (ship != null && ship.BlueprintHistory.CanUndo)
                    ship.BlueprintHistory.PerformUndo();
            };

            _redoBtn = new Button{
                DockMode = DockMode.Header,
                StateNormalNineSlice              = {Flags = NineSliceFlags.NoOutline},
                StateHighlightedNineSlice         = {Flags = NineSliceFlags.NoOutline},
                StatePressedNineSlice             = {Flags = NineSliceFlags.NoOutline},
                StateDisabledNineSlice            = {Flags = NineSliceFlags.NoOutline},
                AutoSize                          = {AutoWidthMode = AutoSizeMode.Auto},
                Text                              = " Redo ",
                ToolTips = {
                    Text              = "Redoes the last change made to the selected ship.\n"
                                      + "\n"
                                      + "Hotkey: Ctrl-Y",
                    InputDisabledText = "Nothing to redo.",
                },
            };

            this.TitleBox.DockedChildren.Insert(1, _redoBtn);

            // Mirrors the undo handler. It requires a single selected ship and a non-empty redo
            // history, otherwise the click does nothing.
            _redoBtn.Clicked += (a,b) => {
                Ship ship = _gameState.GetSingleSelectedShip();

                if (ship != null && ship.BlueprintHistory.CanRedo)
                    ship.BlueprintHistory.PerformRedo();
            };

            // Tools

            LayoutBox toolBox = new LayoutBox {
                DockMode              = DockMode.Top,
                NineSlice             = {Flags = NineSliceFlags.NoInner},
                AutoSize              = {AutoHeightMode = AutoSizeMode.Auto},
                Children              = {
                    LayoutAlgorithm   = LayoutAlgorithms.TileTopLeftHorizontalWrap,
                    BorderPadding     = new Borders(10, 0, 10, 10),
                    WidgetPadding     = new Vector2D(10, 10),
                }
            };

            // The tool row is docked at the top, so it stays above the ungrouped parts box, which
            // is docked after it.
            this.DockedChildren.Add(toolBox);

            // These calls set the order of the tools in the row: grab, remove, rotate left, rotate
            // right, trashcan. The row tiles from the top left and wraps horizontally.
            AddGrabPartButton(toolBox);
            AddRemovePartButton(toolBox);
            AddRotators(toolBox);
            AddTrashcan(toolBox);

            // Parts

            LayoutBox partsBox = new LayoutBox {
                DockMode              = DockMode.Top,
                NineSlice             = {Flags = NineSliceFlags.NoInner & ~NineSliceFlags.HighlightableInner},
                AutoSize              = {AutoHeightMode = AutoSizeMode.Auto},
                Children              = {
                    LayoutAlgorithm   = LayoutAlgorithms.TileTopLeftHorizontalWrap,
                    BorderPadding     = new Borders(10, 0, 10, 10),
                    WidgetPadding     = new Vector2D(10, 10),
                }
            };

            // This box holds only parts and doors whose EditorGroup is null, because GetPartGroup
            // falls back to it in that case. Grouped entries go into the scroll box instead.
            this.DockedChildren.Add(partsBox);

            // The scroll box is added as an ordinary anchored child filling the window, not as a
            // docked child. Group headers and their boxes are stacked top to bottom inside it. The
            // vertical scroll bar is shown only when needed.
            ScrollBox partsScroll = new ScrollBox {
                AnchorRect            = AnchorPresets.Fill,
                NineSlice             = {Flags = NineSliceFlags.NoInner & ~NineSliceFlags.HighlightableInner},
                Children              = {
                    LayoutAlgorithm   = LayoutAlgorithms.StretchTopToBottom,
                    BorderPadding     = new Borders(10, 0, 10, 10),
                    WidgetPadding     = new Vector2D(10, 10),
                },
                ScrollBarController   = {
                    ShowHorizontal    = ScrollBarShowMode.HideShow,
                    ShowVertical      = ScrollBarShowMode.ShowHide,
                }
            };

            this.AddChild(partsScroll);

            // Maps each group name to its part box, so every group gets one header and one box,
            // whatever the number of parts or doors in it.
            Dictionary<string,LayoutBox> groupBoxes = new Dictionary<string, LayoutBox>();

            // Parts are placed before doors, and groups appear in the scroll box in the order
            // their names are first seen. For example, parts in "Hull", "Weapons", "Hull" followed
            // by a door in "Weapons" give two headers, Hull then Weapons, and the door joins the
            // existing Weapons box.
            foreach (PartRules part in ShipRules.Player.Parts)
                AddPartButton(part, GetPartGroup(groupBoxes, partsBox, part.EditorGroup, partsScroll));

            foreach (DoorRules door in ShipRules.Player.Doors)
                AddDoorButton(door, GetPartGroup(groupBoxes, partsBox, door.EditorGroup, partsScroll));

            // Activation and deactivation add and remove the frame-input handler, so OnBeforeInput
            // runs only while this window is active.
            this.Activated += this.OnActivated;
            this.Deactivated += this.OnDeactivated;
        }

        /// <summary>
        /// Creates the two rotation buttons. They change GameState.PartRotation by minus one or
        /// plus one per click, and the bound keys are comma and period. Whether they can be used is
        /// refreshed on every UpdatingUIState event.
        /// </summary>
        private void AddRotators(LayoutBox box)
        {
            Button rotateLeftBtn = new Button {
                Size                                            = new IntVector2D(50, 50),
                Text                                            = "↺",
                ToolTips = {
                    Text                                        = "Rotates the currently-selected part to the left.\n"
                                                                + "\n"
                                                                + "Hotkey: &lt;",
                    InputDisabledText                           = "The selected part can't be rotated.",
                },
                Hotkey                                          = Key.Comma,
            };

            // Each visual state has its own text renderer, so the arrow glyph is tripled in all
            // four. Any state left out would show the arrow at the normal size when the button
            // enters it.
            rotateLeftBtn.StateNormalTextRenderer.FontSize      *= 3;
            rotateLeftBtn.StateHighlightedTextRenderer.FontSize *= 3;
            rotateLeftBtn.StatePressedTextRenderer.FontSize     *= 3;
            rotateLeftBtn.StateDisabledTextRenderer.FontSize    *= 3;

            box.AddChild(rotateLeftBtn);

            // The handler just steps the shared rotation counter, so any wrapping or clamping of
            // that value happens inside GameState.
            rotateLeftBtn.Clicked += (a,b) => { _gameState.PartRotation--; };

            Button rotateRightBtn = new Button {
                Size                                           = new IntVector2D(50, 50),
                Text                                           = "↻",
                ToolTips = {
                    Text                                       = "Rotates the currently-selected part to the right.\n"
                                                               + "\n"
                                                               + "Hotkey: >",
                    InputDisabledText                          = "The selected part can't be rotated.",
                },
                Hotkey                                         = Key.Period,
            };

            rotateRightBtn.StateNormalTextRenderer.FontSize      *= 3;
            rotateRightBtn.StateHighlightedTextRenderer.FontSize *= 3;
            rotateRightBtn.StatePressedTextRenderer.FontSize     *= 3;
            rotateRightBtn.StateDisabledTextRenderer.FontSize    *= 3;

            box.AddChild(rotateRightBtn);

            rotateRightBtn.Clicked += (a,b) => { _gameState.PartRotation++; };

            // When there is no selection state, the ?. and ?? operators give false, which disables
            // both rotators. Disabled buttons keep their colours but are drawn at a quarter
            // opacity (alpha 0.25) instead of white.
            this._gameState.UpdatingUIState += ((a,b) => {
                bool selRotators = _gameState.GetSelectionState()?.ShowRotators ?? false;

                rotateLeftBtn.WidgetInputEnabled  = selRotators;
                rotateRightBtn.WidgetInputEnabled = selRotators;

                rotateLeftBtn.RenderSettings.ColorScale  = selRotators ? Color.White :  new Color(1,1,1,0.25f);
                rotateRightBtn.RenderSettings.ColorScale = selRotators ? Color.White :  new Color(1,1,1,0.25f);
            });
        }

        /// <summary>
        /// Creates the Delete-key trashcan button. It works only while the current selection state
        /// is a GrabPartState, and then it clears the grabbed object.
        /// </summary>
        private void AddTrashcan(LayoutBox box)
        {
            ImageButton trashcanBtn = new ImageButton(this.Rules.TrashcanSprite) {
                Size                  = new Vector2D(50, 50),
                ToolTips = {
                    Text              = "Deletes the held part.\n" +
                                        "\n"                       +
                                        "Hotkey: Del",
                },
                Hotkey                = Key.Delete,
            };

            box.AddChild(trashcanBtn);

            trashcanBtn.Clicked += (a,b) => {
                // With any other selection state, or none, the pattern match fails and the click
                // does nothing.
                if (_gameState.GetSelectionState() is GrabPartState gpsel)
                    gpsel.ClearGrabbedObject();
            };

            // The button is enabled only when the selection state is a GrabPartState whose
            // ShowTrashcan is true. Any other state makes the as-cast yield null and falls back to
            // false, which leaves the button dimmed to 0.25 alpha.
            this._gameState.UpdatingUIState += ((a,b) => {
                bool selTrash = (_gameState.GetSelectionState() as GrabPartState)?.ShowTrashcan ?? false;

                trashcanBtn.WidgetInputEnabled       = selTrash;
                trashcanBtn.RenderSettings.ColorScale = selTrash ? Color.White : new Color(1,1,1,0.25f);
            });
        }

        /// <summary>
        /// Creates the G-key grab tool and pairs it with a GrabPartState.
        /// </summary>
        private void AddGrabPartButton(LayoutBox box)
        {
            ImageListItem grabBtn = new ImageListItem(this.Rules.GrabPartSprite) {
                ImageRectController                  = { InnerRectMode = InnerRectMode.Stretch },
                ImageSprite                          = { ScaleMode = SpriteScaleMode.Internal },
                Size                                 = new Vector2D(50,50),
                ToolTips = {
                    Text                             = "When selected, clicking on a ship's part will grab it " +
                                                       "and put it in hand so that you can place it elsewhere.\n" +
                                                       "\n"                                                      +
                                                       "Hotkey: G"
                },
                StateNormalNineSlice                 = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateHighlightedNineSlice            = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StatePressedNineSlice                = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateDisabledNineSlice               = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                Hotkey                               = Key.G,
                SelectionController = {
                    SelectionManager                 = _gameState.StateSelectionManager,
                    DeselectWhenDeactivated          = true,
                    EnableDeselect                   = true,
                }
            };

            // SelectionStates is keyed by the button widget. The button also joins
            // StateSelectionManager, with deselect allowed and deselection on window deactivation
            // enabled. The same pattern is repeated by the remove, part and door buttons.
            _gameState.SelectionStates.Add(grabBtn, new GrabPartState(_gameState, true, true));

            box.AddChild(grabBtn);
        }

        /// <summary>
        /// Creates the E-key remove tool. It is registered like the grab tool but paired with a
        /// RemovePartState, and it is added to the row right after the grab button.
        /// </summary>
        private void AddRemovePartButton(LayoutBox box)
        {
            ImageListItem removeBtn = new ImageListItem(this.Rules.RemovePartSprite) {
                ImageRectController                  = { InnerRectMode = InnerRectMode.Stretch },
                ImageSprite                          = { ScaleMode = SpriteScaleMode.Internal },
                Size                                 = new IntVector2D(50,50),
                ToolTips = {
                    Text                             = "When selected, clicking on a ship's part will destroy that part.\n"
                                                     + "\n"                                                              +
                                                       "When a part is selected, hold alt and click to do the same.\n"   +
                                                       "\n"                                                              +
                                                       "Hotkey: E"
                },
                StateNormalNineSlice                 = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateHighlightedNineSlice            = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StatePressedNineSlice                = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateDisabledNineSlice               = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                Hotkey                               = Key.E,
                SelectionController = {
                    SelectionManager                 = _gameState.StateSelectionManager,
                    DeselectWhenDeactivated          = true,
                    EnableDeselect                   = true,
                }
            };

            _gameState.SelectionStates.Add(removeBtn, new RemovePartState(_gameState, true));

            box.AddChild(removeBtn);
        }

        /// <summary>
        /// Returns the box a part or door button belongs in. When groupName is null, it returns the
        /// ungrouped default box. Otherwise it looks the name up in groupBoxes and, on first sight,
        /// creates the group with AddPartGroup and caches it. Names are compared with the
        /// dictionary's default string comparer, which is case-sensitive, so "Hull" and "hull"
        /// become two groups.
        /// </summary>
        private static LayoutBox GetPartGroup(Dictionary<string,LayoutBox> groupBoxes, LayoutBox defaultBox, string groupName, ScrollBox scrollBox)
        {
            if (groupName == null)
                return defaultBox;

            if (!groupBoxes.TryGetValue(groupName, out LayoutBox box))
                groupBoxes.Add(groupName, box = AddPartGroup(groupName, scrollBox));

            return box;
        }

        /// <summary>
        /// Adds a header button followed by an auto-height tiling box to the scroll box. The pair
        /// stays together because they are added back to back. The returned box is the one shown
        /// and hidden by the header.
        /// </summary>
        private static LayoutBox AddPartGroup(string groupName, ScrollBox scrollBox)
        {
            // IsSelected starts true and EnableDeselect lets a second click unselect the header,
            // which lets each group toggle between expanded and collapsed.
            SelectableButton button = new SelectableButton {
                SelectionController       = { EnableDeselect       = true },
                StateNormalNineSlice      = { Flags = NineSliceFlags.NoOutline },
                StateHighlightedNineSlice = { Flags = NineSliceFlags.NoOutline },
                StatePressedNineSlice     = { Flags = NineSliceFlags.NoOutline },
                StateDisabledNineSlice    = { Flags = NineSliceFlags.NoOutline },
                Height                    = 24,
                Text                      = groupName,
                IsSelected                = true,
                ToolTips                  = {
                    Text                  = "A category. Click to expand or collapse.",
                },
            };

            scrollBox.AddChild(button);

            LayoutBox partsBox = new LayoutBox {
                NineSlice             = {Flags = NineSliceFlags.NoInner & ~NineSliceFlags.HighlightableInner},
                AutoSize              = {AutoHeightMode = AutoSizeMode.Auto},
                Children              = {
                    LayoutAlgorithm   = LayoutAlgorithms.TileTopLeftHorizontalWrap,
                    WidgetPadding     = new Vector2D(10, 10),
                }
            };

            scrollBox.AddChild(partsBox);

            // Selecting the header activates the group's box and deselecting it deactivates it;
            // these handlers are attached after construction, so the initial IsSelected value does
            // not go through them.
            button.Selected   += (a,b) => { partsBox.WidgetActive = true;  };
            button.Deselected += (a,b) => { partsBox.WidgetActive = false; };

            return partsBox;
        }

        /// <summary>
        /// Creates one selectable button per part, pairs it with an AddPartState for that part, and
        /// takes its hotkey and tooltip from the part's rules.
        /// </summary>
        private void AddPartButton(PartRules part, LayoutBox box)
        {
            Sprite editorIcon = new Sprite(part.EditorIcon);

            // Grouped icons are halved in size, so an icon of 64 by 64 becomes 32 by 32. Ungrouped
            // icons in the top box keep their full size. In both cases the button is 50 by 50.
            if (part.EditorGroup != null)
                editorIcon.Size *= 0.5f;

            ImageListItem partBtn = new ImageListItem(editorIcon) {
                ImageRectController                  = { InnerRectMode = InnerRectMode.Stretch },
                ImageSprite                          = { ScaleMode = SpriteScaleMode.Content },
                StateNormalNineSlice                 = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateHighlightedNineSlice            = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StatePressedNineSlice                = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateDisabledNineSlice               = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                Size                                 = new IntVector2D(50,50),
                ToolTips = {
                    Text                             = part.GetTooltipText(),
                },
                Hotkey                               = part.EditorHotkey,
                SelectionController = {
                    SelectionManager                 = _gameState.StateSelectionManager,
                    DeselectWhenDeactivated          = true,
                    EnableDeselect                   = true,
                }
            };

            _gameState.SelectionStates.Add(partBtn, new AddPartState(_gameState, true, part));

            box.AddChild(partBtn);
        }

        /// <summary>
        /// Same as AddPartButton, but for doors. It pairs each button with an AddDoorState and
        /// halves the icon size in the same way when the door has a group.
        /// </summary>
        private void AddDoorButton(DoorRules door, LayoutBox box)
        {
            Sprite editorIcon = new Sprite(door.EditorIcon);

            if (door.EditorGroup != null)
                editorIcon.Size *= 0.5f;

            ImageListItem doorBtn = new ImageListItem(editorIcon) {
                ImageRectController                  = { InnerRectMode = InnerRectMode.Stretch },
                ImageSprite                          = { ScaleMode = SpriteScaleMode.Content },
                StateNormalNineSlice                 = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateHighlightedNineSlice            = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StatePressedNineSlice                = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                StateDisabledNineSlice               = { Flags = NineSliceFlags.NoOutline | NineSliceFlags.HighlightableInner },
                Size                                 = new IntVector2D(50,50),
                ToolTips = {
                    Text                             = door.GetTooltipText(),
                },
                Hotkey                               = door.EditorHotkey,
                SelectionController = {
                    SelectionManager                 = _gameState.StateSelectionManager,
                    DeselectWhenDeactivated          = true,
                    EnableDeselect                   = true,
                }
            };

            _gameState.SelectionStates.Add(doorBtn, new AddDoorState(_gameState, true, door));

            box.AddChild(doorBtn);
        }

        /// <summary>
        /// Subscribes once per activation. The matching unsubscribe in OnDeactivated keeps the
        /// handler from being attached twice across repeated activations.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            this.BeforeFrameInput += this.OnBeforeInput;
        }

        /// <summary>
        /// Removing the handler here stops OnBeforeInput from running while the window is inactive.
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            this.BeforeFrameInput -= this.OnBeforeInput;
        }
    }
}
