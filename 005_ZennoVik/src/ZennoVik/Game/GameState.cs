/*
 * Runs one game session as a GUI state. It owns the world root, a world camera and viewport, the
 * in-game GUI and the network messenger, and each frame it receives messages, updates the world,
 * updates the GUI and then sends messages. Input reaches the GUI first and then the world
 * viewport, whose after-input hook turns mouse and keyboard state into ship selection, pending
 * commands, widget edits and context menus. Commands leave through a per-ship PlayerShipInterface
 * on its own sub-channel, and draw hooks on the world root render selection circles, command
 * previews and the drag rectangle. The state can be saved as gzipped object text, sent to joining
 * peers as gzipped binary, and rebuilt from either through the deserializing constructor. While a
 * selection-state tool is active, it takes over input and drawing and direct ship control is off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Halfling;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using Halfling.Windows;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.Gui;
using ZennoVik.Game.Sandbox;
using ZennoVik.Menus;
using ZennoVik.Networking;
using ZennoVik.Ships;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game
{
    /// <summary>
    /// Manages the update, input, and draw logic of a single game room.
    /// </summary>
    class GameState : GuiMaster, IGenericSerializable, IBinarySerializable
    {
        #region Fields

        /// <summary>
        /// Ships the local player has selected. The set is trimmed at the start of every draw,
        /// update and input pass to ships that are still significant and selectable, and it grows
        /// when a selected ship splits.
        /// </summary>
        private readonly HashSet<Ship> _selectedShips = new HashSet<Ship>();
        /// <summary>
        /// Per-ship commands built on a right-button press, re-aimed while the button stays down
        /// and sent on release. An entry is dropped as soon as its ship leaves the selection.
        /// </summary>
        private readonly Dictionary<Ship, Command> _pendingCommands = new Dictionary<Ship, Command>();
        /// <summary>
        /// One network interface per ship in the world, created when a ship is added and closed
        /// when it is removed. Looking up a ship without an entry throws.
        /// </summary>
        private readonly Dictionary<Ship, PlayerShipInterface> _shipInterfaces = new Dictionary<Ship, PlayerShipInterface>();
        /// <summary>
        /// Reused buffer that collects widget edits from every selected ship in one pass before any
        /// of them is sent. It is emptied before and after each use.
        /// </summary>
        private readonly List<Pair<Command, CommandUpdateType>> _commandsToCommit = new List<Pair<Command, CommandUpdateType>>();
        /// <summary>
        /// Maps each selectable tool object to the state that takes over input and drawing while
        /// that object is selected in StateSelectionGroup.
        /// </summary>
        private readonly Dictionary<ISelectable, ISelectionState> p_selectionStates = new Dictionary<ISelectable, ISelectionState>();

        /// <summary>
        /// World-space mouse position. It is refreshed only while player control is enabled, so it
        /// keeps its last value while a selection-state tool is active.
        /// </summary>
        private Vector2D _worldMouseLoc;
        /// <summary>
        /// Zero-sized at the cursor when idle, which is how a plain click and the ship under the
        /// cursor are found. It is stretched toward the mouse while the left button drags, and it
        /// is null when the GUI took the mouse this frame. Its corners can be in any order, so
        /// readers regularize it first.
        /// </summary>
        private Rect? _worldSelectionRect;
        /// <summary>
        /// True when a GUI control reacted to the mouse, or the mouse was already disabled, during
        /// input. Draw then hides the mouse from the world so world hover effects are not drawn
        /// under the GUI.
        /// </summary>
        private bool _uiReacted;

        /// <summary>
        /// Splits one multicast channel into sub-channels keyed by a ship's part ObjectID. Each
        /// PlayerShipInterface gets one of these sub-channels.
        /// </summary>
        private readonly ChannelObjectIDSplitter _shipInterfacesChannel;
        private readonly TextRenderer _shipNameText;

        /// <summary>
        /// _root is the GuiMaster root, _dockRoot lays out the docked bars and toolboxes, and
        /// _fillRoot fills the remaining space and holds the tooltip label.
        /// </summary>
        private Box _root, _dockRoot, _fillRoot;
        private Gui.MenuBar _menuBar;
        private Gui.MenuToolBar _menuToolBar;
        private Gui.BottomToolBar _bottomToolBar;

        /// <summary>
        /// The attribute names the private method EnableSandboxRpc, which is the call this invoker
        /// makes.
        /// </summary>
        [RpcInvoker("EnableSandboxRpc")]
        private RpcActionInvoker _enableSandboxRpx;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised at the start of each hotkey pass, before the built-in Ctrl+S, Shift+Alt+H and Z
        /// handling.
        /// </summary>
        public event EventHandler<EventArgs> HandlingHotkeys;

        /// <summary>
        /// Raised once per input pass at the end of UpdateUIState, after the selection state may
        /// have been cleared.
        /// </summary>
        public event EventHandler<EventArgs> UpdatingUIState;

        /// <summary>
        /// Occurs when the state is pushed onto the stack.
        /// </summary>
        public event EventHandler<EventArgs> Pushing;

        /// <summary>
        /// Occurs when the state is popped off the stack.
        /// </summary>
        public event EventHandler<EventArgs> Popping;

        /// <summary>
        /// Forwarded from the application window's DragEnter, but only while this state is active.
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter;

        /// <summary>
        /// Forwards subscriptions to the menu bar, so it can only be used after the constructor has
        /// built the GUI.
        /// </summary>
        public event Action<Gui.GameMenu> ShowingMenu
        {
            add { _menuBar.ShowingMenu += value; }
            remove { _menuBar.ShowingMenu -= value; }
        }

        /// <summary>
        /// Raised after a ship context menu is created and before it is sized and placed, so
        /// entries added by handlers are included in the auto-size.
        /// </summary>
        public event Action<ShipContextMenu> ShowingShipContextMenu;

        #endregion

        #region Public Properties

        public GameRoot GameRoot { get; private set; }

        public CameraNode Camera { get; private set; }

        public Viewport Viewport { get; private set; }

        /// <summary>
        /// Gets or sets whether the game is paused.
        /// This actually uses Clock.Paused.
        /// </summary>
        [RpcObject]
        public BaseRpcValue<bool> Paused { get; private set; }

        /// <summary>
        /// Gets or sets the clock scale factor.
        /// </summary>
        [RpcObject]
        public BaseRpcValue<float> ClockScale { get; private set; }

        /// <summary>
        /// Reads the shared game rules on every access; nothing is cached here.
        /// </summary>
        public GameRules Rules
        {
            get { return ZennoVikApp.Rules.Game; }
        }
        
        /// <summary>
        /// Its tip target is reset to null at the start of every input pass, so only a control
        /// hovered in the current frame can show a tip.
        /// </summary>
        public ToolTipLabel ToolTipLabel { get; private set; }

        /// <summary>
        /// Holds at most one selected tool object and may hold none; selecting another object
        /// deselects the current one.
        /// </summary>
        public SelectionGroup StateSelectionGroup { get; private set; }
        
        public IDictionary<ISelectable, ISelectionState> SelectionStates
        {
            get { return p_selectionStates; }
        }

        /// <summary>
        /// Gets the collection of selected ships.
        /// </summary>
        public HashSet<Ship> SelectedShips
        {
            get { return _selectedShips; }
        }

        /// <summary>
        /// Gets all selected ships that can be given commands by the local player.
        /// </summary>
        public IEnumerable<Ship> CommandableSelectedShips
        {
            // Filtered lazily, so each enumeration rechecks command rights against the current
            // LocalPlayerIndex.
            get { return _selectedShips.Where(s => s.Commands.CanReceiveCommandsFrom(GameRoot.LocalPlayerIndex)); }
        }

        public bool IsPlayerControlEnabled
        {
            // Player control is off exactly while the selected tool object has a registered
            // selection state. A selected object without a registered state leaves control on.
            get { return GetSelectionState() == null; }
        }
        
        public NetworkMessenger Messenger { get; private set; }

        /// <summary>
        /// Gets whether the local player is the host of the session.
        /// </summary>
        public bool IsHost { get; private set; }

        /// <summary>
        /// Gets whether the local player is the server of the session.
        /// </summary>
        public bool IsServer { get; private set; }

        /// <summary>
        /// Null until the sandbox is enabled.
        /// </summary>
        public SandboxEditor Sandbox { get; private set; }

        /// <summary>
        /// Gets the game mode manager for this game round.
        /// </summary>
        public GameModeManager GameModeManager { get; private set; }

        /// <summary>
        /// Gets whether this GameState is on its screen's stack.
        /// </summary>
        public bool IsOnStateStack { get; private set; }

        /// <summary>
        /// Stored in quarter-turn steps in the range 0 to 3. For example, setting 5 stores 1 and
        /// setting -1 stores 3.
        /// </summary>
        public int PartRotation
        {
            get { return p_partRot; }
            set
            {
                while (value < 0) { value += 4; }
                while (value >= 4) { value -= 4; }
                p_partRot = value;
            }
        }
        /// <summary>
        /// Backing field for PartRotation; writes through the property keep it between 0 and 3.
        /// </summary>
        int p_partRot;

        /// <summary>
        /// Animated during each viewport input pass toward PartRotation times a right angle, so it
        /// can lag behind PartRotation for a few frames.
        /// </summary>
        public Direction PartDirection { get; private set; }

        /// <summary>
        /// Gets the index into the game mode's list of automatic doors that the player has selected.
        /// May be out of range of the list.
        /// </summary>
        public int AutomaticDoorIndex { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Main constructor that the other constructors chain into; only gameRoot is checked for
        /// null here.
        /// </summary>
        public GameState(GameRoot gameRoot, GameModeManager gameModeManager, NetworkMessenger messenger, bool isServer)
        {
            if (gameRoot == null) { throw new ArgumentNullException("gameRoot"); }

            this.Messenger = messenger;
            this.IsServer = isServer;
            this.GameRoot = gameRoot;
            this.GameModeManager = gameModeManager;
            // used for showing ship names when hovering over them
            _shipNameText = new TextRenderer("", IntRect.Zero)
            {
                HAlignment = HAlignment.Center,
                VAlignment = VAlignment.Top,
                Clip = false,
                FontStyle = Rules.Overlays.ShipNameTextStyle,
                FontSize = Rules.Overlays.ShipNameTextSize,
                Color = Rules.Overlays.ShipNameTextColor,
                UseOrthographicTransforms = true
            };

            // set up rpc things
            Paused = new DelegatedRpcValue<bool>(
                delegate() { return GameRoot.Clock.Paused; },
                delegate(bool value) { GameRoot.Clock.Paused = value; },
                RpcAccessibility.All,
                true);
            // Like Paused, the scale factor lives only on the root's clock, and this value reads
            // and writes it there.
            ClockScale = new DelegatedRpcValue<float>(
                delegate() { return GameRoot.Clock.ScaleFactor; },
                delegate(float value) { GameRoot.Clock.ScaleFactor = value; },
                RpcAccessibility.All,
                true);

            // set up world camera
            Viewport = new Viewport(null, null)
            {
                EnableColorClearing = false,
                EnableDepthClearing = false,
                EnableStencilClearing = false,
                AspectMode = AspectMode.Support, // changed by start control, so this doesn't really matter anyway
                ForcePixelOrthographicLens = true,
                PixelOrthographicFactor = Rules.Camera.PixelOrthographicFactor,
            };
            // The viewport is built before its camera node because CameraNode takes the viewport;
            // the node's camera is then wired back into the viewport.
            GameRoot.Children.Add(Camera = new CameraNode(Viewport));
            Viewport.Camera = Camera.Camera;

            // set up world events
            GameRoot.UnderlayRenderHook.AfterDraw += OnDrawUnderlays;
            GameRoot.OverlayRenderHook.AfterDraw += OnDrawOverlays;
            // The viewport's after-input hook is where world-side selection and command input are
            // handled.
            Viewport.AfterInput += OnAfterInputViewport;
            // ShipAdded and ShipRemoving keep _shipInterfaces in step with the world's ship list.
            GameRoot.ShipAdded += OnShipAdded;
            GameRoot.ShipRemoving += OnShipRemoving;

            // set up the gui
            CreateGUI();

            // set up the rpc system
            RpcReflector rpcReflector = new RpcReflector(
                messenger,
                messenger.GetMulticastSplitter().OpenChannel(3),
                gameRoot.RpcSerializer,
                is_server: IsServer,
                aliasSize: AliasSize.Byte);
            // Registers this object's RPC members with the reflector, which talks over the channel
            // opened just above.
            rpcReflector.RegisterRpcsFor(this);

            // Must exist before the ship loop below, because OnShipAdded opens each ship's
            // sub-channel from it.
            _shipInterfacesChannel = new ChannelObjectIDSplitter(
                messenger.GetMulticastSplitter().OpenChannel(5),
                AliasSize.UShort)
            {
                ThrowIfChannelNotOpen = false,
            };

            // set up individual ships
            foreach (Ship shipToAdd in GameRoot.Ships)
            {
                // Ships already in the root before the ShipAdded subscription get their interfaces
                // here; ships added later come through the event.
                OnShipAdded(shipToAdd);
            }

            if (GameModeManager != null)
            {
                // Done last, once the camera, GUI, RPC and ship interfaces exist, so the manager
                // receives a fully wired state.
                GameModeManager.SetGameState(this, messenger);
            }
        }

        /// <summary>
        /// Initializes a new demo-mode instance of this class.
        /// </summary>
        /// <param name="gameModeManager">The game mode manager for the state.</param>
        public GameState(GameModeManager gameModeManager)
            : this(gameModeManager, new NetworkMessenger())
        { }

        /// <summary>
        /// Builds a fresh server-side root on the given messenger for a local game.
        /// </summary>
        public GameState(GameModeManager gameModeManager, NetworkMessenger messenger)
            : this(new GameRoot(messenger, true, 0, default(GameMode)), gameModeManager, messenger, isServer: true)
        { }

        /// <summary>
        /// Deserializing constructor. The chained call reads GameRoot and GameMode, and the
        /// remaining keys are read here; every key name must match one written by WriteTo.
        /// </summary>
        public GameState(GenericSerialReader reader, NetworkMessenger messenger, bool isServer, bool hasSandbox)
            : this(reader.Read<GameRoot>("GameRoot"), reader.Read<GameModeManager>("GameMode"), messenger, isServer)
        {
            Camera.Location = reader.Read<Vector2D>("CameraLocation");
            Camera.UniformScale = reader.Read<float>("CameraScale");
            Camera.Rotation = reader.Read<Direction>("CameraRotation");

            // Applied after the chained constructor, so the delegated values write straight into
            // the loaded root's clock.
            Paused.SetLocalValue(reader.Read<bool>("Paused"));
            ClockScale.SetLocalValue(reader.Read<float>("ClockScale"));

            if (hasSandbox)
            {
                // Called directly rather than through the invoker, so the sandbox is created
                // locally while loading.
                EnableSandboxRpc();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes this game instance allow other games to connect to it.
        /// </summary>
        public void OpenForConnections()
        {
            // Set before hosting so that a request arriving straight away passes the host check in
            // OnConnectionRequested.
            IsHost = true;
            NetUtil.Host(Messenger);

            Messenger.ConnectionRequested += OnConnectionRequested;
        }

        public async Task Disconnect()
        {
            // Clears the host flag and stops handling join requests before waiting for the
            // messenger to shut down.
            IsHost = false;
            Messenger.ConnectionRequested -= OnConnectionRequested;

            await NetUtil.Shutdown(Messenger);
        }

        public async Task Quit()
        {
            // Networking is torn down only if it was started. The state is then popped, and Popped
            // disposes the game root.
            if (Messenger.NetworkingInitialized)
            {
                await Disconnect();
            }

            ZennoVikApp.Controller.PopState(this);
        }

        public void SaveAs(string filepath)
        {
            if (filepath == null) { throw new ArgumentNullException("filepath"); }

            // The whole state is first written into an in-memory object-text document, using a
            // serializer given this messenger's unique ID for owner IDs.
            Halfling.ObjectText.ObjectTextFile otf = new Halfling.ObjectText.ObjectTextFile();
            var serializer = ZennoVikApp.ObjectTextSerializer.GetSerializerWithCustomSerializers(
                new LocalOwnerIDSerializer(Messenger.UniqueID));
            serializer.Write(otf, this);
            // FileMode.Create replaces any existing file. Disposing the writers innermost first
            // flushes the text and finishes the gzip stream before the file closes.
            using (var file = new FileStream(filepath, FileMode.Create, FileAccess.Write))
            using (var compressed = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Compress, true))
            using (TextWriter writer = new StreamWriter(compressed))
            {
                otf.WriteTo(writer);
            }
        }

        /// <summary>
        /// The keys written here are the keys read by the deserializing constructor, so renaming
        /// one breaks loading of saves written with the old name.
        /// </summary>
        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write("GameRoot", GameRoot);
            writer.Write("GameMode", GameModeManager, typeof(GameModeManager));

            writer.Write("CameraLocation", Camera.Location);
            writer.Write("CameraScale", Camera.UniformScale);
            writer.Write("CameraRotation", Camera.Rotation);

            // Pause and clock scale are stored as plain values, read through the delegated
            // wrappers from the root's clock.
            writer.Write("Paused", Paused.Value);
            writer.Write("ClockScale", ClockScale.Value);
        }

        /// <summary>
        /// Binary form: a sandbox flag comes first, followed by the same fields as the generic
        /// form, so a binary reader must take the flag before the rest.
        /// </summary>
        public void WriteTo(BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
        {
            writer.Write(Sandbox != null);

            WriteTo(new BinarySerialWriter(writer, s), progressTracker);
        }

        /// <summary>
        /// Renders the whole world into rt at a framing that fits every bounded renderable, then
        /// restores the renderer's target, viewport and clipper.
        /// </summary>
        public void CaptureScreenShot(RenderTarget rt)
        {
            if (rt == null) { throw new ArgumentNullException("rt"); }

            // set up the capturing context
            RenderTarget oldRt = ZennoVikApp.Renderer.RenderTarget;
            IntRect? oldVp = ZennoVikApp.Renderer.Viewport;
            IntRect? oldClip = ZennoVikApp.Renderer.Clipper;
            ZennoVikApp.Renderer.RenderTarget = rt;
            ZennoVikApp.Renderer.Viewport = null;
            ZennoVikApp.Renderer.Clipper = null;

            // find the bounds of all renderable
            Rect? bounds = null;
            // Union of the bounds of every renderable. For example, rects spanning (0,0)-(10,10)
            // and (20,5)-(30,15) merge into (0,0)-(30,15), which gives a center of (15,7.5) and a
            // size of 30 by 15.
            foreach (Rect rect in GameRoot.BoundedRenderables.GetPositions(uint.MaxValue))
            {
                if (!bounds.HasValue)
                {
                    bounds = rect;
                }
                else
                {
                    bounds = bounds.Value.Union(rect);
                }
            }
            if (!bounds.HasValue)
            {
                // nothing to render
                bounds = Rect.CenteredOn(Vector2D.Zero, Vector2D.One);
            }

            // set up the capture camera
            Vector2D location = bounds.Value.Center;
            Vector2D size = bounds.Value.Size;
            // A temporary camera node is parented to the root and centered on the bounds, and its
            // lens covers the bounds exactly.
            Node cameraNode = new Node("screenshot camera")
            {
                Parent = GameRoot,
                Location = location,
            };
            var camera = new Camera
            {
                LensSize = size
            };
            cameraNode.Components.Add(camera);
            var viewport = new Viewport(null, camera)
            {
                RenderMask = 0xfffffff7,
                AspectMode = AspectMode.Expand,
                ClearColor = Color.Zero,
            };

            // draw the viewport to the capturing context
            viewport.Draw();

            // teardown
            cameraNode.Components.Remove(camera);
            // Detaching the node takes the temporary camera out of the world before the old
            // renderer settings are put back.
            cameraNode.Parent = null;
            ZennoVikApp.Renderer.RenderTarget = oldRt;
            ZennoVikApp.Renderer.Viewport = oldVp;
            ZennoVikApp.Renderer.Clipper = oldClip;
        }

        /// <exception cref="ArgumentNullException"><paramref name="ship"/> is null.</exception>
        /// <exception cref="KeyNotFoundException"><paramref name="ship"/> is not instanced.</exception>
        public PlayerShipInterface GetShipInterfaceFor(Ship ship)
        {
            if (ship == null) { throw new ArgumentNullException("ship"); }

            return _shipInterfaces[ship];
        }

        /// <exception cref="ArgumentNullException"><paramref name="gui"/> is null.</exception>
        public void AddMenuControl(IGui gui)
        {
            _menuBar.Add(gui);
        }

        /// <exception cref="ArgumentNullException"><paramref name="gui"/> is null.</exception>
        public void AddDockedControl(IGui gui)
        {
            _dockRoot.Add(gui);
        }

        /// <exception cref="ArgumentNullException"><paramref name="btn"/> is null.</exception>
        public void AddToolBarButton(SelectableButton btn)
        {
            _menuToolBar.Add(btn);
        }

        /// <exception cref="ArgumentNullException"><paramref name="window"/> is null.</exception>
        public void AddFloatingWindow(Halfling.Gui.WindowBox window)
        {
            _root.Add(window);
        }

        /// <exception cref="ArgumentNullException"><paramref name="window"/> is null.</exception>
        /// <exception cref="KeyNotFoundException"><paramref name="window"/> is not added.</exception>
        public void RemoveFloatingWindow(Halfling.Gui.WindowBox window)
        {
            _root.Remove(window);
        }

        /// <summary>
        /// Returns null when zero ships or several ships are selected.
        /// </summary>
        public Ship GetSingleSelectedShip()
        {
            if (SelectedShips.Count == 1)
            {
                return SelectedShips.First();
            }
            return null;
        }

        /// <summary>
        /// Passing null just clears the selection.
        /// </summary>
        public void SelectSingleShip(Ship ship)
        {
            SelectedShips.Clear();
            if (ship != null)
            {
                SelectedShips.Add(ship);
            }
        }

        /// <summary>
        /// StateSelectionGroup holds at most one object, so the first object is the only one. The
        /// result is null when nothing is selected or the object has no registered state.
        /// </summary>
        public ISelectionState GetSelectionState()
        {
            ISelectable selectedObj = StateSelectionGroup.SelectedObjects.FirstOrDefault();
            ISelectionState selectionState;
            if (selectedObj != null && SelectionStates.TryGetValue(selectedObj, out selectionState))
            {
                return selectionState;
            }
            return null;
        }

        public void ClearSelectionState()
        {
            // Clears the tool selection together with the selected buttons of both toolbars, so
            // the group and the toolbars agree that nothing is selected.
            StateSelectionGroup.SetSelected(EmptyEnumerable<ISelectable>.Instance);
            _menuToolBar.SetSelected(EmptyEnumerable<SelectableButton>.Instance);
            _bottomToolBar.ButtonsBox.SetSelected(EmptyEnumerable<SelectableButton>.Instance);
        }

        public void EnableSandbox()
        {
            // The local player index is set to -1 before the sandbox call goes out.
            GameRoot.LocalPlayerIndex = -1;
            _enableSandboxRpx.Invoke();
        }

        [RpcAttribute(Accessibility = RpcAccessibility.AllCantBroadcast)]
        private void EnableSandboxRpc()
        {
            // Enabling twice throws, so both the loading path and the RPC path expect the sandbox
            // to be off.
            if (Sandbox != null) { throw new InvalidOperationException("The sandbox is already enabled."); }

            Sandbox = new SandboxEditor(this);
        }

        private bool IsSelectableByLocalPlayer(Ship ship)
        {
            return ship.IsSelectableBy(GameRoot.LocalPlayerIndex);
        }

        private void InvokeHandlingHotkeys()
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation. The raise helpers below use the same
            // pattern.
            EventHandler<EventArgs> handler = HandlingHotkeys;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void InvokeUpdatingUIState()
        {
            EventHandler<EventArgs> handler = UpdatingUIState;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void InvokePushing()
        {
            EventHandler<EventArgs> handler = Pushing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void InvokePopping()
        {
            EventHandler<EventArgs> handler = Popping;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void InvokeDragEnter(DragEventArgs e)
        {
            EventHandler<DragEventArgs> handler = DragEnter;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeShowingShipContextMenu(ShipContextMenu contextMenu)
        {
            Action<ShipContextMenu> handler = ShowingShipContextMenu;
            if (handler != null)
            {
                handler(contextMenu);
            }
        }

        /// <summary>
        /// Loads a game state file.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="filepath"/> is null.</exception>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.</exception>
        /// <exception cref="FileNotFoundException">The file specified in path was not found. </exception>
        /// <exception cref="DirectoryNotFoundException">The specified path is invalid, (for example, it is on an unmapped drive).</exception>
        /// <exception cref="UnauthorizedAccessException">
        /// Read access is denied.
        /// -or-
        /// <paramref name="filepath"/> is a directory.</exception>
        /// <exception cref="PathTooLongException">The specified path, file name, or both exceed the system-defined maximum length.</exception>
        /// <exception cref="IOException"><paramref name="filepath"/> is in an invalid format.</exception>
        public static GameState Load(string filepath)
        {
            // The gzip data is decompressed completely into memory in 1024-byte chunks, then
            // rewound to position 0 for the object-text reader.
            using (var file = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            using (var compressed = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Decompress, true))
            {
                byte[] buf = new byte[1024];
                MemoryStream decompressed = new MemoryStream();
                int amt;
                while ((amt = compressed.Read(buf, 0, 1024)) > 0)
                {
                    decompressed.Write(buf, 0, amt);
                }
                decompressed.Position = 0;
                // A new messenger is made for the loaded game; the state is loaded as server and
                // the root as campaign mode.
                NetworkMessenger messenger = new NetworkMessenger();
                var otf = new Halfling.ObjectText.ObjectTextFile(decompressed);
                var serializer = ZennoVikApp.ObjectTextSerializer.GetSerializerWithCustomDeserializers(
                    new GameStateDeserializer(messenger, true),
                    new GameRootDeserializer(messenger, true, GameMode.Campaign),
                    new LocalOwnerIDSerializer(messenger.UniqueID));
                return serializer.Read<GameState>(otf);
            }
        }

        public static GameState Load(MemoryStream stream, NetworkMessenger messenger, bool isServer)
        {
            if (stream == null) { throw new ArgumentNullException("stream"); }

            // leaveOpen is true, so this method does not close the caller's stream.
            using (var compressed = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, true))
            using (var reader = new BinaryReader(compressed))
            {
                var serializer = ZennoVikApp.BinarySerializer.GetSerializerWithCustomDeserializers(
                    new GameStateDeserializer(messenger, isServer),
                    new GameRootDeserializer(messenger, true, GameMode.Campaign));
                serializer.RegisterCustomDeserializer(new GameStateDeserializer(messenger, isServer));
                return serializer.Read<GameState>(reader);
            }
        }

        public static GameState LoadFromConnection(ConnectionResult result)
        {
            // Loads as a client, with isServer false, on the connection's local messenger.
            var game = Load(result.Message.Data.GetStream(false), result.Connection.LocalMessenger, false);
            // When the host's connection closes, the state reports it to the player and pops
            // itself.
            result.Connection.Closed += game.OnHostDisconnected;
            return game;
        }
        
        public static GameState CreateWithShip(string shipFilepath, GameModeManager gameModeManager)
        {
            if (shipFilepath == null) { throw new ArgumentNullException("shipFilepath"); }

            // Starts from the single-player constructor, then adds the player ship, centers the
            // camera on it, selects it and refreshes the UI state.
            GameState game = new GameState(gameModeManager);
            Ship playerShip = Ship.Load(ShipRules.Player, game.Messenger.UniqueID, 0, shipFilepath, false);
            game.GameRoot.AddShip(playerShip, is_user_added: true);
            game.Camera.Location = playerShip.Center;
            game.SelectSingleShip(playerShip);
            game.UpdateUIState();
            return game;
        }

        public static string GetNameFromFilename(string filename)
        {
            // Strips extensions until none remain. For example, "ships/Raven.v2.zip" gives
            // "Raven.v2" and then "Raven", which equals its own stripped form and ends the loop.
            string name = Path.GetFileNameWithoutExtension(filename);
            // strip off all the extensions
            while (name != filename)
            {
                filename = name;
                name = Path.GetFileNameWithoutExtension(filename);
            }
            return name;
        }

        private void CreateGUI()
        {
            StateSelectionGroup = new SelectionGroup()
            {
                MinSelected = 0,
                MaxSelected = 1,
                AutoDeselect = true,
            };

            // all of the building blocks of the gui
            _root = new Box()
            {
                PositionMode = PositionMode.Absolute,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Relayout,
                InputTransparent = true,
            };
            // _root becomes the GuiMaster root, and every other control hangs below it.
            base.Root = _root;

            var adder = new Box()
            {
                PositionMode = PositionMode.Absolute,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Reposition,
                InputTransparent = true,
            };
            _root.Add(adder);

            // A copy of the default control settings whose idle center sprite color is multiplied
            // by 0.5 on every channel, halving brightness and alpha, for the 43-pixel top bar.
            var halfOpacitySettings = new Control.ControlSettings(Control.ControlSettings.Default);
            ((Sprite)halfOpacitySettings.StateNoneAppearance.Center).Color *= new Color(0.5f, 0.5f, 0.5f, 0.5f);
            var topBar = new Control(halfOpacitySettings)
            {
                DockMode = DockMode.Top,
                DrawFlags = DrawFlags.Mouseover | DrawFlags.Default,
                Size = new IntVector2D(0, 43),
                Static = true,
            };
            adder.Add(topBar);

            // menu stuff
            _dockRoot = new Box()
            {
                PositionMode = PositionMode.Absolute,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Reposition,
                InputTransparent = true,
                BorderPadding = new BorderPadding(0),
                ControlPadding = new ControlPadding(10),
            };
            _root.Add(_dockRoot);

            _fillRoot = new Box()
            {
                DockMode = DockMode.Fill,
                DrawFlags = DrawFlags.None,
                LayoutMode = LayoutMode.Relayout,
                InputTransparent = true,
                BorderPadding = new BorderPadding(0),
                ControlPadding = new ControlPadding(0),
            };
            // The fill box takes the space left by the docked bars and holds the tooltip.
            _dockRoot.Add(_fillRoot);

            var toolTipSettings = new Label.LabelSettings(Label.LabelSettings.Default)
            {
                ControlSettings =
                {
                    StateNoneAppearance =
                    {
                        Center = new Sprite(null, new Color(0f, 0f, 0f, 0.75f), Vector2D.Zero, Rect.Zero),
                    }
                },
                DefaultTextAppearance =
                {
                    XmlFormatting = true,
                }
            };
            // Grows with its text up to 200 pixels wide; the height cap of 10000 leaves height
            // practically unbounded.
            ToolTipLabel = new ToolTipLabel(toolTipSettings)
            {
                MaxSize = new IntVector2D(200, 10000),
                AutoWidth = true,
                AutoHeight = true,
                DrawFlags = DrawFlags.All,
                GuiRenderer = PlainGuiRenderer.Instance,
                TextRenderer =
                {
                    HAlignment = HAlignment.Left,
                },
                LocationMode = ToolTipLocationMode.NewLine,
                PositionMode = PositionMode.RelativeToMouse,
            };
            _fillRoot.Add(ToolTipLabel);

            _bottomToolBar = new Gui.BottomToolBar(this);
            _dockRoot.Add(_bottomToolBar);
            // The bottom toolbar's toolboxes are docked into the same dock root as separate
            // controls.
            _bottomToolBar.AddToolboxesTo(_dockRoot);

            _menuBar = new Gui.MenuBar(this);
            _dockRoot.Add(_menuBar);

            _menuToolBar = new Gui.MenuToolBar();
            _dockRoot.Add(_menuToolBar);

            // Raised after the bars are added; Draw raises it again every frame.
            _dockRoot.Raise(_fillRoot);
        }

        private void OnConnectionRequested(object sender, ConnectionRequestedEventArgs e)
        {
            // Requests are refused unless this game is hosting. They are also refused when three
            // connections already exist, so the fourth peer gets GameFull.
            if (!IsHost)
            {
                NetUtil.DenyRequest(e, JoinDenyCause.Other);
                return;
            }

            if (Messenger.ConnectionCount >= 3)
            {
                NetUtil.DenyRequest(e, JoinDenyCause.GameFull);
                return;
            }

            // The joiner's token is checked against the token for this game's mode, and the reason
            // for a mismatch is passed back in the denial.
            JoinToken token = ZennoVikApp.BinarySerializer.Read<JoinToken>(e.Message.Data.GetReader(true));
            JoinDenyCause denyCause;
            if (!token.TestToken(NetUtil.GetJoinToken(GameRoot.Mode), out denyCause))
            {
                NetUtil.DenyRequest(e, denyCause);
                return;
            }

            using (MessageData data = MessageData.GetRecycled())
            {
                // The acceptance payload is the game mode as one byte, followed by the compressed
                // binary snapshot of this state.
                data.GetWriter(true).Write((byte)GameRoot.Mode);
                CompressAndSerialize(data.GetStream(false));

                NetUtil.AcceptRequest(e, data);
            }
        }

        private void CompressAndSerialize(MemoryStream stream)
        {
            // leaveOpen keeps the caller's stream usable. Disposing the gzip stream writes its
            // final block, so the data is complete only after this using block ends.
            using (var compressed = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress, true))
            using (var writer = new BinaryWriter(compressed))
            {
                ZennoVikApp.BinarySerializer.Write(writer, this);
            }
        }

        private async void OnHostDisconnected(object sender, ConnectionClosedEventArgs<Connection> e)
        {
            // Closures started on this side are ignored here.
            if (e.Cause == DisconnectionCause.Local)
            {
                return;
            }

            string message;
            switch (e.Cause)
            {
                case DisconnectionCause.Closed:
                    message = "The host has closed the game.";
                    break;
                case DisconnectionCause.Timeout:
                    message = "Unable to communicate with the host.";
                    break;
                default:
                    message = "Disconnected from host. (unknown error)";
                    break;
            }
            // The player must dismiss the message before the session shuts down and the state
            // pops.
            await MessageDialog.Show(message, "Okay");

            await Disconnect();
            ZennoVikApp.Controller.PopState(this);
        }

        protected override void Pushed()
        {
            // IsOnStateStack becomes true only after the Pushing handlers have run.
            base.Pushed();
            InvokePushing();
            IsOnStateStack = true;
        }

        protected override void Popped()
        {
            base.Popped();
            InvokePopping();
            IsOnStateStack = false;
            // The game root is disposed after the Popping handlers run, so those handlers can
            // still read the world.
            GameRoot.Dispose();
        }

        protected override void Activated()
        {
            base.Activated();

            // Subscribed on activation and removed on deactivation, so window drag events reach
            // DragEnter only while this state is active.
            ZennoVikApp.Window.DragEnter += OnDragEnter;

            // trap the mouse in the window so you don't accidentally panic and click on other windows
            ZennoVikApp.Mouse.Trap();
        }

        protected override void Deactivated()
        {
            base.Deactivated();

            ZennoVikApp.Window.DragEnter -= OnDragEnter;

            // untrap the mouse
            ZennoVikApp.Mouse.Untrap();
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            InvokeDragEnter(e);
        }
        
        /// <summary>
        /// Draws the game world.
        /// </summary>
        protected override void Draw(StateMethodInvoker drawParent)
        {
            // synchronize the viewport wireframe renderer with the wireframe container
            if (GameRoot.BlueprintShowFactor > 0f)
            {
                // The 0x4 render bit follows BlueprintShowFactor: it is set while the factor is
                // above zero and cleared when the factor is zero.
                Viewport.RenderMask |= 0x00000004;
            }
            else
            {
                Viewport.RenderMask &= ~0x00000004u;
            }

            // Culled before drawing so that no removed or unselectable ship gets a selection
            // circle this frame.
            CullInsignificantSelectedShips();

            ZennoVikApp.Renderer.Clear();

            // remove the mouse from the world if any ui elements reacted to the mouse
            if (_uiReacted)
            {
                ZennoVikApp.Mouse.Disable();
            }

            // draw the world
            Viewport.Draw();

            // draw the mouse again
            if (_uiReacted)
            {
                ZennoVikApp.Mouse.Enable();
            }

            // raise the center in case it is hidden
            _dockRoot.Raise(_fillRoot);

            // The GUI is drawn after the world, on top of it.
            base.Draw(drawParent);
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            // let the world know what just happened on the network
            GameRoot.Messenger.ReceiveMessages();

            CullInsignificantSelectedShips();

            // update the game world
            GameRoot.Update();

            // Messages are sent after both the world and the base update, so whatever either
            // queues in this frame is sent in this frame.
            base.Update(updateParent);

            // process what the world is about to do
            GameRoot.Messenger.SendMessages();
        }

        protected override void Input(StateMethodInvoker inputParent)
        {
            // Input starts by culling the selection and running UpdateUIState, so the tool state
            // is settled before the GUI and the world see the input.
            CullInsignificantSelectedShips();

            UpdateUIState();

            // reset the tool tip target
            ToolTipLabel.SetTipTarget(null);

            // The GUI gets the input before the world does.
            base.Input(inputParent);

            // see if the mouse was reacted to by a menu
            bool menuReacted = CheckChildReacted();

            // An already-disabled mouse also counts as the UI having reacted.
            _uiReacted = menuReacted || ZennoVikApp.Mouse.IsDisabled;

            if (menuReacted)
            {
                // The world viewport sees a disabled mouse when a menu took the input, and the
                // mouse is re-enabled straight after.
                ZennoVikApp.Mouse.Disable();
            }

            Viewport.Input();

            if (menuReacted)
            {
                ZennoVikApp.Mouse.Enable();
            }

            // Hotkeys are handled last, after both the GUI and the world have processed input.
            HandleHotkeys();
        }

        private void HandleHotkeys()
        {
            InvokeHandlingHotkeys();
            if (ZennoVikApp.Keyboard.KeysWerePressed(Key.LeftControl, Key.S))
            {
                // Ctrl+S shows the game menu and starts its save prompt.
                _menuBar.ShowMenu().PromptToSave();
            }
            if (ZennoVikApp.Keyboard.KeysWerePressed(Key.H, Key.LeftShift, Key.LeftAlt))
            {
                // Shift+Alt+H hides or shows the whole in-game GUI.
                _root.Visible = !_root.Visible;
            }
            if (ZennoVikApp.Keyboard.KeyWasPressed(Key.Z))
            {
                // Z advances the automatic door index by one per press, with no wrap.
                AutomaticDoorIndex++;
            }
        }

        private void UpdateUIState()
        {
            // if nothing is selected, clear the state
            if (_menuToolBar.SelectedChildren.Count == 0 &&
                _bottomToolBar.ButtonsBox.SelectedChildren.Count == 0)
            {
                // With no toolbar button selected the tool state is cleared, unless the sandbox's
                // ship-drag state is selected; that state is kept without a button.
                if (Sandbox == null || !Sandbox.IsShipDragStateSelected)
                {
                    ClearSelectionState();
                }
            }

            // let others mess with the UI too
            InvokeUpdatingUIState();
        }

        /// <summary>
        /// Queries the input targeted states: whether the selection is shown, append mode, widget mode,
        /// and micro mode. Widget mode requires append mode and is off while micro mode is on.
        /// </summary>
        private void GetCommandInputState(out bool showSelected, out bool appendMode, out bool widgetMode, out bool microMode)
        {
            appendMode = ZennoVikApp.Keyboard.KeyIsDown(false, Key.LeftAlt);
            // showSelected is false only while the left button is down without Left Alt and player
            // control is on, that is, during a plain selection drag. An active tool state keeps it
            // true.
            showSelected = !(ZennoVikApp.Mouse.ButtonIsDown(MouseButton.Left) &&
                        !ZennoVikApp.Keyboard.KeyIsDown(false, Key.LeftAlt)) || !IsPlayerControlEnabled;
            microMode = ZennoVikApp.Keyboard.KeyIsDown(false, Key.LeftShift);
            widgetMode = appendMode && !microMode;
        }

        private void OnDrawUnderlays(object sender, DrawEventArgs e)
        {
            // draw the custom underlays
            ISelectionState selectionState = GetSelectionState();
            // The tool's underlay goes first, beneath the command and selection graphics.
            if (selectionState != null)
            {
                selectionState.DrawUnderlay(e);
            }

            // draw all the underlays for command targets
            bool showSelected;
            bool appendMode;
            bool widgetMode;
            bool microMode;
            GetCommandInputState(out showSelected, out appendMode, out widgetMode, out microMode);
            // Command previews need player control; selection circles and the ship name tag are
            // drawn either way.
            if (IsPlayerControlEnabled)
            {
                DrawSelectedCommandUnderlays(showSelected, appendMode, microMode);
            }
            DrawSelectionCircles(showSelected);
            // The attack target circle is left out in micro mode, where the overlay pass draws the
            // part rectangle instead.
            if (!microMode)
            {
                DrawContextCircle();
            }
            DrawShipMouseoverUnderlays();
        }

        private void DrawSelectedCommandUnderlays(bool showSelected, bool appendMode, bool microMode)
        {
            // draw pending and underlays in the selection rect
            foreach (Ship ship in GetCommandableShipsInSelectionRect())
            {
                // Ships inside the rectangle show their queued commands unless they are already
                // being shown as part of the selection.
                if (!showSelected || !_selectedShips.Contains(ship))
                {
                    ship.Commands.DrawCommandUnderlays(Camera.UniformScale, microMode);
                }
            }

            // draw pending and underlays on selected ships
            Command pendingCommand;
            if (showSelected)
            {
                foreach (Ship ship in CommandableSelectedShips)
                {
                    if (_pendingCommands.TryGetValue(ship, out pendingCommand))
                    {
                        // we have a pending command
                        if (appendMode)
                        {
                            // Append mode previews the new command after the existing queue,
                            // starting at NextCommandOrigin. Without append, only the pending
                            // command is previewed, starting at the ship's center.
                            ship.Commands.DrawCommandUnderlays(Camera.UniformScale, microMode);
                            pendingCommand.DrawUnderlay(
                                ship.Commands.NextCommandOrigin, true, Camera.UniformScale, GameRoot.Messenger.UniqueID);
                        }
                        else
                        {
                            pendingCommand.DrawUnderlay(
                                ship.Center, true, Camera.UniformScale, GameRoot.Messenger.UniqueID);
                        }
                    }
                    else
                    {
                        // no pending command
                        ship.Commands.DrawCommandUnderlays(Camera.UniformScale, microMode);
                    }
                }
            }
        }

        private void DrawSelectionCircles(bool showSelected)
        {
            // highlight ships targeted by the selection rect
            ISprite selectionCircle;
            foreach (Ship ship in GetShipsInSelectionRect())
            {
                // Reading Value is safe here because the enumeration is empty when the rectangle
                // is null. A zero-size rectangle means a plain click.
                if (_worldSelectionRect.Value.Size == Vector2D.Zero && _selectedShips.Any(s => s.IsEnemiesWith(ship)))
                {
                    // if you're just clicking in empty space, don't highlight enemy ships
                    continue;
                }
                if (!showSelected || !_selectedShips.Contains(ship))
                {
                    // Commandable ships get the normal circle while player control is on. Other
                    // ships, and every ship while a tool state is active, get the uncontrollable
                    // variant. The radius is one unit beyond the bounding radius.
                    selectionCircle = ship.Commands.CanReceiveCommandsFrom(GameRoot.LocalPlayerIndex) && IsPlayerControlEnabled
                        ? Rules.Overlays.TentativeShipCircleSprite
                        : Rules.Overlays.TentativeUncontrollableShipCircleSprite;
                    ship.Renderer.DrawShipCircle(selectionCircle, ship.Center, Color.White,
                        ship.Parts.BoundingRadius + 1, Camera.UniformScale);
                }
            }

            // highlight the selected ships
            if (showSelected)
            {
                foreach (Ship ship in _selectedShips)
                {
                    selectionCircle = ship.Commands.CanReceiveCommandsFrom(GameRoot.LocalPlayerIndex) && IsPlayerControlEnabled
                        ? Rules.Overlays.SelectedShipCircleSprite
                        : Rules.Overlays.SelectedUncontrollableShipCircleSprite;
                    ship.Renderer.DrawShipCircle(selectionCircle, ship.Center, Color.White,
                        ship.Parts.BoundingRadius + 1, Camera.UniformScale);
                }
            }
        }

        private void DrawContextCircle()
        {
            if (!IsPlayerControlEnabled) { return; }

            CommandContext commandContext = GetCommandContext();
            var ctxShip = commandContext as CommandContext.ShipContext;
            // Only an enemy-ship context gets a circle; a point context draws nothing here.
            if (ctxShip != null)
            {
                Ship targetShip = ctxShip.Target;
                ISprite targetCircle = Rules.Overlays.TentativeAttackCommandCircleSprite;
                targetShip.Renderer.DrawShipCircle(targetCircle, targetShip.Center, Color.White,
                    targetShip.Parts.BoundingRadius + 1, Camera.UniformScale);
            }
        }

        /// <summary>
        /// Called only from the overlay pass, in micro mode and under player control.
        /// </summary>
        private void DrawMicroContextRectangle()
        {
            if (!IsPlayerControlEnabled) { return; }

            MicroCommandContext commandContext = GetMicroCommandContext();
            var ctxPart = commandContext as MicroCommandContext.PartContext;
            if (ctxPart != null)
            {
                Part targetPart = ctxPart.Target;
                // The part is outlined only if some selected ship that can execute commands is
                // hostile to the part's ship, and the rectangle is rotated with that ship.
                if (_selectedShips.Any(s => s.Commands.CanExecuteCommands && s.IsEnemiesWith(targetPart.Ship)))
                {
                    Rect partRect = Rect.CenteredOn(targetPart.WorldCenter, targetPart.Size);
                    Rules.Overlays.TentativePartTargetRectangle.Draw(
                        partRect, targetPart.Ship.Rotation, Color.White);
                }
            }
        }

        private void DrawShipMouseoverUnderlays()
        {
            Ship shipUnderCursor = GetShipUnderCursor();

            // Nothing is drawn without a ship under the cursor or when its name is empty. While a
            // selection is being dragged there is no ship under the cursor.
            if (shipUnderCursor == null || string.IsNullOrEmpty(shipUnderCursor.Metadata.ShipName))
            {
                return;
            }

            // maybe draw the ship's name
            Vector2D nameTagLocation = shipUnderCursor.Center + new Vector2D(0, shipUnderCursor.Parts.BoundingRadius + 1);
            // The tag point lies one unit beyond the bounding radius along +Y from the ship's
            // center and is converted to whole screen pixels. With a zero-size rect and clipping
            // off, the text is centered horizontally on that point with its top edge there.
            IntVector2D nameTagLocationPx = (IntVector2D)Viewport.TransformScreenPointFromWorld(nameTagLocation);
            _shipNameText.Rect = new IntRect(nameTagLocationPx, IntVector2D.Zero);
            _shipNameText.Text = StringTools.EscapeForXml(shipUnderCursor.Metadata.ShipName);
            _shipNameText.Draw();
        }

        private void OnDrawOverlays(object sender, DrawEventArgs e)
        {
            // draw all the overlays for command targets
            bool showSelected;
            bool appendMode;
            bool widgetMode;
            bool microMode;
            // Command overlays, the drag rectangle and the micro part outline are drawn only under
            // player control; the tool state's overlay is drawn last, on top of them.
            if (IsPlayerControlEnabled)
            {
                GetCommandInputState(out showSelected, out appendMode, out widgetMode, out microMode);
                DrawSelectedCommandOverlaysAndWidgets(showSelected, appendMode, widgetMode, microMode);
                DrawSelectionRect();
                if (microMode)
                {
                    DrawMicroContextRectangle();
                }
            }

            // draw the custom overlays
            ISelectionState selectionState = GetSelectionState();
            if (selectionState != null)
            {
                selectionState.DrawOverlay(e);
            }
        }

        /// <summary>
        /// Mirrors the underlay pass with overlays, then adds widgets.
        /// </summary>
        private void DrawSelectedCommandOverlaysAndWidgets(bool showSelected, bool appendMode, bool widgetMode, bool microMode)
        {
            // draw pending and overlays in the selection rect
            foreach (Ship ship in GetCommandableShipsInSelectionRect())
            {
                if (!showSelected || !_selectedShips.Contains(ship))
                {
                    ship.Commands.DrawCommandOverlays(Camera.UniformScale, microMode);
                }
            }

            // draw pending and overlays on selected ships
            Command pendingCommand;
            if (showSelected)
            {
                foreach (Ship ship in CommandableSelectedShips)
                {
                    if (_pendingCommands.TryGetValue(ship, out pendingCommand))
                    {
                        // we have a pending command
                        if (appendMode)
                        {
                            ship.Commands.DrawCommandOverlays(Camera.UniformScale, microMode);
                            pendingCommand.DrawOverlay(
                                ship.Commands.NextCommandOrigin, true, Camera.UniformScale, GameRoot.Messenger.UniqueID);
                        }
                        else
                        {
                            pendingCommand.DrawOverlay(
                                ship.Center, true, Camera.UniformScale, GameRoot.Messenger.UniqueID);
                        }
                    }
                    else
                    {
                        // no pending command
                        ship.Commands.DrawCommandOverlays(Camera.UniformScale, microMode);
                    }
                }

                // draw widgets
                if (widgetMode)
                {
                    // Widgets are drawn only in widget mode and receive the world length of one
                    // screen pixel.
                    foreach (Ship ship in CommandableSelectedShips)
                    {
                        ship.Commands.DrawCommandWidgets(GetPixelToWorldScale());
                    }
                }
            }
        }

        private void DrawSelectionRect()
        {
            // A missing or zero-size rectangle is a click, not a drag, and draws nothing.
            if (!_worldSelectionRect.HasValue ||
                _worldSelectionRect.Value.Width == 0 && _worldSelectionRect.Value.Height == 0)
            {
                return;
            }

            // Regularized because a drag up or to the left leaves a negative width or height.
            Rect rect = _worldSelectionRect.Value.Regularize();
            ISprite spr;

            // draw the fill
            spr = Rules.Overlays.SelectionFillSprite;
            ZennoVikApp.Renderer.SetToMaterial(spr);
            {
                Quad quad = new Quad(rect, spr);
                ZennoVikApp.Renderer.Draw(ref quad);
            }

            // draw the outline
            spr = Rules.Overlays.SelectionOutlineSprite;
            ZennoVikApp.Renderer.SetToMaterial(spr);
            {
                // Each outline edge uses the matching edge of the sprite's UV rectangle and its
                // vertex color.
                Seg seg = new Seg(rect.LeftSegment, spr.VertexColor, spr.UVRect.LeftSegment);
                ZennoVikApp.Renderer.Draw(ref seg);
            }
            {
                Seg seg = new Seg(rect.TopSegment, spr.VertexColor, spr.UVRect.TopSegment);
                ZennoVikApp.Renderer.Draw(ref seg);
            }
            {
                Seg seg = new Seg(rect.RightSegment, spr.VertexColor, spr.UVRect.RightSegment);
                ZennoVikApp.Renderer.Draw(ref seg);
            }
            {
                Seg seg = new Seg(rect.BottomSegment, spr.VertexColor, spr.UVRect.BottomSegment);
                ZennoVikApp.Renderer.Draw(ref seg);
            }
        }

        /// <summary>
        /// Runs after the world viewport has handled input each frame; built-in ship control
        /// happens only when no tool state is active.
        /// </summary>
        private void OnAfterInputViewport(object sender, InputEventArgs e)
        {
            // only do special stuff if we're in control
            if (IsPlayerControlEnabled)
            {
                // get some basic information
                _worldMouseLoc = e.WorldMouseLocation;

                bool showSelected, appendMode, widgetMode, microMode;
                GetCommandInputState(out showSelected, out appendMode, out widgetMode, out microMode);

                // process the primary logic now
                bool activatedWidget = InputCommandWidgets(widgetMode);
                if (!activatedWidget)
                {
                    InputSelectShips(appendMode);
                    // With Left Shift held, micro mode issues part commands at once. Otherwise
                    // right-button commands go through the pending press, hold and release cycle.
                    if (microMode)
                    {
                        InputMicroCommandShips(appendMode);
                    }
                    else
                    {
                        InputCommandShips(appendMode);
                    }
                }

                // get right-click menu
                if (ZennoVikApp.Mouse.ButtonWasPressed(MouseButton.Right))
                {
                    // The context menu opens only on a selectable ship that is not an attack
                    // target, and that ship first becomes the only selected ship.
                    var shipUnderMouse = GetShipUnderCursor(s => s.IsSelectableBy(GameRoot.LocalPlayerIndex));
                    if (shipUnderMouse != null && GetCommandContext() == null)
                    {
                        SelectSingleShip(shipUnderMouse);
                        var popup = new ShipContextMenu(shipUnderMouse, this);
                        InvokeShowingShipContextMenu(popup);
                        popup.DoAutoSize(popup.AutoWidth, popup.AutoHeight);
                        // Clamped to stay inside the window. For example, with an 800-pixel
                        // window, a 200-pixel menu and the mouse at x 700, x becomes min(700, 600)
                        // = 600.
                        popup.Location = new IntVector2D(
                            Math.Min(ZennoVikApp.Mouse.Location.X, ZennoVikApp.Window.Size.X - popup.Size.X),
                            Math.Min(ZennoVikApp.Mouse.Location.Y, ZennoVikApp.Window.Size.Y - popup.Size.Y));
                        _root.Add(popup);
                    }
                }
            }

            // do the global hotkeys
            if (ZennoVikApp.Keyboard.KeyWasPressed(Key.F))
            {
                // F works even while a tool state is active.
                Camera.ViewController.FocusOn(_selectedShips);
            }

            // do menu things
            if (ZennoVikApp.Mouse.ButtonWasPressed(MouseButton.Right))
            {
                // Any right click also ends the current tool state.
                ClearSelectionState();
            }

            // update part rotation animation
            Direction partDirection = (Direction)(PartRotation * (float)(Math.PI / 2));
            // The target is PartRotation quarter turns, and the turn rate is 1080 degrees, three
            // full turns, per second. At 60 frames per second that is 18 degrees a frame, so a
            // quarter turn takes 5 frames. The rate uses the application clock, so pausing the
            // game does not stop it.
            PartDirection = PartDirection.RotateToward(partDirection, (float)((float)Angle.FromDegrees(1080) * ZennoVikApp.Clock.DeltaTime));

            // propagate to state
            ISelectionState selectionState = GetSelectionState();
            if (selectionState != null)
            {
                // The active tool state gets the viewport input after the built-in handling.
                selectionState.Input(e);
            }
        }

        /// <returns>True if a widget was activated.</returns>
        private bool InputCommandWidgets(bool widgetMode)
        {
            bool activatedWidget = false;

            if (widgetMode)
            {
                _commandsToCommit.Clear();
                foreach (Ship ship in CommandableSelectedShips)
                {
                    // The widgets of every commandable selected ship report edits into the shared
                    // list, and the result is true if any of them took the input.
                    activatedWidget |= ship.Commands.InputCommandWidgets(GetPixelToWorldScale(), _worldMouseLoc, _commandsToCommit);
                }

                foreach (Pair<Command, CommandUpdateType> item in _commandsToCommit)
                {
                    Command command = item.First;
                    CommandUpdateType updateType = item.Second;
                    switch (updateType)
                    {
                        case CommandUpdateType.Replace:
                            // A replaced command is stamped with real time, the local messenger ID
                            // and game time before the update is requested, the same as a newly
                            // given command.
                            command.PlayerTimeGiven = ZennoVikApp.Clock.Time;
                            command.GivenBy = GameRoot.Messenger.UniqueID;
                            command.GameTimeGiven = GameRoot.Clock.Time;
                            GetShipInterfaceFor(command.Ship).RequestUpdateCommand(command);
                            break;
                        case CommandUpdateType.Remove:
                            GetShipInterfaceFor(command.Ship).RequestRemoveCommand(command.UniqueID);
                            break;
                        default:
                            // Only Replace and Remove are supported.
                            throw new NotSupportedException("Unknown CommandUpdateType '" + updateType + "'.");
                    }
                }
                _commandsToCommit.Clear();
            }
            else
            {
                foreach (Ship ship in CommandableSelectedShips)
                {
                    // Outside widget mode, each ship drops its adjustment commands.
                    ship.Commands.ClearAdjustmentCommands();
                }
            }

            return activatedWidget;
        }

        private void InputSelectShips(bool appendMode)
        {
            // make a selection rect
            if (_worldSelectionRect.HasValue &&
                ZennoVikApp.Mouse.ButtonIsDown(MouseButton.Left) &&
                !ZennoVikApp.Mouse.ButtonWasPressed(MouseButton.Left))
            {
                // dragging
                Rect temp = _worldSelectionRect.Value;
                // While dragging, the anchor corner stays put and the Right/Bottom corner follows
                // the mouse, so width or height can become negative.
                temp.Right = _worldMouseLoc.X;
                temp.Bottom = _worldMouseLoc.Y;
                _worldSelectionRect = temp;
            }
            else
            {
                // The mouse is enabled for the release check and disabled again afterwards.
                ZennoVikApp.Mouse.Enable();

                // select the ships in the rect
                if (ZennoVikApp.Mouse.ButtonWasReleased(MouseButton.Left) && _worldSelectionRect.HasValue)
                {

                    // clear out the old ships
                    if (!appendMode) { _selectedShips.Clear(); }

                    // gather up the ships in the selection
                    foreach (Ship ship in GetShipsInSelectionRect())
                    {
                        // A release without Alt replaces the selection, and with Alt the ships in
                        // the rectangle are added. A plain click adds at most one ship.
                        _selectedShips.Add(ship);
                    }
                }

                ZennoVikApp.Mouse.Disable();

                if (!_uiReacted)
                {
                    // Outside a drag the rectangle collapses to the cursor, ready to anchor the
                    // next drag and to serve as the click point for hover and context lookups. It
                    // is cleared when the GUI took the mouse.
                    _worldSelectionRect = new Rect(_worldMouseLoc, Vector2D.Zero);
                }
                else
                {
                    _worldSelectionRect = null;
                }
            }
        }

        private void InputCommandShips(bool appendMode)
        {
            if (_selectedShips.Count > 0)
            {
                if (ZennoVikApp.Mouse.ButtonWasPressed(MouseButton.Right))
                {
                    // create commands based on what was right clicked on
                    CommandContext commandContext = GetCommandContext();
                    // One context is built from the click and shared by every selected ship that
                    // can execute commands; a ship whose CreateCommand returns null gets no
                    // pending command.
                    foreach (Ship ship in _selectedShips.Where(s => s.Commands.CanExecuteCommands))
                    {
                        Command command = ship.Commands.CreateCommand(commandContext);
                        if (command != null)
                        {
                            _pendingCommands[ship] = command;
                        }
                    }

                    // adjust the commands based on the selection
                    Command.SeparateCommands(_pendingCommands.Values, _worldMouseLoc);
                }
                else if (ZennoVikApp.Mouse.ButtonWasReleased(MouseButton.Right))
                {
                    // commit pending commands here
                    foreach (Command command in _pendingCommands.Values)
                    {
                        // set player specific data
                        command.PlayerTimeGiven = ZennoVikApp.Clock.Time;
                        command.GivenBy = GameRoot.Messenger.UniqueID;
                        command.GameTimeGiven = GameRoot.Clock.Time;

                        // Invalid commands, and commands for ships that can no longer execute
                        // commands, are dropped without notice; appendMode is passed along with
                        // each request.
                        if (command.IsValid() && command.Ship.Commands.CanExecuteCommands)
                        {
                            // give the command
                            var shipInterface = GetShipInterfaceFor(command.Ship);
                            shipInterface.RequestGiveCommand(command, appendMode);
                        }
                    }

                    // clear out the release click targets
                    _pendingCommands.Clear();
                }
                else if (ZennoVikApp.Mouse.ButtonIsDown(MouseButton.Right))
                {
                    // pending commands are being updated
                    foreach (Command command in _pendingCommands.Values)
                    {
                        // While the button is held, each pending command is re-aimed at the
                        // current mouse point.
                        command.RightClickAdjust(_worldMouseLoc);
                    }
                }
                else
                {
                    // we are not in the process of selecting new commands, so clear to pending queue
                    _pendingCommands.Clear();
                }
            }
            else
            {
                // With nothing selected, no command can be pending.
                _pendingCommands.Clear();
            }
        }

        private void InputMicroCommandShips(bool appendMode)
        {
            if (_selectedShips.Count > 0)
            {
                // Micro commands have no pending phase; they are stamped and sent on the press
                // itself.
                if (ZennoVikApp.Mouse.ButtonWasPressed(MouseButton.Right))
                {
                    // create commands based on what was right clicked on
                    MicroCommandContext commandContext = GetMicroCommandContext();
                    foreach (Ship ship in _selectedShips.Where(s => s.Commands.CanExecuteCommands))
                    {
                        MicroCommand command = ship.Commands.CreateMicroCommand(commandContext);
                        if (command != null)
                        {
                            // set player specific data
                            command.PlayerTimeGiven = ZennoVikApp.Clock.Time;
                            command.GivenBy = GameRoot.Messenger.UniqueID;
                            command.GameTimeGiven = GameRoot.Clock.Time;

                            if (command.IsValid() && command.Ship.Commands.CanExecuteCommands)
                            {
                                // give the command
                                var shipInterface = GetShipInterfaceFor(command.Ship);
                                shipInterface.RequestGiveMicroCommand(command, appendMode);
                            }
                        }
                    }
                }
            }
        }

        private CommandContext GetCommandContext()
        {
            // get out the target ship
            Ship shipUnderCursor = GetShipUnderCursor();

            if (shipUnderCursor != null)
            {
                // if we are clicking on an enemy ship that is not already selected, we have a target context
                if (!_selectedShips.Contains(shipUnderCursor) && _selectedShips.Any(s => s.Commands.CanExecuteCommands && s.IsEnemiesWith(shipUnderCursor)))
                {
                    return new CommandContext.ShipContext(shipUnderCursor);
                }
                // otherwise, we didn't click on the selected or on an enemy, so no context
                return null;
            }
            else
            {
                // A point context at the mouse is returned when no ship is under the cursor, which
                // includes any drag where the rectangle is not zero-sized.
                return new CommandContext.PointContext(_worldMouseLoc);
            }
        }

        private MicroCommandContext GetMicroCommandContext()
        {
            // Uses a direct point lookup instead of the click rectangle, so it also works during a
            // drag. The result is null unless a part lies under the mouse.
            Ship targetShip = GameRoot.FindShipUnderPoint(_worldMouseLoc);
            if (targetShip != null)
            {
                Part targetPart = targetShip.Parts.GetPartUnderWorldPoint(_worldMouseLoc);
                if (targetPart != null)
                {
                    return new MicroCommandContext.PartContext(targetPart);
                }
            }
            return null;
        }

        private void CullInsignificantSelectedShips()
        {
            // Runs at the start of draw, update and input, and the pending commands of ships that
            // leave the selection are removed with them.
            _selectedShips.RemoveWhere(s => !s.IsSignificant || !s.IsSelectableBy(GameRoot.LocalPlayerIndex));
            _pendingCommands.RemoveAll(kvp => !_selectedShips.Contains(kvp.Key));
        }

        /// <summary>
        /// Empty when there is no rectangle; otherwise the result holds only ships the local player
        /// can select.
        /// </summary>
        private IEnumerable<Ship> GetShipsInSelectionRect()
        {
            if (_worldSelectionRect != null)
            {
                return GetShipsInRect(_worldSelectionRect.Value.Regularize(), ship => ship.IsSelectableBy(GameRoot.LocalPlayerIndex));
            }
            return EmptyEnumerable<Ship>.Instance;
        }

        /// <summary>
        /// Lazy iterator: nothing is looked up until it is enumerated, and a zero-size rectangle
        /// stops after its first hit.
        /// </summary>
        private IEnumerable<Ship> GetShipsInRect(Rect rect, Predicate<Ship> condition = null)
        {
            // adjust the scaling to be as least as big as the minimum click encirclement sprite
            Vector2D minSize = new Vector2D(0.4f, 0.4f) * Camera.UniformScale;
            // For a click at camera scale 10 the minimum is 4 by 4 world units, so the zero-size
            // rectangle is grown by half of that, 2, per axis for the broad lookup. The exact test
            // below still uses the original rectangle.
            Rect supRect = rect.Inflate(Math.Max(0, (minSize.X - rect.Width) / 2), Math.Max(0, (minSize.Y - rect.Height) / 2));
            foreach (Ship ship in GameRoot.FindShipsIntersectingWith(supRect))
            {
                if (condition == null || condition(ship))
                {
                    // The bounding circle is moved into world space before the exact intersection
                    // test.
                    Circle circle = (Circle)ship.TransformShapeToWorld(ship.Parts.BoundingCircle);
                    if (rect.IntersectsWith(circle))
                    {
                        yield return ship;

                        // a single click only picks one ship
                        if (rect.Size == Vector2D.Zero)
                        {
                            yield break;
                        }
                    }
                }
            }
        }

        private IEnumerable<Ship> GetCommandableShipsInSelectionRect()
        {
            return GetShipsInSelectionRect().Where(s => s.Commands.CanReceiveCommandsFrom(GameRoot.LocalPlayerIndex));
        }

        private Ship GetShipUnderCursor(Predicate<Ship> condition = null)
        {
            // check that we actually have a mouse pointer position
            if (_worldSelectionRect == null || _worldSelectionRect.Value.Size != Vector2D.Zero)
            {
                // Null while dragging or when the GUI took the mouse; only the zero-size click
                // rectangle marks a cursor point.
                return null;
            }

            // select and enumerate the ships
            return GetShipsInRect(_worldSelectionRect.Value.Regularize(), condition).FirstOrDefault();
        }

        private void OnShipAdded(Ship ship)
        {
            // monitor states of selected ships
            ship.StructureContiguity.ShipSplit += OnShipSplit;

            // set up interface for player actions
            var shipInterface = new PlayerShipInterface(
                ship, _shipInterfacesChannel.OpenChannel(ship.Parts.ObjectID), GameRoot.Messenger);
            // Each interface talks on a sub-channel keyed by the ship's part ObjectID.
            // Dictionary.Add throws if the ship already has an interface.
            _shipInterfaces.Add(ship, shipInterface);
        }

        private void OnShipRemoving(Ship ship)
        {
            ship.StructureContiguity.ShipSplit -= OnShipSplit;

            // remove everything else as well
            PlayerShipInterface shipInterface = _shipInterfaces[ship];
            // The ship's RPC channel is closed before the interface is forgotten, and a ship
            // without an interface makes the lookup above throw.
            shipInterface.RpcChannel.Close();
            _shipInterfaces.Remove(ship);

            // no need to do anything else if the ship is being removed
        }

        private void OnShipSplit(Ship oldShip, Ship newShip)
        {
            if (_selectedShips.Contains(oldShip))
            {
                // A piece split off a selected ship joins the selection.
                _selectedShips.Add(newShip);
            }
        }

        protected override string GetDebugText(DebugTextInvoker getParentDebugText)
        {
            // Only the messenger's debug text is shown; the parent's debug text is never
            // requested.
            return GameRoot.Messenger.GetDebugText();
        }

        /// <summary>
        /// World length of one screen pixel along x. For a view where 100 pixels span 5 world
        /// units, it returns 0.05.
        /// </summary>
        private float GetPixelToWorldScale()
        {
            // scaling stuff is relative, so I don't have to take into account the [0.5, 1], [-0.5, 0] offset
            return Viewport.TransformScreenVectorToWorld(new Vector2D(1, 0)).Magnitude;
        }

        #endregion
    }
}
