/*
 * Runs one game session: it is the scene root, an application state on the director's stack, and
 * the object written to and read from saved games. The constructor builds the ship, bullet,
 * camera, rendering, GUI and input managers. It also registers which update buckets run in
 * parallel. Each frame the director calls Input, Update and Draw. Update drains work posted from
 * other threads, eases the game clock toward its target speed, updates the scene and may start an
 * auto-save. Saving serializes the game through WriteTo into a gzip object-text file, and loading
 * upgrades that file and rebuilds the game through the reader constructor. Physics changes
 * requested during a physics step are deferred until the step ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using FarseerPhysics.Dynamics;
using Halfling;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Logging;
using Halfling.Scene.Dim2;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Game.Backgrounds;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.Effects;
using ZennoVik.Ships.Crew;
using ZennoVik.Game.Gui;
using ZennoVik.Ships.Parts;
using ZennoVik.Menus;


namespace ZennoVik.Game {
    /// <summary>
    /// Root node and app state for all game scenes.
    /// </summary>
    internal class GameRoot : SceneRoot, IAppState, IGenericSerializable {
        /// <summary>
        /// Raised from the IAppState callbacks below: Pushing when pushed, Popping when popped,
        /// Activating and Deactivating when activation or deactivation completes.
        /// </summary>
        public event EventHandler<EventArgs> Pushing;
        public event EventHandler<EventArgs> Popping;
        public event EventHandler<EventArgs> Activating;
        public event EventHandler<EventArgs> Deactivating;

        [Editable] public GameRules Rules => ZennoVikApp.Rules.Game;
        /// <summary>
        /// Can be assigned once and never to null, and the setter links the manager back to this
        /// game. The loading constructor assigns it last, after camera, ships, bullets and player
        /// state are read.
        /// </summary>
        [Editable] public GameModeManager Mode { get => p_mode;
            private set {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (p_mode != null) throw new InvalidOperationException("Can only set the GameModeManager once.");
                p_mode = value;
                p_mode.Game = this;
            }
        }
        [Editable] public GameShipsManager Ships { get; }
        [Editable] public GameBulletsManager Bullets { get; }
        [Editable] public CameraNode Camera { get; }
        public Viewport Viewport { get; }
        [Editable] public GameRenderManager Rendering { get; }
        [Editable] public PlayerState PlayerState { get; } = new();
        public Halfling.Audio.AudioGroup DefaultAudioGroup { get; private set; }
        public ConcurrentSoundEffectManager ConcurrentSounds { get; }
        [Editable] public GameGui Gui { get; }
        public GameOverlayRenderer Overlays { get; }
        public PlayerInputHandler PlayerInput { get; }
        /// <summary>
        /// Changing this does not stop the clock at once. It recomputes the ease rate, and Update
        /// then moves Clock.ScaleFactor toward 0 or back to ClockScale over the configured
        /// duration.
        /// </summary>
        [Editable] public bool Paused { get => p_paused;
            set {
                if (value != p_paused) {
                    p_paused = value;
                    UpdateClockScaleChangeRate();
                }
            }
        }
        /// <summary>
        /// Target game speed while unpaused; like Paused, a change only resets the ease rate that
        /// Update applies.
        /// </summary>
        [Editable] public float ClockScale { get => p_clockScale;
            set {
                if (value != p_clockScale) {
                    p_clockScale = value;
                    UpdateClockScaleChangeRate();
                }
            }
        }

        /// <summary>
        /// Returned by BlockGameSaving. Each Dispose call removes one block, so disposing the same
        /// value twice releases two blocks.
        /// </summary>
        public struct GameSavingUnblocker(GameRoot game) : IDisposable {
            private readonly GameRoot _game = game ?? throw new ArgumentNullException(nameof(game));
            public void Dispose() => _game.UnblockGameSaving();
        }

        public bool IsOnStateStack { get; private set; }
        /// <summary>
        /// Count of outstanding save blocks. While it is above zero, SaveAs throws and
        /// HandleAutoSave skips auto-saving.
        /// </summary>
        private int _gameSaveBlocks;
        public bool IsGameSavingBlocked => _gameSaveBlocks > 0;

        public Vector2D WorldMouseLoc { get; private set; }
        public Rect WorldViewRect { get; private set; }

        /// <summary>
        /// World length covered by one screen pixel along x; if one pixel maps to 0.5 world units
        /// this returns 0.5.
        /// </summary>
        public float PixelToWorldScale => Viewport.TransformScreenVectorToWorld(new(1, 0)).Magnitude;

        /// <summary>
        /// Measured on App.Clock rather than the game's own Clock. It is reset on push, after each
        /// save, and every frame while auto-save is off.
        /// </summary>
        private Time _lastSaveTime;
        /// <summary>
        /// Path used by QuickLoad; set by SaveAs and by Load.
        /// </summary>
        private string _lastSaveFile;

        /// <summary>
        /// Callbacks given to ExecutePhysicsModification while UpdatePhysics is inside the physics
        /// step; drained in FIFO order after the step.
        /// </summary>
        private readonly Queue<Action> _queuedPhysicsModifications = [];
        /// <summary>
        /// Installed as the current synchronization context while this state is active, and drained
        /// at the start of each Update.
        /// </summary>
        private readonly QueueingSyncContext _syncContext = new();
        /// <summary>
        /// Clock-scale units per second that Update moves Clock.ScaleFactor toward its target.
        /// </summary>
        private float _clockScaleChangeRate;
        private bool _isUpdatingPhysics;
        public GameScriptAccess ScriptAccess { get; }

        /// <summary>
        /// Starts a new game; the mode manager is required here.
        /// </summary>
        public GameRoot(GameModeManager gameModeManager) : this(gameModeManager, false, null) { }

        /// <summary>Reads a saved game, in the order <see cref="WriteTo"/> wrote it.</summary>
        public GameRoot(GenericSerialReader reader, ProgressTracker pt) : this(null, true, reader.Read<BackgroundKey>("BackgroundKey")) {
            // These deserializers pair with the serializers WriteTo installs, so ships, parts and
            // crew come back through the same custom paths they were saved with.
            reader = reader.GetReaderWithCustomDeserializers(new LoadGameShipDeserializer(), new LoadGamePartDeserializer(), new LoadGameCrewmanDeserializer());
            Clock.Time = reader.Read<Time>("ClockTime");
            // Assigned through the properties, so each assignment recomputes the ease rate against
            // the clock's current scale factor.
            Paused = reader.Read<bool>("Paused");
            ClockScale = reader.Read<float>("ClockScale");

            Camera.ReadFrom(reader.GetReaderAtPath("Camera"));
            Ships.ReadFrom(reader.GetReaderAtPath("Ships"));
            Bullets.ReadFrom(reader.GetReaderAtPath("Bullets"));
            // Player state reads from the root reader rather than a sub-path, matching how WriteTo
            // writes it.
            PlayerState.ReadFrom(reader);

            Mode = reader.Read<GameModeManager>("GameMode");
        }

        private float p_clockScale = 1;
        private GameModeManager p_mode;
        private bool p_paused;
        /// <summary>
        /// The second base argument is 1 / PhysicsUpdatesPerSecond; a setting of 60 gives 1/60.
        /// </summary>
        private GameRoot(GameModeManager gameModeManager, bool willSetGameModeLater, BackgroundKey? bgKey) : base("Game", 1f / ZennoVikApp.Rules.Game.PhysicsUpdatesPerSecond) {
            // Only the loading constructor may pass null, because it assigns Mode after reading
            // the save.
            if (gameModeManager == null && !willSetGameModeLater) throw new ArgumentNullException(nameof(gameModeManager));

            ScriptAccess = new GameScriptAccess(this);
            DefaultAudioGroup = App.Audio.CreateAudioGroup(nameof(GameRoot), AudioGroups.Effects);
            ConcurrentSounds = new ConcurrentSoundEffectManager(DefaultAudioGroup);

            // Physics world with zero gravity.
            PhysicsWorld = new World((Microsoft.Xna.Framework.Vector2)Vector2D.Zero);
            PhysicsWorldBucket = 0;

            Ships = new GameShipsManager(this);
            Bullets = new GameBulletsManager(this);

            // The camera is created before Rendering and before the viewport, which takes
            // Camera.Camera below.
            Children.Add(Camera = new(this));

            Rendering = new GameRenderManager(this, bgKey);
            Gui = new GameGui(this);
            Overlays = new GameOverlayRenderer(this);
            PlayerInput = new PlayerInputHandler(this);

            Viewport = new Viewport {
                ClearColor = null,
                ClearDepth = null,
                ClearStencil = null,
                AspectMode = AspectMode.Apothem,
                ForcePixelOrthographicLens = true,
                PixelOrthographicFactor = Rules.Camera.PixelOrthographicFactor / GuiRoot.GlobalUIScale,
            };
            Viewport.Camera = Camera.Camera;

            // Objects in update buckets 20, -2, 9 and 10 and fixed-update bucket -3 are updated
            // concurrently through Parallel.For. Their update code must tolerate running on worker
            // threads at the same time.
            SetCustomUpdateBucketHandler(20, ParallelUpdate);
            SetCustomUpdateBucketHandler(-2, ParallelUpdate);
            SetCustomUpdateBucketHandler(9, ParallelUpdate);
            SetCustomUpdateBucketHandler(10, ParallelUpdate);
            SetCustomFixedUpdateBucketHandler(-3, ParallelFixedUpdate);

            // Fills each name table from the public constants of the matching bucket class.
            SetBucketNames(RenderBucketNames, typeof(RenderBuckets));
            SetBucketNames(UpdateBucketNames, typeof(UpdateBuckets));
            SetBucketNames(FixedUpdateBucketNames, typeof(FixedUpdateBuckets));
            SetBucketNames(InputBucketNames, typeof(InputBuckets));

            // Continuous atmospheric sound, started for the life of the game.
            var skySounds = new MultiEffectNode(Rules.AtmosphericEffects);
            Children.Add(skySounds);
            skySounds.PlayContinuous();

            // Assigned last so the mode manager is attached to a fully built game.
            if (gameModeManager != null) Mode = gameModeManager;
        }

        /// <summary>
        /// Called from Popped. It releases the audio group, all ships and the renderer.
        /// </summary>
        public void Dispose() {
            DefaultAudioGroup.Dispose();
            Ships.DisposeAll();
            Rendering.Dispose();
        }

        public void SaveAs(string filepath) {
            if (filepath == null) throw new ArgumentNullException(nameof(filepath));

            // Checked before anything touches the disk, so a blocked save creates no folder or
            // file.
            if (IsGameSavingBlocked) throw new InvalidOperationException("Game saving is currently blocked.");

            string folder = Path.GetDirectoryName(filepath);
            Directory.CreateDirectory(folder);

            var tf = new ObjectTextFile();
            // The version number is written first, and SavedGameUpgrader reads it on load.
            App.ObjectTextSerializer.Write(tf, "Version", 6);
            App.ObjectTextSerializer.Write(tf, this);
            // The writer flushes into gzip and gzip finishes before the file stream closes.
            // leaveOpen lets the outer using own the file.
            using (var file = new FileStream(filepath, FileMode.Create, FileAccess.Write))
            using (var gzip = new GZipStream(file, CompressionMode.Compress, leaveOpen: true))
            using (var writer = new StreamWriter(gzip)) {
                tf.WriteTo(writer);
                Logger.Log($"Saved game as \"{Path.GetFileNameWithoutExtension(filepath)}\".");
            }

            // Reached only if the write succeeded, so QuickLoad and auto-save timing ignore failed
            // saves.
            _lastSaveFile = filepath;
            _lastSaveTime = App.Clock.Time;
        }

        public void WriteTo(GenericSerialWriter writer, ProgressTracker pt) {
            // Values are written under names that the loading constructor reads back with the
            // matching custom deserializers. BackgroundKey is written last but read first, because
            // the renderer needs it at construction.
            writer = writer.GetWriterWithCustomSerializers(new SaveGameShipSerializer(), new SaveGamePartSerializer(), new SaveGameCrewmanSerializer());
            writer.Write("ClockTime", Clock.Time);
            writer.Write("Paused", Paused);
            writer.Write("ClockScale", ClockScale);

            Camera.WriteTo(writer.GetWriterAtPath("Camera"));
            Ships.WriteTo(writer.GetWriterAtPath("Ships"));
            Bullets.WriteTo(writer.GetWriterAtPath("Bullets"));
            PlayerState.WriteTo(writer);

            writer.Write("GameMode", Mode, typeof(GameModeManager));
            writer.Write("BackgroundKey", Rendering.Background.Key);
        }

        /// <summary>
        /// Draws the whole scene once into the given target with a temporary camera sized to fit
        /// every bounded renderable. It then restores the previous render target, viewport and
        /// clipper.
        /// </summary>
        public void CaptureScreenShot(RenderTarget rt) {
            if (rt == null) throw new ArgumentNullException(nameof(rt));

            var prevRenderTarget = App.Graphics.RenderTarget;
            var prevViewport = App.Graphics.Viewport;
            var prevClipper = App.Graphics.Clipper;
            App.Graphics.RenderTarget = rt;
            App.Graphics.Viewport = null;
            App.Graphics.Clipper = null;

            Rect? screenshotRect = null;
            // Grows one rect over all positions. For example, (0,0)-(2,2) and (5,1)-(6,3) give
            // (0,0)-(6,3), with center (3,1.5) and size (6,3).
            foreach (var rect in BoundedRenderables.GetPositions()) {
                if (screenshotRect == null) {
                    screenshotRect = rect;
                } else {
                    screenshotRect = Rect.BoundRects(screenshotRect.Value, rect);
                }
            }
            // With nothing to bound, a 1×1 rect centered on the origin is used.
            if (screenshotRect == null) screenshotRect = Rect.CenteredOn(Vector2D.Zero, Vector2D.One);

            var center = screenshotRect.Value.Center;
            var size = screenshotRect.Value.Size;

            // Parented to the game so the camera sits in the scene; both are detached again after
            // drawing.
            var camNode = new Halfling.Scene.Dim2.Node("screenshot camera") { Parent = this, Location = center };
            var cam = new Camera { LensSize = size };
            camNode.Components.Add(cam);

            var vp = new Viewport(null, cam) {
                RenderMask = ~4u,
                AspectMode = AspectMode.AddedDimension,
                ClearColor = Color.Zero
            };
            vp.Draw();

            camNode.Components.Remove(cam);
            camNode.Parent = null;

            App.Graphics.RenderTarget = prevRenderTarget;
            App.Graphics.Viewport = prevViewport;
            App.Graphics.Clipper = prevClipper;
        }

        /// <summary>
        /// A null path means the dialog was dismissed without choosing a file, and nothing is
        /// saved.
        /// </summary>
        public async void PromptToSave() {
            string filepath = await LoadSaveGameDialog.Show(LoadSaveGameDialogMode.Save, null);
            if (filepath != null) {
                SaveAs(filepath);
                Metrics.OnGameSaved(this, "manual");
            }
        }

        public GameSavingUnblocker BlockGameSaving() {
            _gameSaveBlocks++;
            return new(this);
        }
        public void UnblockGameSaving() {
            // Guards against more unblocks than blocks, which would drive the count negative.
            if (_gameSaveBlocks == 0) throw new InvalidOperationException("Too many calls to UnblockGameSaving.");
            _gameSaveBlocks--;
        }

        public async void AutoSave() {
            // The name has one-second resolution, so two saves in the same second share a path,
            // and FileMode.Create overwrites the earlier one.
            string timestamp = $"Auto-Save {DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            string filepath = (string)(Paths.SavedGamesFolder / (timestamp + ".savedgame"));

            var zbd = new ZeroButtonDialog("Auto-Saving...") { UpdateParent = false };
            App.Director.PushState(zbd);
            // Continuations after the await resume on the director's context, since the pushed
            // dialog replaces this state as the active one.
            SynchronizationContext.SetSynchronizationContext(App.Director.SynchronizationContext);
            // The save runs only after the dialog's UntilInput task completes.
            await zbd.UntilInput();

            SaveAs(filepath);
            Metrics.OnGameSaved(this, "auto");
            App.Director.PopState(zbd);
        }

        public async void QuickSave() {
            string timestamp = $"Quick-Save {DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            string filepath = (string)(Paths.SavedGamesFolder / (timestamp + ".savedgame"));

            // Same sequence as AutoSave, with a different dialog text and metrics tag.
            var zbd = new ZeroButtonDialog("Quick-Saving...") { UpdateParent = false };
            App.Director.PushState(zbd);
            SynchronizationContext.SetSynchronizationContext(App.Director.SynchronizationContext);
            await zbd.UntilInput();

            SaveAs(filepath);
            Metrics.OnGameSaved(this, "quick");
            App.Director.PopState(zbd);
        }

        public async Task QuickLoad() {
            // Does nothing until this game has been saved or loaded from a file.
            if (!String.IsNullOrEmpty(_lastSaveFile)) {
                var zbd = new ZeroButtonDialog("Loading...") { UpdateParent = false };
                App.Director.PushState(zbd);
                SynchronizationContext.SetSynchronizationContext(App.Director.SynchronizationContext);
                await zbd.UntilInput();

                // Builds a fresh game from the file, carries over the path for the next quick load
                // and replaces this state. Popping this game disposes it.
                var game = Load(_lastSaveFile);
                game._lastSaveFile = _lastSaveFile;
                App.Director.PopState(zbd);
                App.Director.PopState(this);
                App.Director.PushState(game);
                Metrics.OnGameLoaded(game, "quick");
            }
        }

        /// <summary>
        /// Outside a physics step the callback runs immediately. During the step it runs after
        /// base.UpdatePhysics returns, in the order queued.
        /// </summary>
        public void ExecutePhysicsModification(Action callback) {
            if (_isUpdatingPhysics) {
                _queuedPhysicsModifications.Enqueue(callback);
            } else {
                callback();
            }
        }

        /// <summary>
        /// Work from other threads is posted to the game's queue and runs at the start of the next
        /// Update.
        /// </summary>
        public void ExecuteOnMainThread(Action action) {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (Thread.CurrentThread == App.Director.MainThread) {
                action();
            } else {
                _syncContext.Post(action);
            }
        }

        /// <summary>
        /// On failure, the decompressed save text is logged and the error is reported to Metrics,
        /// then the exception is rethrown. IncompatibleSavedGameVersionException skips all of that
        /// and propagates directly.
        /// </summary>
        public static GameRoot Load(string filepath) {
            try {
                using (var file = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                using (var gzip = new GZipStream(file, CompressionMode.Decompress, leaveOpen: true)) {
                    var tf = new ObjectTextFile(gzip);
                    var game = Load(tf);
                    game._lastSaveFile = filepath;
                    Logger.Log($"Loaded game from '{filepath}'.");
                    return game;
                }
            } catch (Exception ex) when (ex is not IncompatibleSavedGameVersionException) {
                string filename = Path.GetFileNameWithoutExtension(filepath);
                Logger.LogError($"Exception thrown while loading game \"{filename}\": " + ex);
                // Logging the text is best effort; a second failure is only noted so the original
                // exception still propagates.
                try {
                    string text;
                    using (var file = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    using (var gzip = new GZipStream(file, CompressionMode.Decompress, leaveOpen: true))
                    using (var reader = new StreamReader(gzip)) {
                        text = reader.ReadToEnd();
                    }
                    Logger.Log("Saved game follows:");
                    Logger.Log("----------");
                    Logger.Log(text);
                } catch {
                    Logger.Log("Exception thrown while trying to decompress saved game for log.");
                }
                Metrics.OnLoadGameError(filename, ex);
                throw;
            }
        }

        public static GameRoot Load(ObjectTextFile tf) {
            // Brings older files up to the current layout before the serializer calls the reading
            // constructor.
            SavedGameUpgrader.Upgrade(tf);
            return App.ObjectTextSerializer.Read<GameRoot>(tf);
        }

        /// <summary>
        /// Returns null on any failure, including an incompatible version. It shows the innermost
        /// exception's message, escaped for XML, when requested.
        /// </summary>
        public static GameRoot TryLoad(string filepath, bool showErrorDialog) {
            try {
                return Load(filepath);
            } catch (Exception ex) {
                if (showErrorDialog) {
                    OneButtonDialog.Show("Error loading game: " + ex.GetBaseException().Message.EscapeForXml());
                }
                return null;
            }
        }

        /// <summary>
        /// New game with one player ship, centered in view and selected.
        /// </summary>
        public static GameRoot CreateWithShip(string shipFilepath, GameModeManager gameModeManager) {
            if (shipFilepath == null) throw new ArgumentNullException(nameof(shipFilepath));

            var game = new GameRoot(gameModeManager);
            var ship = Ship.Load(ShipRules.Player, shipFilepath, 0, false, false, true);
            game.Ships.Add(ship);
            game.Camera.Location = ship.WorldCenter;
            game.PlayerInput.SelectSingleShip(ship, false);
            return game;
        }

        /// <summary>
        /// Strips the extension case-insensitively; "saves/My Game.SAVEDGAME" gives "My Game".
        /// Other extensions are kept.
        /// </summary>
        public static string GetNameFromFilename(string filename) {
            filename = Path.GetFileName(filename);
            if (filename.EndsWith(".savedgame", StringComparison.OrdinalIgnoreCase)) {
                return filename.Substring(0, filename.Length - ".savedgame".Length);
            } else {
                return filename;
            }
        }

        /// <summary>
        /// Player -1 is hostile to everyone, including another -1; for example (2,2) is false,
        /// while (2,3) and (-1,-1) are true.
        /// </summary>
        public static bool ArePlayersEnemies(int player1, int player2) {
            return player1 == -1 || player2 == -1 || player1 != player2;
        }

        void IAppState.Pushed() {
            Gui.RegisterWindow(App.Window);
            Pushing?.Invoke(this, EventArgs.Empty);
            IsOnStateStack = true;
            // Restarts the auto-save interval from the moment the game is pushed.
            _lastSaveTime = App.Clock.Time;
            Logger.Log("Game pushed onto stack.");
            Logger.Log($"Game mode is: {Mode.GetType().Name}");
            Metrics.OnGamePushed(this);
        }
        void IAppState.Popped() {
            Metrics.OnGamePopped(this);
            Logger.Log("Game popped off stack.");
            Gui.UnregisterWindow();
            Popping?.Invoke(this, EventArgs.Empty);
            IsOnStateStack = false;
            // The game is disposed on every pop, including the one QuickLoad performs.
            Dispose();
        }
        void IAppState.PushedDelayed() { }
        void IAppState.PoppedDelayed() { }
        bool IAppState.KeepInLimbo => false;
        bool IAppState.AlwaysUpdate => false;
        void IAppState.ActivatedDelayed() {
            // While active, awaits on the main thread resume through this game's queue and Update.
            SynchronizationContext.SetSynchronizationContext(_syncContext);
            App.Window.Deactivated += OnWindowDeactivated;
            Activating?.Invoke(this, EventArgs.Empty);
            if (Settings.LockCursor) App.Mouse.Trap();
            DefaultAudioGroup.ResumeAll();
        }
        void IAppState.DeactivatedDelayed() {
            // Reverses ActivatedDelayed: restores the director's context, pauses sound and unhooks
            // auto-pause.
            SynchronizationContext.SetSynchronizationContext(App.Director.SynchronizationContext);
            DefaultAudioGroup.PauseAll();
            App.Window.Deactivated -= OnWindowDeactivated;
            Deactivating?.Invoke(this, EventArgs.Empty);
            if (Settings.LockCursor) App.Mouse.Untrap();
        }

        void IAppState.Input(StateMethodInvoker inputParent) {
            // Computed before and after Viewport.Input, because viewport input may move the camera
            // and change what lies under the mouse.
            WorldMouseLoc = Viewport.TransformScreenPointToWorld(App.Mouse.Location);

            PlayerInput.CullInsignificantSelectedShips();

            Gui.Input();
            // When the GUI handled the input, world mouse input stays off through viewport and
            // player input, so a GUI click does not also act on the world.
            if (Gui.Reacted) {
                Inputs.WorldMouseInputEnabled = false;
            }

            Viewport.Input();

            WorldMouseLoc = Viewport.TransformScreenPointToWorld(App.Mouse.Location);

            PlayerInput.HandleInput();

            if (Gui.Reacted) {
                Inputs.WorldMouseInputEnabled = true;
            }

            // Cached visible world area for this frame.
            WorldViewRect = (Rect)Viewport.GetWorldViewRect();
        }

        void IAppState.Draw(StateMethodInvoker drawParent) {
            PlayerInput.CullInsignificantSelectedShips();

            // Applies the same GUI guard as Input around the world draw. The GUI is drawn after
            // the world, so it appears on top.
            if (Gui.Reacted) {
                Inputs.WorldMouseInputEnabled = false;
            }

            Viewport.PixelOrthographicFactor = Rules.Camera.PixelOrthographicFactor / GuiRoot.GlobalUIScale;

            Viewport.Draw();

            if (Gui.Reacted) {
                Inputs.WorldMouseInputEnabled = true;
            }

            Gui.Draw();
        }

        void IAppState.Update(StateMethodInvoker updateParent) {
            _syncContext.HandleQueue();

            // Linear ramp at the rate fixed when the target last changed. At rate 2 per second and
            // 16 ms frames, the factor changes 0.032 per frame.
            Clock.ScaleFactor = Mathx.MoveToward(Clock.ScaleFactor, GetTargetClockScale(), _clockScaleChangeRate * (float)App.Clock.DeltaTime);
            // The game clock pauses only once the eased factor reaches exactly 0.
            Clock.Paused = Clock.ScaleFactor == 0;

            float gameSpeed = Clock.Paused ? 0 : Clock.ScaleFactor;
            DefaultAudioGroup.Speed = gameSpeed;
            // Game sounds fade in over speeds 0 to 0.1; a speed of 0.05 gives volume 0.5.
            DefaultAudioGroup.Volume = Mathx.InverseLerp(0, 0.1f, gameSpeed);

            PlayerInput.CullInsignificantSelectedShips();
            Update();

            WorldMouseLoc = Viewport.TransformScreenPointToWorld(App.Mouse.Location);

            HandleAutoSave();
        }

        string IAppState.GetDebugText(DebugTextInvoker getParentDebugText) { return null; }

        private void OnWindowDeactivated(object sender, EventArgs e) {
            // Only pauses; regaining focus does not unpause.
            if (Settings.AutoPauseOnLostFocus) Paused = true;
        }

        protected override void UpdatePhysics() {
            // The flag marks the step so ExecutePhysicsModification defers changes made during it.
            _isUpdatingPhysics = true;
            PhysicsWorld.ProcessChanges();
            base.UpdatePhysics();
            _isUpdatingPhysics = false;
            // Callbacks queued while draining run in this same loop.
            while (_queuedPhysicsModifications.Count > 0) {
                var modificationCallback = _queuedPhysicsModifications.Dequeue();
                modificationCallback();
            }
        }

        private float GetTargetClockScale() => Paused ? 0 : ClockScale;
        private void UpdateClockScaleChangeRate() {
            // Rate = distance / duration. Going from 1 to 3 with an increase duration of 0.5 gives
            // 4 per second, reached in 0.5 seconds.
            float target = GetTargetClockScale();
            if (target > Clock.ScaleFactor) {
                _clockScaleChangeRate = Math.Abs(Clock.ScaleFactor - target) / Rules.ClockScaleIncreaseDuration;
            } else if (target < Clock.ScaleFactor) {
                _clockScaleChangeRate = Math.Abs(Clock.ScaleFactor - target) / Rules.ClockScaleDecreaseDuration;
            } else {
                _clockScaleChangeRate = 0;
            }
        }

        private void HandleAutoSave() {
            if (Settings.AutoSave) {
                if (!Paused && !IsGameSavingBlocked && App.Clock.Time > _lastSaveTime + Settings.AutoSaveInterval) {
                    AutoSave();
                }
            } else {
                // With auto-save off, the reference time keeps moving, so enabling it waits a full
                // interval before the first auto-save.
                _lastSaveTime = App.Clock.Time;
            }
        }

        private static void SetBucketNames(IDictionary<int, string> bucketNames, Type constants) {
            // Only literal constants count; later fields with the same value replace earlier
            // names.
            foreach (var bucketName in constants.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)) {
                if (bucketName.IsLiteral) {
                    var bucket = (int)bucketName.GetValue(null);
                    bucketNames[bucket] = bucketName.Name;
                }
            }
        }

        private void ParallelUpdate(IUpdateableSceneObject[] array, int startIndex, int count) {
            // Two or more objects run through Parallel.For, one runs on the calling thread, and an
            // empty range does nothing.
            if (count > 1) {
                Parallel.For(startIndex, startIndex + count, i => {
                    array[i].Update(this);
                });
            } else if (count > 0) {
                array[startIndex].Update(this);
            }
        }

        private void ParallelFixedUpdate(IFixedUpdateableSceneObject[] array, int startIndex, int count) {
            // Fixed-update counterpart of ParallelUpdate, passing the root's FixedUpdater to each
            // object.
            if (count > 1) {
                Parallel.For(startIndex, startIndex + count, i => {
                    array[i].FixedUpdate(FixedUpdater, this);
                });
            } else if (count > 0) {
                array[startIndex].FixedUpdate(FixedUpdater, this);
            }
        }
    }
}
