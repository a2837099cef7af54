/*
 * Runs one game session as an application state. It owns the GameRoot model, a world Viewport and
 * the GameGui, and turns mouse and keyboard input into ship selection, camera focusing and ship
 * commands. In each frame, Input hides the mouse from the world when the GUI has claimed it and
 * then drives the viewport, whose AfterInput hook handles selection and commanding. Update eases
 * the game clock toward its paused or scaled target and then runs the model. The root's underlay
 * and overlay render hooks call back here to draw selection rings, the drag rectangle, pending
 * commands and blueprint fades. Saves are versioned, gzip-compressed object-text files, loading
 * upgrades older versions first, and a counter can block saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Async;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Dialogs;
using Halfling.Gui.Quick;
using Halfling.Input;
using Halfling.Logging;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using Halfling.Windows;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.CreativeMode;
using ZennoVik.Game.Gui;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Rendering;

using Scene = Halfling.Scene;
using HAlignment = Halfling.Graphics.Text.HAlignment;
using VAlignment = Halfling.Graphics.Text.VAlignment;

namespace ZennoVik.Game
{
    partial class GameState : AppStateEx, IGenericSerializable
    {
        public event EventHandler<EventArgs> HandlingHotkeys;
        public event Action<GameMenu> ShowingMenu;
        /// <summary>
        /// Raised at the start of every Input pass through UpdateUIState, before the GUI handles
        /// input, and also by CreateWithShip after the first ship is selected.
        /// </summary>
        public event EventHandler<EventArgs> UpdatingUIState;
        /// <summary>
        /// Raised from Pushed after the GUI is registered with the window but before IsOnStateStack
        /// turns true.
        /// </summary>
        public event EventHandler<EventArgs> Pushing;
        /// <summary>
        /// Raised from Popped after the GUI leaves the window and before the GameRoot is disposed,
        /// so handlers can still read the model.
        /// </summary>
        public event EventHandler<EventArgs> Popping;
        /// <summary>
        /// Forwards the window's DragEnter only while this state is active, because the
        /// subscription is made in Activated and removed in Deactivated.
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter;

        /// <summary>
        /// Gets the <see cref="GameRoot"/> attached to this instance.
        /// This represents an <b>abstract model</b>
        /// of the game, detached from graphics or user control.
        /// </summary>
        public GameRoot GameRoot { get; }
        public GameGui GameGui { get; }
        /// <summary>
        /// World viewport that shares the GameRoot camera. Its AfterInput event drives selection
        /// and commands, and its transforms convert mouse positions between screen and world.
        /// </summary>
        public Scene.Dim2.Viewport Viewport { get; }

        /// <summary>
        /// Allows at most one selection-state widget at a time. While one is selected,
        /// GetSelectionState returns its state and IsPlayerControlEnabled is false, which suspends
        /// ship selection and commanding.
        /// </summary>
        public SelectionManager StateSelectionManager { get; } = new SelectionManager()
        {
            MinSelected = 0,
            MaxSelected = 1
        };
        /// <summary>
        /// Maps widgets to the selection states they activate. Selection events reach only the
        /// states registered here, and a widget that is not registered yields null.
        /// </summary>
        public IDictionary<Widget, ISelectionState> SelectionStates { get; } = new Dictionary<Widget, ISelectionState>();


        /// <summary>
        /// Margin in world units added to every ring radius, so each ring sits just outside the
        /// ship's bounding circle.
        /// </summary>
        const float SELECTION_CIRCLE_INFLATE = 1f;

        /// <summary>
        /// The mouse location in world coordinates.
        /// </summary>
        public Vector2D WorldMouseLoc { get; private set; }

        public GameRules Rules => ZennoVikApp.Rules.Game;

        // NOTE: Don't modify this set directly! 
        private readonly HashSet<Ship> _selectedShips = new HashSet<Ship>();
        /// <summary>
        /// This is the same set as the private field. It is culled of ships that no longer exist or
        /// that the local player cannot select, at the start of each Draw, Update and Input.
        /// </summary>
        public HashSet<Ship> SelectedShips => _selectedShips;
        /// <summary>
        /// Filtered lazily on each enumeration, so it always reflects the current contents of the
        /// set.
        /// </summary>
        public IEnumerable<Ship> CommandableSelectedShips => _selectedShips.Where(s => s.Commands.CanReceiveCommandsFromLocalPlayer);

        /// <summary>
        /// Holds commands created on a right-button press, keyed by ship. They are adjusted while
        /// the button is held and handed to their ships on release. Entries for ships that leave
        /// the selection are culled.
        /// </summary>
        private readonly Dictionary<Ship, Command> _pendingCommands = new Dictionary<Ship, Command>();

        /// <summary>
        /// When no drag is active this is a zero-size rectangle anchored at the mouse. While the
        /// left button is held, Right and Bottom follow the mouse, so the corners can be inverted
        /// and readers call Regularize. Zero size means hover or click; null means the GUI holds
        /// the mouse.
        /// </summary>
        private Rect? _worldSelectionRect = null;

        /// <summary>
        /// True when the GUI claimed the mouse. Input and Draw then disable the mouse around the
        /// viewport, so clicks and hovers in the world do not fire underneath GUI widgets.
        /// </summary>
        private bool _uiReacted = false;

        /// <summary>
        /// Screen position of the mouse at the right-button press. RightClickAdjust uses it as the
        /// reference point while the button is dragged.
        /// </summary>
        private IntVector2D? _pendingCommandMouseOriginLoc;

        /// <summary>
        /// These four counters are advanced around the underlay and overlay draws. The
        /// Until...Draw... methods create tasks from them, so code can await those points in the
        /// frame.
        /// </summary>
        private readonly CountingIntTaskManager<object> _beforeDrawUnderlaysTasks = new CountingIntTaskManager<object>();
        private readonly CountingIntTaskManager<object> _afterDrawUnderlaysTasks = new CountingIntTaskManager<object>();
        private readonly CountingIntTaskManager<object> _beforeDrawOverlaysTasks = new CountingIntTaskManager<object>();
        private readonly CountingIntTaskManager<object> _afterDrawOverlaysTasks = new CountingIntTaskManager<object>();

        public bool IsPlayerControlEnabled => GetSelectionState() == null && !this.GameGui.ShipGui.HasToolboxBlockingInput;
        
        public bool IsOnStateStack { get; private set; }

        /// <summary>
        /// A single text renderer reused for the hovered ship's label. Its zero-size rectangle,
        /// centre and top alignment and disabled clipping let the text spread out from one anchor
        /// point.
        /// </summary>
        private readonly TextRenderer _shipNameText;

        /// <summary>
        /// Number of outstanding BlockGameSaving calls. SaveAs refuses to run while it is above
        /// zero, so blocks can nest.
        /// </summary>
        private int _gameSaveBlocks = 0;
        /// <summary>
        /// App clock time of the last save, or of the last push onto the stack. HandleAutoSave
        /// fires once Settings.AutoSaveInterval has passed since this value.
        /// </summary>
        private Time _lastSaveTime;
        private string _lastSaveFile;

        private readonly GameObjectToolTipSource _gameObjectToolTipSource;

        /// <summary>
        /// Scale units per second by which Update moves the clock's scale toward its target. It is
        /// recomputed whenever Paused or ClockScale actually changes.
        /// </summary>
        private float _clockScaleChangeRate;

        private bool p_paused;
        private float p_clockScale = 1f;
        private int p_partRot;

        /// <summary>
        /// Changing this flag does not freeze the clock at once. It recomputes the easing rate, and
        /// Update then ramps the clock scale down to zero, or back up, over the durations set in
        /// the rules.
        /// </summary>
        public bool Paused
        {
            get => p_paused;
            set
            {
                if (value != p_paused)
                {
                    p_paused = value;
                    UpdateClockScaleChangeRate();
                }
            }
        }
        /// <summary>
        /// Assigning the current value is ignored, so the easing rate of a transition already in
        /// progress is left unchanged.
        /// </summary>
        public float ClockScale
        {
            get => p_clockScale;
            set
            {
                if (value != p_clockScale)
                {
                    p_clockScale = value;
                    UpdateClockScaleChangeRate();
                }
            }
        }

        /// <summary>
        /// Wraps any integer into the range 0 to 3 quarter turns; for example, -1 becomes 3 and 5
        /// becomes 1.
        /// </summary>
        public int PartRotation
        {
            get => p_partRot;
            set
            {
                while (value < 0)
                    value += 4;
                while (value >= 4)
                    value -= 4;
                p_partRot = value;
            }
        }
        /// <summary>
        /// Converts the quarter-turn count to radians. For example, rotation 2 gives TwoPi / 4 × 2,
        /// which is π.
        /// </summary>
        public Direction PartDirection => (Direction)(Mathx.TwoPi / 4f * this.PartRotation);
        
        public int AutomaticDoorIndex { get; private set; }


        public bool IsGameSavingBlocked => _gameSaveBlocks > 0;


        public bool ShowBlueprints { get; set; }
        /// <summary>
        /// Moves toward 1 or 0 in OnDrawOverlays depending on ShowBlueprints, so toggling the view
        /// fades it rather than snapping. RedprintOpacity follows ShowRedprints in the same way.
        /// </summary>
        public float BlueprintOpacity { get; private set; }

        public bool ShowRedprints { get; set; }
        public float RedprintOpacity { get; private set; }

        /// <summary>
        /// Input hands this to the tooltip source and then clears it, so whoever supplies a tooltip
        /// object has to set it again on every frame.
        /// </summary>
        public IGameObjectToolTip GameObjectForToolTip { get; set; }


        public GameState(GameRoot gameRoot) : base(0.016666f)
        {
            if (gameRoot == null)
            {
                throw new ArgumentNullException(nameof(gameRoot));
            }
            this.GameRoot = gameRoot;
            // XML formatting is on, so the mouse-over text supplied by the game mode can carry
            // markup.
            _shipNameText = new TextRenderer("", IntRect.Zero)
            {
                HAlignment = HAlignment.Center,
                VAlignment = VAlignment.Top,
                Clip = false,
                UseOrthographicTransforms = true,
                XmlFormatting = true
            };

            // Colour, depth and stencil clearing are off because Draw clears the graphics itself
            // before drawing this viewport. The pixel factor is divided by the global UI scale and
            // recomputed in every Draw.
            this.Viewport = new Scene.Dim2.Viewport(null)
            {
                EnableColorClearing = false,
                EnableDepthClearing = false,
                EnableStencilClearing = false,
                AspectMode = Scene.Dim2.AspectMode.ExpandHeight,
                ForcePixelOrthographicLens = true,
                PixelOrthographicFactor = this.Rules.Camera.PixelOrthographicFactor / GuiRoot.GlobalUIScale
            };
            
            this.Viewport.Camera = this.GameRoot.Camera.Camera;
            
            // Ties this state into the model's underlay and overlay render passes and into the
            // viewport's input. Drawing and world input for selection and commands all run through
            // these three handlers.
            this.GameRoot.UnderlayRenderHook.AfterDraw += OnDrawUnderlays;
            this.GameRoot.OverlayRenderHook.AfterDraw += OnDrawOverlays;
            this.Viewport.AfterInput += OnAfterInputViewport;

            // Split handlers are attached and detached as ships enter and leave the root. Ships
            // already present when the state is built are passed through OnShipAdded below so they
            // get the handler too.
            this.GameRoot.ShipAdded += OnShipAdded;
            this.GameRoot.ShipRemoving += OnShipRemoving;

            // The GUI is built only after the viewport, hooks and GameRoot are in place, since its
            // constructor receives this partly initialised state.
            this.GameGui = new GameGui(this);

            this.StateSelectionManager.WidgetSelected += OnSelectionStateSelected;
            this.StateSelectionManager.WidgetDeselected += OnSelectionStateDeselected;

            foreach (Ship ship in this.GameRoot.Ships)
            {
                this.OnShipAdded(ship);
            }

            // Gives the model a back-reference to this state, set only after the GUI and all
            // handlers are wired.
            this.GameRoot.GameState = this;

            _gameObjectToolTipSource = new GameObjectToolTipSource(this);
        }

        public GameState(GameModeManager gameModeManager) : this(new GameRoot(gameModeManager)) { }

        public GameState(GenericSerialReader reader)
            : this(reader.Read<GameRoot>("GameRoot"))
        {
            this.Paused = reader.Read<bool>("Paused");
            this.ClockScale = reader.Read<float>("ClockScale");
            // Sets the clock's scale directly to its target instead of letting Update ease into
            // it. A game saved while paused therefore loads with scale 0 and a paused clock.
            this.GameRoot.Clock.ScaleFactor = GetTargetClockScale();
            this.GameRoot.Clock.Paused = this.Paused;
        }

        /// <summary>
        /// Throws when saving is blocked. The parent directory is created if needed, and the
        /// object-text tree is built in memory before the file is touched.
        /// </summary>
        public void SaveAs(string filepath)
        {
            if (filepath == null)
            {
                throw new ArgumentNullException(nameof(filepath));
            }
            if (this.IsGameSavingBlocked)
            {
                throw new InvalidOperationException("Game saving is currently blocked.");
            }

            string dir = Path.GetDirectoryName(filepath);
            Directory.CreateDirectory(dir);

            ObjectTextFile otf = new ObjectTextFile();
            // The version written here must equal the one Load treats as current. Load runs any
            // other value through UpdateDataFromVersion first.
            App.ObjectTextSerializer.Write(otf, "Version", 3);
            App.ObjectTextSerializer.Write(otf, this);

            // Streams are chained as file, then gzip compressor, then text writer. Disposing the
            // chain in reverse order flushes the compressed data before the file closes.
            using (var fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
            using (var gzipStream = new GZipStream(fileStream, CompressionMode.Compress, true))
            using (TextWriter writer = new StreamWriter(gzipStream))
            {
                otf.WriteTo(writer);
                Logger.Log($"Saved game as \"{Path.GetFileNameWithoutExtension(filepath)}\".");
            }

            // These are recorded only after the write has completed, so QuickLoad and the
            // auto-save timer always refer to a finished save.
            _lastSaveFile = filepath;
            _lastSaveTime = App.Clock.Time;
        }

        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write("GameRoot", this.GameRoot);
            writer.Write("Paused", this.Paused);
            writer.Write("ClockScale", this.ClockScale);
        }

        public void CaptureScreenShot(RenderTarget rt)
        {
            if (rt == null)
            {
                throw new ArgumentNullException(nameof(rt));
            }

            // The current render target, viewport and clipper are saved here, replaced for the
            // capture, and restored at the end.
            RenderTarget oldRt = App.Graphics.RenderTarget;
            IntRect? oldVp = App.Graphics.Viewport;
            IntRect? oldClipper = App.Graphics.Clipper;
            App.Graphics.RenderTarget = rt;
            App.Graphics.Viewport = null;
            App.Graphics.Clipper = null;



            // Takes the union of all bounded renderable rectangles, so the picture frames
            // everything in the world. If there are none, a unit rectangle at the origin is used.
            Rect? bounds = null;
            foreach (Rect renderableBounds in this.GameRoot.BoundedRenderables.GetPositions())
            {
                if (!bounds.HasValue)
                {
                    bounds = renderableBounds;
                }
                else
                {
                    bounds = Rect.BoundRects(bounds.Value, renderableBounds);
                }
            }
            if (!bounds.HasValue)
            {
                bounds = Rect.CenteredOn(Vector2D.Zero, Vector2D.One);
            }
            Vector2D location = bounds.Value.Center;

            Vector2D lensSize = bounds.Value.Size;

            // A temporary camera node is placed under GameRoot, centred on the bounds, with a lens
            // the size of the bounds. The viewport renders every mask bit except the one with
            // value 4 and clears to Color.Zero.
            Scene.Dim2.Node cameraNode = new Scene.Dim2.Node("screenshot camera") { Parent = this.GameRoot, Location = location };
            Scene.Dim2.Camera camera = new Scene.Dim2.Camera { LensSize = lensSize };
            cameraNode.Components.Add(camera);
            Scene.Dim2.Viewport viewport = new Scene.Dim2.Viewport(null, camera)
            {
                RenderMask = ~4u,
                AspectMode = Scene.Dim2.AspectMode.ExpandWidth,
                ClearColor = Color.Zero
            };
            viewport.Draw();
            // Detaches the camera and its node so the capture leaves nothing behind in the scene.
            cameraNode.Components.Remove(camera);
            cameraNode.Parent = null;

            App.Graphics.RenderTarget = oldRt;
            App.Graphics.Viewport = oldVp;
            App.Graphics.Clipper = oldClipper;
        }

        /// <summary>
        /// Returns null both when nothing is selected and when two or more ships are selected.
        /// </summary>
        public Ship GetSingleSelectedShip()
        {
            return this.SelectedShips.Count == 1 ? this.SelectedShips.First() : null;
        }

        /// <summary>
        /// The set is always cleared first, so passing null deselects every ship. The sound plays
        /// only when a ship is given and playSound is true.
        /// </summary>
        public void SelectSingleShip(Ship ship, bool playSound = false)
        {
            this.SelectedShips.Clear();
            if (ship != null)
            {
                this.SelectedShips.Add(ship);
                if (playSound)
                {
                    App.Audio.Play(this.Rules.GameGui.ShipSelectSound, AudioGroups.Interface, false);
                }
            }
        }

        /// <summary>
        /// Returns the state of the single selected state widget. It returns null when no widget is
        /// selected or when the selected widget has no registered state.
        /// </summary>
        public ISelectionState GetSelectionState()
        {
            Widget widget = this.StateSelectionManager.FirstOrDefault();
            if (widget == null)
            {
                return null;
            }
            return this.GetSelectionState(widget);
        }

        public ISelectionState GetSelectionState(Widget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            this.SelectionStates.TryGetValue(widget, out ISelectionState state);
            return state;
        }

        /// <summary>
        /// Evaluated lazily: each ship's world bounding circle is tested against the current view
        /// rectangle at enumeration time. GetOffScreenShips yields exactly the ships this method
        /// skips.
        /// </summary>
        public IEnumerable<Ship> GetOnScreenShips()
        {
            Rect viewRect = this.Viewport.GetWorldViewRect();
            foreach (Ship ship in this.GameRoot.Ships)
            {
                Circle shape = new Circle(ship.WorldCenter, ship.Parts.BoundingRadius);
                if (shape.IntersectsWith(viewRect))
                {
                    yield return ship;
                }
            }
        }

        public IEnumerable<Ship> GetOffScreenShips()
        {
            Rect viewRect = this.Viewport.GetWorldViewRect();
            foreach (Ship ship in this.GameRoot.Ships)
            {
                Circle shape = new Circle(ship.WorldCenter, ship.Parts.BoundingRadius);
                if (!shape.IntersectsWith(viewRect))
                {
                    yield return ship;
                }
            }
        }

        /// <summary>
        /// Meaningful only while the selection rectangle is a zero-size point, that is, when no
        /// drag is in progress. During a drag, or while the GUI holds the mouse, it returns null.
        /// At a point, GetShipsInRect stops at its first match, so the result is the first ship
        /// that passes the condition.
        /// </summary>
        public Ship GetShipUnderCursor(Predicate<Ship> condition = null)
        {
            if (_worldSelectionRect == null || _worldSelectionRect.Value.Size != Vector2D.Zero)
            {
                return null;
            }
            return this.GetShipsInRect(_worldSelectionRect.Value.Regularize(), condition).FirstOrDefault();
        }

        /// <summary>
        /// The dialog's result is a string only when a file was chosen. Any other result, such as a
        /// cancel, saves nothing and records no metric.
        /// </summary>
        public async void PromptToSave()
        {
            if (await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Save) is string saveFile)
            {
                this.SaveAs(saveFile);
                Metrics.OnGameSaved(this, "manual");
            }
        }

        /// <summary>
        /// Each call raises the counter, and the returned struct's Dispose lowers it again.
        /// Wrapping the call in a using statement therefore keeps saving blocked for that scope.
        /// </summary>
        public GameSavingUnblocker BlockGameSaving()
        {
            _gameSaveBlocks++;
            return new GameSavingUnblocker(this);
        }

        /// <summary>
        /// Throws instead of letting the counter go negative, so an unmatched unblock shows up
        /// immediately.
        /// </summary>
        public void UnblockGameSaving()
        {
            if (_gameSaveBlocks == 0)
            {
                throw new InvalidOperationException("Too many calls to UnblockGameSaving.");
            }
            _gameSaveBlocks--;
        }

        /// <summary>
        /// Builds a timestamped file name in the saved games folder and pushes an "Auto-Saving..."
        /// dialog. It waits for the dialog's UntilInput(2) task, then saves, records the metric and
        /// pops the dialog.
        /// </summary>
        public async void AutoSave()
        {
            string filename = $"Auto-Save {DateTime.Now:yyyy-MM-dd_hh-mm-ss}";
            string filepath = (string)(Paths.SavedGamesFolder / (filename + ".savedgame"));
            
            ZeroButtonDialog zbd = new ZeroButtonDialog("Auto-Saving...") { UpdateParent = false };
            App.Director.PushState(zbd);
            await zbd.UntilInput(2);
            this.SaveAs(filepath);
            Metrics.OnGameSaved(this, "auto");
            App.Director.PopState(zbd);
        }

        /// <summary>
        /// Follows the same flow as AutoSave, using a different file prefix, dialog label and
        /// metric tag.
        /// </summary>
        public async void QuickSave()
        {
            string filename = $"Quick-Save {DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            string filepath = (string)(Paths.SavedGamesFolder / (filename + ".savedgame"));

            ZeroButtonDialog zbd = new ZeroButtonDialog("Quick-Saving...") { UpdateParent = false };
            App.Director.PushState(zbd);
            await zbd.UntilInput(2);
            this.SaveAs(filepath);
            Metrics.OnGameSaved(this, "quick");
            App.Director.PopState(zbd);
        }

        /// <summary>
        /// Does nothing unless this session has saved or loaded a file. Otherwise it loads that
        /// file into a new GameState, carries the path over, and swaps the new state in on the
        /// director's stack. Popping this state runs Popped, which disposes this GameRoot.
        /// </summary>
        public async Task QuickLoad()
        {
            if (!String.IsNullOrEmpty(_lastSaveFile))
            {
                ZeroButtonDialog zbd = new ZeroButtonDialog("Loading...") { UpdateParent = false };
                App.Director.PushState(zbd);
                await zbd.UntilInput(2);
                GameState gameState = Load(_lastSaveFile);
                gameState._lastSaveFile = _lastSaveFile;
                App.Director.PopState(zbd);
                App.Director.PopState(this);
                App.Director.PushState(gameState);
                Metrics.OnGameLoaded(gameState, "quick");
            }
        }
        
        /// <summary>
        /// Each of these four methods passes count to CreateTask on the matching counter. That
        /// counter is advanced only by OnDrawUnderlays or OnDrawOverlays, and only while the GUI
        /// root is active.
        /// </summary>
        public Task UntilBeforeDrawUnderlays(int count = 1)
        {
            return _beforeDrawUnderlaysTasks.CreateTask(count);
        }

        public Task UntilAfterDrawUnderlays(int count = 1)
        {
            return _afterDrawUnderlaysTasks.CreateTask(count);
        }

        public Task UntilBeforeDrawOverlays(int count = 1)
        {
            return _beforeDrawOverlaysTasks.CreateTask(count);
        }

        public Task UntilAfterDrawOverlays(int count = 1)
        {
            return _afterDrawOverlaysTasks.CreateTask(count);
        }

        /// <summary>
        /// Decompresses the whole file into memory in 1 KB chunks, then parses and deserializes it.
        /// Any failure except IncompatibleSavedGameVersionException is logged and rethrown; the log
        /// includes the parsed text if parsing succeeded, and the failure is reported to Metrics.
        /// An incompatible version passes through without logging.
        /// </summary>
        public static GameState Load(string filepath)
        {
            ObjectTextFile otf = null;
            try
            {
                using (var fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress, true))
                {
                    byte[] buffer = new byte[1024];
                    MemoryStream uncompressedStream = new MemoryStream();

                    int numRead;
                    while ((numRead = gzipStream.Read(buffer, 0, 1024)) > 0)
                    {
                        uncompressedStream.Write(buffer, 0, numRead);
                    }
                    uncompressedStream.Position = 0;
                    // otf is assigned before deserializing, so if deserialization throws, the
                    // catch block can still dump the file's text.
                    otf = new ObjectTextFile(uncompressedStream);
                    // The loaded state remembers its source path, which is what later makes
                    // QuickLoad reload this same file.
                    GameState gameState = Load(otf);
                    gameState._lastSaveFile = filepath;
                    Logger.Log($"Loaded game from '{filepath}'.");
                    return gameState;
                }
            }
            catch (Exception ex) when (!(ex is IncompatibleSavedGameVersionException))
            {
                string path = Path.GetFileNameWithoutExtension(filepath);
                Logger.LogError($"Exception thrown while loading game \"{path}\": " + ex);
                if (otf != null)
                {
                    Logger.Log("Saved game follows:");
                    Logger.Log("----------");
                    Logger.Log(otf.GetDefiningText());
                }
                Metrics.OnLoadGameError(path, ex);
                throw;
            }
        }

        /// <summary>
        /// A file without a "Version" entry counts as version 0. UpdateDataFromVersion has no
        /// upgrade step for 0 and throws.
        /// </summary>
        public static GameState Load(ObjectTextFile tf)
        {
            // current version is 3
            int version = tf.Contains("Version") ? App.ObjectTextSerializer.Read<int>(tf, "Version") : 0;
            if (version != 3)
            {
                UpdateDataFromVersion(tf, version);
            }

            return App.ObjectTextSerializer.Read<GameState>(tf);
        }

        /// <summary>
        /// Swallows every exception, including the incompatible-version one, and returns null. The
        /// dialog shows the exception message only when showErrorDialog is true.
        /// </summary>
        public static GameState TryLoad(string filepath, bool showErrorDialog)
        {
            try
            {
                return Load(filepath);
            }
            catch (Exception ex)
            {
                if (showErrorDialog)
                {
                    OneButtonDialog.Show(ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Starts a fresh session around one player ship loaded from file. The camera is centred on
        /// the ship, the ship is selected, and UpdatingUIState is raised so the GUI reflects the
        /// selection.
        /// </summary>
        public static GameState CreateWithShip(string shipFilepath, GameModeManager gameModeManager)
        {
            if (shipFilepath == null)
            {
                throw new ArgumentNullException(nameof(shipFilepath));
            }

            GameState gameState = new GameState(gameModeManager);

            Ship ship = Ship.Load(ShipRules.Player, shipFilepath, 0, false, false, true);
            gameState.GameRoot.AddShip(ship, true);
            gameState.GameRoot.Camera.Location = ship.WorldCenter;
            gameState.SelectSingleShip(ship);
            gameState.UpdateUIState();
            return gameState;
        }

        /// <summary>
        /// Strips extensions until none are left. "dir/a.b.savedgame" first becomes "a.b", then
        /// "a", and one more pass returns "a" unchanged, which ends the loop. The first pass also
        /// drops the directory part.
        /// </summary>
        public static string GetNameFromFilename(string filename)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            while (name != filename)
            {
                filename = name;
                name = Path.GetFileNameWithoutExtension(filename);
            }
            return name;
        }


        /// <summary>
        /// Resets _lastSaveTime so the auto-save interval counts from the moment the game comes
        /// onto the stack.
        /// </summary>
        protected override void Pushed()
        {
            GameGui.RegisterWindow(App.Window);
            Pushing?.Invoke(this, EventArgs.Empty);
            this.IsOnStateStack = true;
            _lastSaveTime = App.Clock.Time;
            Logger.Log($"Game pushed onto stack.");
            Logger.Log($"Game mode is: {this.GameRoot.GameModeManager.GetType().Name}");
            Metrics.OnGamePushed(this);
        }

        /// <summary>
        /// The GameRoot is disposed last, after metrics, logging, GUI unregistration and the
        /// Popping handlers have run.
        /// </summary>
        protected override void Popped()
        {
            Metrics.OnGamePopped(this);
            Logger.Log($"Game popped off stack.");
            GameGui.UnregisterWindow();
            Popping?.Invoke(this, EventArgs.Empty);
            this.IsOnStateStack = false;
            this.GameRoot.Dispose();
        }

        /// <summary>
        /// Activated and Deactivated mirror each other. They subscribe and unsubscribe the window
        /// events, trap or release the cursor when LockCursor is set, and resume or pause the
        /// root's default audio group.
        /// </summary>
        protected override void Activated()
        {
            App.Window.DragEnter += OnDragEnter;
            App.Window.Deactivated += OnWindowDeactivated;
            if (Settings.LockCursor)
            {
                App.Mouse.Trap();
            }
            this.GameRoot.DefaultAudioGroup.ResumeAll();
        }

        protected override void Deactivated()
        {
            this.GameRoot.DefaultAudioGroup.PauseAll();
            App.Window.DragEnter -= OnDragEnter;
            App.Window.Deactivated -= OnWindowDeactivated;
            if (Settings.LockCursor)
            {
                App.Mouse.Untrap();
            }
        }

        /// <summary>
        /// Builds debug and cheat menus. Every ship action loops over SelectedShips, so with
        /// nothing selected those entries change nothing.
        /// </summary>
        private void OnDebugMenus(QuickGui gui)
        {
            using (gui.MenuCategory("Game"))
            {
                if (gui.MenuItem("Edit GameState"))
                {
                    ZennoVikApp.Instance.DeveloperTools.OpenEditorWindow(this);
                }
                using (gui.MenuSubCategory("Debug"))
                {
                    this.GameRoot.OnDebugMenu(gui);
                }
            }
            using (gui.MenuCategory("Cheat"))
            {
                if (gui.MenuItem($"Add {100000.ToMoneyString()}"))
                {
                    this.GameRoot.PlayerState.Money += 100000;
                }
                using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight, QuickWidgetModifiers.DisableAutoHeight, QuickWidgetModifiers.Height(28), QuickWidgetModifiers.AutoWidth, QuickWidgetModifiers.MinAutoWidth(150), QuickWidgetModifiers.MaxAutoWidth(150)))
                {
                    gui.Label(" Money: ", QuickWidgetModifiers.PercentileWidth(40), QuickWidgetModifiers.TextAlignLeft);
                    this.GameRoot.PlayerState.Money = gui.Int32EditField(this.GameRoot.PlayerState.Money, QuickWidgetModifiers.Dock(DockMode.Fill), QuickWidgetModifiers.PercentileWidth(60));
                }
            }
            using (gui.MenuCategory("Ship"))
            {
                using (gui.MenuSubCategory("Set Health"))
                {
                    if (gui.MenuItem("100%"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            foreach (Part part in ship.Parts)
                            {
                                part.Health = part.Rules.MaxHealth;
                            }
                        }
                    }
                    if (gui.MenuItem("66%"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            foreach (Part part in ship.Parts)
                            {
                                // The product is truncated to an int: a MaxHealth of 150 gives 99.
                                part.Health = (int)(part.Rules.MaxHealth * 0.66);
                            }
                        }
                    }
                    if (gui.MenuItem("33%"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            foreach (Part part in ship.Parts)
                            {
                                part.Health = (int)(part.Rules.MaxHealth * 0.33);
                            }
                        }
                    }
                    if (gui.MenuItem("Random"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            foreach (Part part in ship.Parts)
                            {
                                part.Health = App.Rand.Int32(1, part.Rules.MaxHealth);
                            }
                        }
                    }
                }
                using (gui.MenuSubCategory("Crew"))
                {
                    if (gui.MenuItem("Set to Max"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            ship.Crew.AdjustCrewPopulation();
                        }
                    }
                    if (gui.MenuItem("Set to Zero"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            ship.Crew.RemoveRandomCrew(ship.Crew.Count);
                        }
                    }
                    if (gui.MenuItem("Add One"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            ship.Crew.CreateCrewmenAtRandomParts(1);
                        }
                    }
                    if (gui.MenuItem("Add Five"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            ship.Crew.CreateCrewmenAtRandomParts(5);
                        }
                    }
                    if (gui.MenuItem("Remove One"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            ship.Crew.RemoveRandomCrew(1);
                        }
                    }
                    if (gui.MenuItem("Remove Five"))
                    {
                        foreach (Ship ship in this.SelectedShips)
                        {
                            ship.Crew.RemoveRandomCrew(5);
                        }
                    }
                }
                using (gui.MenuSubCategory("Drain"))
                {
                    // "All" is read once and OR-ed into every ammo item's test. Choosing it drains
                    // every ammo type listed in the player ship rules; a single item drains only
                    // the storages holding that type.
                    bool startDrop = gui.MenuItem("All");
                    gui.MenuSeparator();
                    foreach (AmmoRules ammo in ShipRules.Player.Ammo)
                    {
                        if (gui.MenuItem(ammo.ID) || startDrop)
                        {
                            foreach (Ship ship in this.SelectedShips)
                            {
                                foreach (Part part in ship.Parts)
                                {
                                    foreach (BaseAmmoStorage storage in part.GetComponents<BaseAmmoStorage>())
                                    {
                                        if (storage.AmmoType == ammo)
                                        {
                                            storage.Ammo = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                using (gui.MenuSubCategory("Fill"))
                {
                    bool startFill = gui.MenuItem("All");
                    gui.MenuSeparator();
                    foreach (AmmoRules ammo in ShipRules.Player.Ammo)
                    {
                        if (gui.MenuItem(ammo.ID) || startFill)
                        {
                            foreach (Ship ship in this.SelectedShips)
                            {
                                foreach (Part part in ship.Parts)
                                {
                                    foreach (BaseAmmoStorage storage in part.GetComponents<BaseAmmoStorage>())
                                    {
                                        if (storage.AmmoType == ammo)
                                        {
                                            storage.InitializeToMax();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                gui.MenuSeparator();
                // All over an empty selection is true, so these toggles show as checked when
                // nothing is selected. A new value is applied only when the clicked value differs
                // from the combined one.
                bool invulnerable = this.SelectedShips.All(s => s.IsInvulnerable);
                bool newInvulnerable = gui.MenuToggleItem("Invulnerable", invulnerable);
                if (newInvulnerable != invulnerable)
                {
                    this.SelectedShips.ForEach(s => s.IsInvulnerable = newInvulnerable);
                }
                bool autoFire = this.SelectedShips.All(s => s.Weapons.AutoFire);
                bool newAutoFire = gui.MenuToggleItem("Auto Fire Weapons", autoFire);
                if (newAutoFire != autoFire)
                {
                    this.SelectedShips.ForEach(s => s.Weapons.AutoFire = newAutoFire);
                }
                bool autoRotate = this.SelectedShips.All(s => s.Weapons.AutoRotate);
                bool newAutoRotate = gui.MenuToggleItem("Auto Rotate Weapons", autoRotate);
                if (newAutoRotate != autoRotate)
                {
                    this.SelectedShips.ForEach(s => s.Weapons.AutoRotate = newAutoRotate);
                }
            }
            this.GameRoot.GameModeManager.OnDebugMenus(gui);
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            this.DragEnter?.Invoke(this, e);
        }

        /// <summary>
        /// Goes through the Paused property, so the clock eases down to a stop instead of freezing
        /// instantly.
        /// </summary>
        private void OnWindowDeactivated(object sender, EventArgs e)
        {
            if (Settings.AutoPauseOnLostFocus)
            {
                this.Paused = true;
            }
        }

        /// <summary>
        /// Culls first, so removed ships are never drawn as selected. The mouse is disabled around
        /// the viewport draw whenever Input decided the GUI holds it.
        /// </summary>
        protected override void Draw(StateMethodInvoker drawParent)
        {
            CullInsignificantSelectedShips();
            App.Graphics.Clear();
            if (_uiReacted)
            {
                App.Mouse.Disable();
            }
            // Recomputed every frame so that a change to the global UI scale takes effect without
            // rebuilding the viewport.
            this.Viewport.PixelOrthographicFactor = this.Rules.Camera.PixelOrthographicFactor / GuiRoot.GlobalUIScale;
            this.Viewport.Draw();
            if (_uiReacted)
            {
                App.Mouse.Enable();
            }
            this.GameGui.Draw();
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            // Moves the scale toward its target by rate × frame time. For example, going from 1 to
            // 0 at rate 2 with 0.1 s frames gives 0.8, 0.6, and so on, reaching 0 after 0.5 s.
            // Only then does the clock count as paused.
            this.GameRoot.Clock.ScaleFactor = Mathx.MoveToward(this.GameRoot.Clock.ScaleFactor, GetTargetClockScale(), _clockScaleChangeRate * (float)App.Clock.DeltaTime);
            this.GameRoot.Clock.Paused = this.GameRoot.Clock.ScaleFactor == 0f;
            CullInsignificantSelectedShips();

            this.GameRoot.Update();

            this.WorldMouseLoc = this.Viewport.TransformScreenPointToWorld((Vector2D)App.Mouse.Location);
            this.HandleAutoSave();
        }

        private float GetTargetClockScale()
        {
            return (this.Paused ? 0f : this.ClockScale);
        }

        /// <summary>
        /// The rate is the remaining distance divided by the rules' increase or decrease duration,
        /// so each transition lasts that duration from wherever the scale currently is. For
        /// example, rising from 0.4 to 1 with an increase duration of 2 gives 0.6 / 2 = 0.3 per
        /// second. A zero distance gives a rate of 0.
        /// </summary>
        private void UpdateClockScaleChangeRate()
        {
            float targetClockScale = this.GetTargetClockScale();
            if (targetClockScale > this.GameRoot.Clock.ScaleFactor)
            {
                _clockScaleChangeRate = Math.Abs(this.GameRoot.Clock.ScaleFactor - this.GetTargetClockScale()) / this.Rules.ClockScaleIncreaseDuration;
            }
            else if (targetClockScale < this.GameRoot.Clock.ScaleFactor)
            {
                _clockScaleChangeRate = Math.Abs(this.GameRoot.Clock.ScaleFactor - this.GetTargetClockScale()) / this.Rules.ClockScaleDecreaseDuration;
            }
            else
            {
                _clockScaleChangeRate = 0f;
            }
        }

        /// <summary>
        /// While auto-save is off, the timer keeps resetting, so switching it on waits a full
        /// interval. While paused the timer is not reset, so a save can fire right after unpausing.
        /// An active block postpones it until the block is released.
        /// </summary>
        private void HandleAutoSave()
        {
            if (Settings.AutoSave)
            {
                if (!this.Paused)
                {
                    if (!this.IsGameSavingBlocked && App.Clock.Time > _lastSaveTime + Settings.AutoSaveInterval)
                    {
                        this.AutoSave();
                    }
                }
            }
            else
            {
                _lastSaveTime = App.Clock.Time;
            }
        }

        /// <summary>
        /// Order matters here. The world mouse position and the selection are refreshed before the
        /// GUI handlers run, the GUI receives input before the world does, and viewport input,
        /// which raises AfterInput, runs with the mouse masked if the GUI claimed it.
        /// </summary>
        protected override void Input(StateMethodInvoker inputParent)
        {
            this.WorldMouseLoc = this.Viewport.TransformScreenPointToWorld((Vector2D)App.Mouse.Location);
            this.CullInsignificantSelectedShips();
            this.UpdateUIState();
            this.GameGui.Input();
            // If something already disabled the mouse, the GUI counts as having reacted. Otherwise
            // the flag is re-read only while both buttons are up and not just released. A drag
            // therefore keeps the owner it had when it began, even if it crosses a widget.
            if (App.Mouse.IsDisabled)
            {
                _uiReacted = true;
            }
            else if (!App.Mouse.ButtonIsDown(MouseButton.Left) && !App.Mouse.ButtonWasReleased(MouseButton.Left) && !App.Mouse.ButtonIsDown(MouseButton.Right) && !App.Mouse.ButtonWasReleased(MouseButton.Right))
            {
                _uiReacted = this.GameGui.Reacted;
            }


            if (_uiReacted)
            {
                App.Mouse.Disable();
            }
            this.Viewport.Input();
            if (_uiReacted)
            {
                App.Mouse.Enable();
            }

            this.HandleHotkeys();

            _gameObjectToolTipSource.UpdateGameObject(this.GameObjectForToolTip);
            this.GameObjectForToolTip = null;
        }

        private void UpdateUIState()
        {
            UpdatingUIState?.Invoke(this, EventArgs.Empty);
        }

        private void GetCommandInputState(out bool showSelected, out bool appendMode, out bool widgetMode, out bool focusMode)
        {
            // Left Shift selects append mode, Left Ctrl selects focus mode, and widget mode
            // follows append mode. Selected ships stay shown unless a plain left drag is in
            // progress that would replace the selection. When deselection is disallowed, a drag
            // over no selectable ships also keeps them shown, since releasing it changes nothing.
            appendMode = App.Keyboard.KeyIsDown(false, Key.LeftShift);
            focusMode = App.Keyboard.KeyIsDown(false, Key.LeftCtrl);
            showSelected = appendMode || focusMode ||
                !App.Mouse.ButtonIsDown(MouseButton.Left) || !IsPlayerControlEnabled
                    || (!Settings.AllowShipDeselection && !this.GetShipsInSelectionRect(false).Any());
            widgetMode = appendMode;
        }

        /// <summary>
        /// Skipped entirely while the GUI root is inactive, and in that case the underlay counters
        /// do not advance. The before counter advances ahead of the mode and selection-state
        /// underlays; the after counter advances once the rings and the hover label are drawn.
        /// </summary>
        private void OnDrawUnderlays(object sender, Scene.Dim2.DrawEventArgs e)
        {
            if (!this.GameGui.RootWidget.WidgetActive)
            {
                return;
            }
            _beforeDrawUnderlaysTasks.Increment();
            this.GameRoot.GameModeManager.DrawUnderlays();

            ISelectionState selectionState = GetSelectionState();
            if (selectionState != null)
            {
                selectionState.DrawUnderlay(e);
            }

            bool showSelected, appendMode, widgetMode, focusMode;
            this.GetCommandInputState(out showSelected, out appendMode, out widgetMode, out focusMode);
            if (this.IsPlayerControlEnabled)
            {
                DrawSelectedCommandUnderlays(showSelected, appendMode, widgetMode);
            }
            DrawSelectionCircles(showSelected, focusMode);
            if (!focusMode)
            {
                DrawContextCircle();
            }
            DrawShipMouseoverUnderlays();

            _afterDrawUnderlaysTasks.Increment();
        }

        /// <summary>
        /// Ships under the selection rectangle that are not shown as selected preview their own
        /// commands. Each selected, commandable ship draws either its pending right-drag command or
        /// its queued commands. In append mode the pending command is drawn after the queue,
        /// starting at NextCommandOrigin; otherwise it starts at the ship's centre.
        /// </summary>
        private void DrawSelectedCommandUnderlays(bool showSelected, bool appendMode, bool widgetMode)
        {
            float zoom = this.GameRoot.Camera.UniformScale;
            float pixelScale = GetPixelToWorldScale();

            IEnumerable<Ship> commandableShips = this.GetCommandableShipsInSelectionRect();
            foreach (Ship ship in commandableShips)
            {
                if (!showSelected || !_selectedShips.Contains(ship))
                {
                    ship.Commands.DrawCommandUnderlays(this.WorldMouseLoc, zoom, pixelScale, widgetMode);
                }
            }

            if (showSelected)
            {
                foreach (Ship ship in this.CommandableSelectedShips)
                {
                    if (_pendingCommands.TryGetValue(ship, out Command pendingCommand))
                    {
                        // NOTE: I don't like the hasty way I did this, but it kind of gets the job done. :|
                        if (appendMode)
                        {
                            ship.Commands.DrawCommandUnderlays(WorldMouseLoc, zoom, pixelScale, widgetMode);
                            pendingCommand.DrawUnderlay(ship.Commands.NextCommandOrigin, this.WorldMouseLoc, this.GameRoot.Camera.UniformScale, pixelScale, false, true);
                        }
                        else
                        {
                            pendingCommand.DrawUnderlay(ship.WorldCenter, this.WorldMouseLoc, this.GameRoot.Camera.UniformScale, pixelScale, widgetMode, true);
                        }
                    }
                    else
                    {
                        ship.Commands.DrawCommandUnderlays(WorldMouseLoc, zoom, pixelScale, widgetMode);
                    }
                }
            }
        }

        /// <summary>
        /// Selected rings grow to cover blueprint and destroyed-part bounds when those views are
        /// on. The circle is in ship space, so only its centre is transformed to world space. The
        /// sprite differs for ships the local player cannot command.
        /// </summary>
        private void DrawSelectionCircles(bool showSelected, bool focusMode)
        {
            if (showSelected)
            {
                foreach (Ship ship in _selectedShips)
                {
                    Circle shape = ship.Parts.BoundingCircle.Value;
                    if (this.ShowBlueprints && ship.BlueprintParts.Count > 0)
                    {
                        shape = Circle.BoundCircles(shape, ship.BlueprintParts.BoundingCircle.Value);
                    }
                    if (this.ShowRedprints && ship.DestroyedParts.Count > 0)
                    {
                        shape = Circle.BoundCircles(shape, ship.DestroyedParts.BoundingCircle.Value);
                    }
                    ISprite sprite = (ship.Commands.CanReceiveCommandsFromLocalPlayer && this.IsPlayerControlEnabled
                        ? this.Rules.Overlays.SelectedShipCircleSprite
                        : this.Rules.Overlays.SelectedUncontrollableShipCircleSprite);
                    ShipRenderer.DrawShipCircle(sprite, ship.TransformPointToWorld(shape.Center), Color.White, shape.Radius + SELECTION_CIRCLE_INFLATE, this.GameRoot.Camera.UniformScale);
                }
            }
            // In focus mode every ship under the rectangle gets a focus ring, whether it can be
            // selected or not. Otherwise only selectable ships get tentative rings.
            if (focusMode)
            {
                IEnumerable<Ship> focusableShips = GetShipsInSelectionRect(true);
                foreach (Ship ship in focusableShips)
                {
                    ShipRenderer.DrawShipCircle(this.Rules.Overlays.FocusShipCircleSprite, ship.WorldCenter, Color.White, ship.Parts.BoundingRadius + SELECTION_CIRCLE_INFLATE, this.GameRoot.Camera.UniformScale);
                }
            }
            else
            {
                IEnumerable<Ship> selectableShips = GetShipsInSelectionRect(false);
                foreach (Ship ship in selectableShips)
                {
                    // _worldSelectionRect cannot be null here, because GetShipsInSelectionRect
                    // yields nothing when it is null. At a hover point, enemies of any selected
                    // ship get no tentative ring; DrawContextCircle may draw an attack ring for
                    // them instead.
                    if (_worldSelectionRect.Value.Size == Vector2D.Zero && _selectedShips.Any(s => s.IsEnemiesWith(ship)))
                    {
                        continue;
                    }
                    if (!showSelected || !_selectedShips.Contains(ship))
                    {
                        ISprite sprite = (ship.Commands.CanReceiveCommandsFromLocalPlayer && this.IsPlayerControlEnabled
                            ? this.Rules.Overlays.TentativeShipCircleSprite
                            : this.Rules.Overlays.TentativeUncontrollableShipCircleSprite);
                        ShipRenderer.DrawShipCircle(sprite, ship.WorldCenter, Color.White, ship.Parts.BoundingRadius + SELECTION_CIRCLE_INFLATE, this.GameRoot.Camera.UniformScale);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the attack ring only when GetCommandContext returns a ship context. That happens
        /// when the hovered ship is an enemy of a selected ship that can execute commands.
        /// </summary>
        private void DrawContextCircle() // tentative attack circles
        {
            if (!this.IsPlayerControlEnabled)
            {
                return;
            }
            CommandContext commandContext = GetCommandContext();
            if (commandContext is CommandContext.ShipContext shipContext)
            {
                Ship ship = shipContext.Target;
                ISprite sprite = this.Rules.Overlays.TentativeAttackCommandCircleSprite;
                ShipRenderer.DrawShipCircle(sprite, ship.WorldCenter, Color.White, ship.Parts.BoundingRadius + SELECTION_CIRCLE_INFLATE, this.GameRoot.Camera.UniformScale);
            }
        }

        /// <summary>
        /// Labels the hovered ship only if its metadata holds a non-empty name; the displayed text
        /// comes from the game mode. The anchor is the world point one unit beyond the bounding
        /// radius along +Y, converted to screen coordinates, with the font scaled to the UI.
        /// </summary>
        private void DrawShipMouseoverUnderlays()
        {
            Ship ship = GetShipUnderCursor();
            if (String.IsNullOrEmpty(ship?.Metadata.ShipName))
            {
                return;
            }

            Vector2D textLoc2D = ship.WorldCenter + new Vector2D(0, ship.Parts.BoundingRadius + 1);
            IntVector2D textLoc = (IntVector2D)this.Viewport.TransformScreenPointFromWorld(textLoc2D);
            _shipNameText.Rect = new IntRect(textLoc, IntVector2D.Zero);
            _shipNameText.Text = GameRoot.GameModeManager.GetShipMouseOverText(ship);
            _shipNameText.FontScale = GuiRoot.GlobalUIScale;
            _shipNameText.Draw();
        }

        /// <summary>
        /// Pending commands and the drag rectangle are drawn only while player control is enabled.
        /// The after-overlay counter advances before the selection state draws its overlay, so
        /// tasks waiting on it resume ahead of that draw.
        /// </summary>
        private void OnDrawOverlays(object sender, Scene.Dim2.DrawEventArgs e)
        {
            if (!this.GameGui.RootWidget.WidgetActive)
            {
                return;
            }
            _beforeDrawOverlaysTasks.Increment();
            this.GameRoot.GameModeManager.DrawOverlays();

            if (this.IsPlayerControlEnabled)
            {
                bool showSelected, appendMode, widgetMode, focusMode;
                GetCommandInputState(out showSelected, out appendMode, out widgetMode, out focusMode);
                DrawSelectedCommandOverlays(showSelected, appendMode, widgetMode);
                DrawSelectionRect(focusMode);
            }

            if (this.ShowBlueprints)
            {
                // Each step is frame time divided by the transition duration, so a full fade takes
                // exactly that duration. With 0.25 s and 0.1 s frames, opacity goes 0, 0.4, 0.8,
                // 1. Blueprints are drawn only for a single selected ship, while redprints are
                // drawn for every selected ship.
                this.BlueprintOpacity = Mathx.MoveToward(this.BlueprintOpacity, 1, App.Clock.DeltaTime / Rules.BlueprintTransitionDuration);
            }
            else
            {
                this.BlueprintOpacity = Mathx.MoveToward(this.BlueprintOpacity, 0, App.Clock.DeltaTime / Rules.BlueprintTransitionDuration);
            }
            if (this.BlueprintOpacity > 0f)
            {
                this.GetSingleSelectedShip()?.BlueprintRenderer.DrawBlueprints(this.BlueprintOpacity);
            }
            if (this.ShowRedprints)
            {
                this.RedprintOpacity = Mathx.MoveToward(this.RedprintOpacity, 1, App.Clock.DeltaTime / Rules.BlueprintTransitionDuration);
            }
            else
            {
                this.RedprintOpacity = Mathx.MoveToward(this.RedprintOpacity, 0, App.Clock.DeltaTime / Rules.BlueprintTransitionDuration);
            }
            if (this.RedprintOpacity > 0f)
            {
                foreach (Ship ship in this.SelectedShips)
                {
                    ship.RedprintRenderer.DrawRedprints(this.RedprintOpacity);
                }
            }
            _afterDrawOverlaysTasks.Increment();
            ISelectionState selectionState = GetSelectionState();
            if (selectionState != null)
            {
                selectionState.DrawOverlay(e);
            }
        }

        private void DrawSelectedCommandOverlays(bool showSelected, bool appendMode, bool widgetMode)
        {
            // NOTE: This is basically grotesquely copypasted from DrawSelectedCommandUnderlays

            float zoom = this.GameRoot.Camera.UniformScale;
            float pixelScale = GetPixelToWorldScale();

            IEnumerable<Ship> commandableShips = this.GetCommandableShipsInSelectionRect();
            foreach (Ship ship in commandableShips)
            {
                if (!showSelected || !_selectedShips.Contains(ship))
                {
                    ship.Commands.DrawCommandOverlays(WorldMouseLoc, zoom, pixelScale, widgetMode);
                }
            }

            if (showSelected)
            {
                foreach (Ship ship in this.CommandableSelectedShips)
                {
                    if (_pendingCommands.TryGetValue(ship, out Command pendingCommand))
                    {
                        // NOTE: I don't like the hasty way I did this, but it kind of gets the job done. :|
                        if (appendMode)
                        {
                            ship.Commands.DrawCommandOverlays(WorldMouseLoc, zoom, pixelScale, widgetMode);
                            pendingCommand.DrawOverlay(ship.Commands.NextCommandOrigin, this.WorldMouseLoc, this.GameRoot.Camera.UniformScale, pixelScale, false, true);
                        }
                        else
                        {
                            pendingCommand.DrawOverlay(ship.WorldCenter, this.WorldMouseLoc, this.GameRoot.Camera.UniformScale, pixelScale, widgetMode, true);
                        }
                    }
                    else
                    {
                        ship.Commands.DrawCommandOverlays(this.WorldMouseLoc, zoom, pixelScale, widgetMode);
                    }
                }
            }
        }

        /// <summary>
        /// Hover points and clicks draw nothing. A drag draws a filled quad plus four outline
        /// segments, each mapped to the matching edge of the sprite's UV rectangle, in either focus
        /// or selection style.
        /// </summary>
        private void DrawSelectionRect(bool focusMode)
        {
            if (_worldSelectionRect == null || (_worldSelectionRect.Value.Width == 0f && _worldSelectionRect.Value.Height == 0f))
            {
                return;
            }

            Rect selectionRect = _worldSelectionRect.Value.Regularize();
            ISprite sprite = focusMode ? this.Rules.Overlays.FocusFillSprite : this.Rules.Overlays.SelectionFillSprite;
            App.Graphics.SetToMaterial(sprite);
            Quad quad = new Quad(selectionRect, sprite);
            App.Graphics.Draw(ref quad);

            sprite = focusMode ? this.Rules.Overlays.FocusOutlineSprite : this.Rules.Overlays.SelectionOutlineSprite;
            App.Graphics.SetToMaterial(sprite);
            Seg seg = new Seg(selectionRect.LeftSegment, sprite.VertexColor, sprite.UVRect.LeftSegment);
            App.Graphics.Draw(ref seg);
            seg = new Seg(selectionRect.TopSegment, sprite.VertexColor, sprite.UVRect.TopSegment);
            App.Graphics.Draw(ref seg);
            seg = new Seg(selectionRect.RightSegment, sprite.VertexColor, sprite.UVRect.RightSegment);
            App.Graphics.Draw(ref seg);
            seg = new Seg(selectionRect.BottomSegment, sprite.VertexColor, sprite.UVRect.BottomSegment);
            App.Graphics.Draw(ref seg);
        }

        /// <summary>
        /// Runs after the viewport has processed input. With player control enabled, command
        /// widgets on the selected ships get first claim, and only unclaimed input reaches
        /// selection and commanding. Camera focus, right-click clearing and the selection state's
        /// own input run either way.
        /// </summary>
        private void OnAfterInputViewport(object sender, Scene.Dim2.InputEventArgs e)
        {
            WorldMouseLoc = this.Viewport.TransformScreenPointToWorld((Vector2D)App.Mouse.Location);
            this.GetCommandInputState(out bool showSelected, out bool appendMode, out bool widgetMode, out bool focusMode);
            if (this.IsPlayerControlEnabled)
            {
                if (focusMode)
                {
                    App.Window.Cursor = this.Rules.Overlays.FocusModeCursor;
                }
                bool consumed = InputCommandWidgets(widgetMode, appendMode);
                if (!consumed)
                {
                    InputSelectShips(appendMode, focusMode);
                    InputCommandShips(appendMode);
                }
            }

            if (this._selectedShips.Count > 0)
            {
                // Frames the selected ships with the camera. Without Shift, a Left Alt press
                // triggers it; in append mode KeysWerePressed must report Left Alt and Left Shift,
                // and appendMode is passed on to FocusOn.
                if (((appendMode && App.Keyboard.KeysWerePressed(Key.LeftAlt, Key.LeftShift)) ||
                     (!appendMode && App.Keyboard.KeyWasPressed(Key.LeftAlt))))
                {
                    this.GameRoot.Camera.ViewController.FocusOn(this._selectedShips, appendMode, true);
                }
            }

            // A right click clears the active selection state only when the setting allows it and
            // the state opts in through ClearOnEscape.
            if (App.Mouse.ButtonWasPressed(MouseButton.Right) && Settings.RightClickDeselect)
            {
                ISelectionState selectionState = GetSelectionState();

                if (selectionState != null && selectionState.ClearOnEscape)
                {
                    this.StateSelectionManager.ClearSelected();
                }
            }

            {
                // The state is read again after the possible clear, so a state cleared above no
                // longer receives this frame's input.
                ISelectionState selectionState = GetSelectionState();
                selectionState?.Input(e);
            }
        }

        /// <summary>
        /// Uses |= so that every commandable selected ship still gets input after another one has
        /// consumed it.
        /// </summary>
        private bool InputCommandWidgets(bool widgetMode, bool appendMode) // returns whether a command widget consumed the input
        {
            float zoom = this.GameRoot.Camera.UniformScale;
            float pixelScale = this.GetPixelToWorldScale();
            bool consumed = false;

            foreach (Ship ship in this.CommandableSelectedShips)
            {
                consumed |= ship.Commands.InputCommands(WorldMouseLoc, zoom, pixelScale, widgetMode, appendMode);
            }
            return consumed;
        }

        private void InputSelectShips(bool appendMode, bool focusMode)
        {
            // Setup the world selection rect.
            if (_worldSelectionRect != null && App.Mouse.ButtonIsDown(MouseButton.Left) && !App.Mouse.ButtonWasPressed(MouseButton.Left))
            {
                // While the left button stays down after the press frame, only the far corner
                // follows the mouse. The return keeps the anchor from being reset further down.
                Rect selectionRect = _worldSelectionRect.Value;
                selectionRect.Right = this.WorldMouseLoc.X;
                selectionRect.Bottom = this.WorldMouseLoc.Y;
                this._worldSelectionRect = selectionRect;
                return;
            }

            // Have the player select ships with a click-release.
            else if (App.Mouse.ButtonWasReleased(MouseButton.Left) && _worldSelectionRect != null)
            {
                // On release in focus mode, the camera frames the ships under the rectangle
                // instead of selecting them. Otherwise a plain release replaces the selection and
                // Shift appends to it. When deselection is disallowed, a release over no
                // selectable ships changes nothing.
                if (focusMode)
                {
                    if (this.GetShipsInSelectionRect(true).Any())
                    {
                        this.GameRoot.Camera.ViewController.FocusOn(this.GetShipsInSelectionRect(true), appendMode, true);
                    }
                }
                else if (Settings.AllowShipDeselection || this.GetShipsInSelectionRect(false).Any())
                {
                    if (!appendMode)
                    {
                        _selectedShips.Clear();
                    }
                    bool playSound = false;
                    foreach (Ship ship in this.GetShipsInSelectionRect(false))
                    {
                        _selectedShips.Add(ship);
                        playSound = true;
                    }
                    if (playSound)
                    {
                        App.Audio.Play(this.Rules.GameGui.ShipSelectSound, AudioGroups.Interface, false);
                    }
                }
            }

            // On every other frame, including press and release frames, a zero-size rectangle is
            // re-anchored at the mouse. It serves as the hover point for GetShipUnderCursor and as
            // the start of the next drag. It is null while the GUI holds the mouse.
            if (!this._uiReacted)
            {
                this._worldSelectionRect = new Rect(this.WorldMouseLoc, Vector2D.Zero);
            }
            else
            {
                this._worldSelectionRect = null;
            }
        }

        /// <summary>
        /// Handles the pending-command lifecycle. A right press creates the commands, holding the
        /// button adjusts them, and releasing hands them to the ships. Any other frame, or an empty
        /// selection, discards them.
        /// </summary>
        private void InputCommandShips(bool appendMode)
        {
            if (this._selectedShips.Count > 0)
            {
                if (App.Mouse.ButtonWasPressed(MouseButton.Right))
                {
                    CommandContext context = this.GetCommandContext();
                    foreach (Ship ship in this._selectedShips.Where(s => s.Commands.CanExecuteCommands))
                    {
                        // A single context is shared by every ship. Ships whose CreateCommand
                        // returns null get no pending entry.
                        Command pendingCommand = ship.Commands.CreateCommand(context, appendMode);
                        if (pendingCommand != null)
                        {
                            this._pendingCommands[ship] = pendingCommand;
                        }
                    }

                    // All pending commands are passed together to SeparateCommands, with the
                    // mouse's world point as the reference.
                    Command.SeparateCommands(this._pendingCommands.Values, this.WorldMouseLoc);
                    this._pendingCommandMouseOriginLoc = (IntVector2D?)App.Mouse.Location;
                }
                else if (App.Mouse.ButtonWasReleased(MouseButton.Right))
                {
                    // priority is passed by reference to each GiveCommand call in turn, so all
                    // ships share one running value. Commands that are no longer valid, or whose
                    // ships can no longer execute, are dropped.
                    int priority = 0;
                    foreach (Command pendingCommand in this._pendingCommands.Values)
                    {
                        pendingCommand.PlayerTimeGiven = App.Clock.Time;
                        if (pendingCommand.IsValid() && pendingCommand.Ship.Commands.CanExecuteCommands)
                        {
                            pendingCommand.Ship.Commands.GiveCommand(pendingCommand, appendMode, ref priority);
                        }
                    }

                    this._pendingCommands.Clear();
                    this._pendingCommandMouseOriginLoc = null;
                }
                else if (App.Mouse.ButtonIsDown(MouseButton.Right))
                {
                    // While the button is held, each command adjusts to the current world point
                    // and to the screen drag measured from the press location.
                    foreach (Command pendingCommand in this._pendingCommands.Values)
                    {
                        pendingCommand.RightClickAdjust(WorldMouseLoc, (Vector2D)App.Mouse.Location, (Vector2D)this._pendingCommandMouseOriginLoc.Value);
                    }
                }
                else
                {
                    this._pendingCommands.Clear();
                    this._pendingCommandMouseOriginLoc = null;
                }
            }
            else
            {
                this._pendingCommands.Clear();
                this._pendingCommandMouseOriginLoc = null;
            }
        }

        /// <summary>
        /// Returns a point context when nothing is hovered or the hovered ship is already selected.
        /// Returns a ship context when the hovered ship is an enemy of a selected ship that can
        /// execute commands. Returns null otherwise, for example over an unselected friendly ship.
        /// </summary>
        private CommandContext GetCommandContext()
        {
            Ship singleSelectedShip = this.GetShipUnderCursor(null);
            if (singleSelectedShip == null || this.SelectedShips.Contains(singleSelectedShip))
            {
                return new CommandContext.PointContext(this.WorldMouseLoc);
            }
            if (this.SelectedShips.Any(s => s.Commands.CanExecuteCommands && s.IsEnemiesWith(singleSelectedShip)))
            {
                return new CommandContext.ShipContext(singleSelectedShip);
            }
            return null;
        }

        /// <summary>
        /// Called at the start of Draw, Update and Input, so within a pass neither the selection
        /// nor the pending commands refer to ships that were removed or became unselectable.
        /// </summary>
        private void CullInsignificantSelectedShips()
        {
            // cull ships that don't exist
            this._selectedShips.RemoveWhere(s => !s.Exists || !s.IsSelectableByLocalPlayer);

            // cull pending commands of ships no longer selected
            this._pendingCommands.RemoveAll(kvp => !this._selectedShips.Contains(kvp.Key));
        }

        /// <summary>
        /// Yields nothing when there is no rectangle. Focus mode ignores whether ships are
        /// selectable.
        /// </summary>
        private IEnumerable<Ship> GetShipsInSelectionRect(bool focusMode)
        {
            if (_worldSelectionRect == null)
            {
                return EmptyEnumerable<Ship>.Instance;
            }
            else if (focusMode)
            {
                return GetShipsInRect(_worldSelectionRect.Value.Regularize());
            }
            else
            {
                return GetShipsInRect(_worldSelectionRect.Value.Regularize(), ship => ship.IsSelectableByLocalPlayer);
            }
        }

        /// <summary>
        /// Searches in two stages. The root's intersection query uses a rectangle inflated toward
        /// at least 0.4 × camera scale per axis, so even a zero-size click finds candidates. Each
        /// candidate is then tested exactly against the original rectangle using its world bounding
        /// circle. For example, a click at camera scale 10 gives Inflate (4 − 0) / 2 = 2 per axis.
        /// </summary>
        private IEnumerable<Ship> GetShipsInRect(Rect rect, Predicate<Ship> condition = null)
        {
            Vector2D inflation = new Vector2D(0.4f, 0.4f) * this.GameRoot.Camera.UniformScale;
            Rect inflatedRect = rect.Inflate(
                        Math.Max(0, (inflation.X - rect.Width) / 2),
                        Math.Max(0, (inflation.Y - rect.Height) / 2)
                    );
            foreach (Ship ship in this.GameRoot.FindShipsIntersectingWith(inflatedRect))
            {
                if (condition != null && !condition(ship))
                {
                    continue;
                }
                Circle shape = ship.TransformShapeToWorld(ship.Parts.BoundingCircle.Value);
                if (rect.IntersectsWith(shape))
                {
                    yield return ship;
                    // A zero-size rectangle is a single point, so the search stops at the first
                    // ship found and clicks pick one ship.
                    if (rect.Size == Vector2D.Zero)
                    {
                        break;
                    }
                }
            }
        }

        private IEnumerable<Ship> GetCommandableShipsInSelectionRect()
        {
            return this.GetShipsInSelectionRect(false).Where(s => s.Commands.CanReceiveCommandsFromLocalPlayer);
        }

        #region Ship Events

        private void OnShipAdded(Ship ship)
        {
            ship.StructureContiguity.ShipSplit += OnShipSplit;
        }

        private void OnShipRemoving(Ship ship)
        {
            ship.StructureContiguity.ShipSplit -= OnShipSplit;
        }

        /// <summary>
        /// When a selected ship breaks apart, the new piece joins the selection only if it is
        /// significant. The old ship stays selected.
        /// </summary>
        private void OnShipSplit(Ship oldShip, Ship newShip)
        {
            if (_selectedShips.Contains(oldShip) && newShip.IsSignificant)
            {
                _selectedShips.Add(newShip);
            }
        }

        #endregion

        #region State Selection

        /// <summary>
        /// Forwards selection-manager events to the registered state. Widgets without a registered
        /// state are ignored.
        /// </summary>
        private void OnSelectionStateSelected(object sender, WidgetEventArgs e)
        {
            this.GetSelectionState(e.Widget)?.OnSelected();
        }

        private void OnSelectionStateDeselected(object sender, WidgetEventArgs e)
        {
            this.GetSelectionState(e.Widget)?.OnDeselected();
        }

        #endregion

        #region Misc

        /// <summary>
        /// Returns the world length of a one-pixel horizontal screen vector, which scales command
        /// drawing and input. For example, if one pixel spans 0.05 world units, it returns 0.05.
        /// </summary>
        private float GetPixelToWorldScale()
        {
            Vector2D oneWorldVector = this.Viewport.TransformScreenVectorToWorld(new Vector2D(1, 0));
            return oneWorldVector.Magnitude;
        }

        /// <summary>
        /// Applies upgrade steps in order until version 3: version 1 becomes 2, then 2 becomes 3.
        /// Every other version below 3, including 0 for an unversioned file, throws
        /// IncompatibleSavedGameVersionException.
        /// </summary>
        private static void UpdateDataFromVersion(ObjectTextFile otf, int fromVersion)
        {
            while (fromVersion < 3)
            {
                switch (fromVersion)
                {
                    case 1:
                        fromVersion = UpdateDataFromVersion1(otf);
                        break;
                    case 2:
                        fromVersion = UpdateDataFromVersion2(otf);
                        break;
                    default:
                        throw new IncompatibleSavedGameVersionException("That saved game is incompatible with this version of ZennoVik. Sorry!");
                }
            }
        }

        /// <summary>
        /// Reads through a serial reader over the raw file. A file marked HasSandbox with no game
        /// mode class gets a creative mode manager and the creative starting money written into
        /// GameRoot.
        /// </summary>
        private static int UpdateDataFromVersion1(ObjectTextFile otf)
        {
            var obsoleteReader = new ObjectTextSerialReader(otf, "", App.ObjectTextSerializer);

            string gameModeName = obsoleteReader.ReadOptional<string>("GameRoot/GameMode/Class", "None");
            
            bool hasSandbox = obsoleteReader.ReadOptional<bool>("HasSandbox");
            if (hasSandbox && gameModeName == "None")
            {
                GameModeManager creativeMode = new CreativeModeManager();
                App.ObjectTextSerializer.Write(otf, "GameRoot/GameMode", creativeMode);
                App.ObjectTextSerializer.Write(otf, "GameRoot/Money", ZennoVikApp.Rules.CreativeMode.StartingMoney);
            }

            return 2;
        }

        /// <summary>
        /// Each of the three camera nodes is removed from the top level and added under GameRoot
        /// again, using its defining text.
        /// </summary>
        private static int UpdateDataFromVersion2(ObjectTextFile otf)
        {
            // move the camera nodes into GameRoot
            Group gameRoot = (Group)otf["GameRoot"];
            IGroupedNode cameraLoc = otf["CameraLocation"];
            otf.LocalChildren.Remove(cameraLoc);
            gameRoot.LocalChildren.Add(cameraLoc.GetDefiningText());
            
            IGroupedNode cameraScale = otf["CameraScale"];
            otf.LocalChildren.Remove(cameraScale);
            gameRoot.LocalChildren.Add(cameraScale.GetDefiningText());

            IGroupedNode cameraRot = otf["CameraRotation"];
            otf.LocalChildren.Remove(cameraRot);
            gameRoot.LocalChildren.Add(cameraRot.GetDefiningText());

            return 3;
        }

        #endregion

        /// <summary>
        /// Returned by BlockGameSaving. Each Dispose call releases one block through
        /// UnblockGameSaving.
        /// </summary>
        public struct GameSavingUnblocker : IDisposable
        {
            private readonly GameState _gameState;

            public GameSavingUnblocker(GameState gameState)
            {
                _gameState = gameState;
            }

            public void Dispose()
            {
                _gameState.UnblockGameSaving();
            }
        }

        /// <summary>
        /// Marks saved-game versions that cannot be upgraded. Load(string) lets this exception
        /// through its catch filter without logging or metrics, while TryLoad still catches it.
        /// </summary>
        public class IncompatibleSavedGameVersionException : Exception
        {
            public IncompatibleSavedGameVersionException(string message) : base(message) { }
        }
    }
}
