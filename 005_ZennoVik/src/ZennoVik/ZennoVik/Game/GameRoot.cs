/*
 * Acts as the game's scene root: it holds the ships and bullets and sets up the background, grid,
 * ship-stage and hook renderers, threaded update buckets, and the serializers and channels used
 * for networking. Ships pass through AddShip and RemoveShip, which fire the adding/added or
 * removing/removed events around the list change. Unless localOnly is set, they also send an RPC
 * so other peers repeat the change with localOnly set, which keeps it from echoing back. After
 * each update, owned ships that are no longer significant are removed. When a connection closes on
 * the server, an RPC removes that player's ships. Before each draw it eases the blueprint fade and
 * resizes and clears a stencil render target that shaders sample; save games write four keyed
 * values that the loading constructor reads back.
 */
using Halfling;
using Halfling.Core;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Bullets;
using ZennoVik.Networking;
using ZennoVik.Ships;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZennoVik.Game
{
    /// <summary>
    /// The root scene node of a game.
    /// </summary>
    class GameRoot : SceneRoot, IGenericSerializable
    {
        /// <summary>
        /// Exposed directly through Ships as an ICollection, so callers that change it bypass the
        /// events and RPCs that AddShip and RemoveShip fire.
        /// </summary>
        private readonly List<Ship> _ships = new List<Ship>(); // ships in the game
        /// <summary>
        /// Bullets are tracked only on this peer: AddBullet and RemoveBullet send no RPC and fire
        /// no events, but the list is written into save games.
        /// </summary>
        private readonly List<BulletN> _bullets = new List<BulletN>(); // bullets in the game

        [Editable]
        public BackgroundRenderer BackgroundRenderer { get; private set; }

        [Editable]
        public GridRenderer GridRenderer { get; private set; }

        public ShipStageRenderer ShipLowerStageRenderer { get; private set; }

        public ShipStageRenderer ShipUpperStageRenderer { get; private set; }

        public RenderHook UnderlayRenderHook { get; private set; }

        public RenderHook OverlayRenderHook { get; private set; }

        [Editable]
        public ICollection<Ship> Ships
        {
            get
            {
                return _ships;
            }
        }

        /// <summary>
        /// The local player's index.
        /// </summary>
        [Editable]
        public int LocalPlayerIndex { get; set; }

        [Editable]
        public GameMode Mode { get; private set; }

        [Editable]
        public GameRules Rules
        {
            get
            {
                // Not stored on the instance; each read goes back to ZennoVikApp.Rules.Game, which
                // the constructor also reads for physics, network and renderer settings.
                return ZennoVikApp.Rules.Game;
            }
        }

        /// <summary>
        /// Created lazily in OnBeforeDraw, recreated there whenever the window size changes, and
        /// released by Dispose.
        /// </summary>
        [Editable]
        public RenderTarget StencilTarget { get; private set; }

        /// <summary>
        /// A per-frame request: OnBeforeDraw reads it and then resets it to false, so code that
        /// wants blueprints visible must set it again every frame before drawing.
        /// </summary>
        [Editable]
        public bool ShowBlueprints { get; set; }

        /// <summary>
        /// Eased toward 1 or 0 in OnBeforeDraw with a step of DeltaTime /
        /// BlueprintTransitionDuration; for example, a 0.016 s frame with a 0.5 s duration gives a
        /// step of 0.032.
        /// </summary>
        [Editable]
        public float BlueprintShowFactor { get; private set; }

        /// <summary>
        /// The second base argument is 1 / PhysicsUpdatesPerSecond, so 60 updates per second gives
        /// about 0.0167. Messenger must not be null, because the networking and RPC setup below
        /// open channels on it.
        /// </summary>
        public GameRoot(Messenger messenger, bool isServer, int localPlayerIndex, GameMode mode)
            : base("Game", 1f / ZennoVikApp.Rules.Game.PhysicsUpdatesPerSecond)
        {
            if (messenger == null)
            {
                throw new ArgumentNullException("messenger");
            }

            this.LocalPlayerIndex = localPlayerIndex;
            this.Mode = mode;

            // A physics world with a zero gravity vector, placed in bucket 0.
            this.PhysicsWorld = new FarseerPhysics.Dynamics.World(Vector2D.Zero);
            this.PhysicsWorldBucket = 0;

            // Add some components.
            this.Components.Add(this.BackgroundRenderer = new BackgroundRenderer(this.Rules.Background));
            this.Components.Add(this.GridRenderer = new GridRenderer(this.Rules.Grid));
            this.Components.Add(this.ShipLowerStageRenderer = new ShipStageRenderer(ShipRenderStage.Lower));
            this.Components.Add(this.ShipUpperStageRenderer = new ShipStageRenderer(ShipRenderStage.Upper));
            this.Components.Add(this.UnderlayRenderHook = new RenderHook(-20));
            this.Components.Add(this.OverlayRenderHook = new RenderHook(60));

            // Set up the multithreading for extremely numerically intensive stuff.
            this.AfterUpdate += this.OnAfterUpdate;
            // Both handlers run every frame: OnAfterUpdate culls ships and OnBeforeDraw prepares
            // blueprint fading and the stencil target.
            this.BeforeDraw += this.OnBeforeDraw;
            this.SetUpdateBucketMultithreading(20, true);
            this.SetUpdateBucketMultithreading(-2, true);
            this.SetUpdateBucketMultithreading(9, true);
            this.SetUpdateBucketMultithreading(10, true);
            this.SetFixedUpdateBucketMultithreading(-4, true);

            // Set bucket names
            SetBucketNames(this.RenderBucketNames, typeof(RenderBuckets));
            // Fills each name dictionary from the public constant fields of the matching constants
            // class, mapping bucket id to field name.
            SetBucketNames(this.UpdateBucketNames, typeof(UpdateBuckets));
            SetBucketNames(this.FixedUpdateBucketNames, typeof(FixedUpdateBuckets));
            SetBucketNames(this.InputBucketNames, typeof(InputBuckets));

            // Set up network serializer.
            var shipSerializer = new ShipReferenceSerializer(this);
            var partSerializer = new PartReferenceSerializer(this);
            var blueprintSerializer = new BlueprintPartReferenceSerializer(this);
            var partRulesSerializer = new PartRulesReferenceSerializer(null);
            var crewSerializer = new CrewmanReferenceSerializer(this);
            var genericSerializer = new GenericSerializer();
            genericSerializer.RegisterCustomSerializer(shipSerializer);
            genericSerializer.RegisterCustomSerializer(partSerializer);
            genericSerializer.RegisterCustomSerializer(blueprintSerializer);
            genericSerializer.RegisterCustomSerializer(partRulesSerializer);
            genericSerializer.RegisterCustomSerializer(crewSerializer);
            genericSerializer.RegisterCustomDeserializer(shipSerializer);
            genericSerializer.RegisterCustomDeserializer(partSerializer);
            genericSerializer.RegisterCustomDeserializer(blueprintSerializer);
            genericSerializer.RegisterCustomDeserializer(partRulesSerializer);
            genericSerializer.RegisterCustomDeserializer(crewSerializer);
            // Combines the app-wide binary serializer with the generic one above;
            // InitializeNetworking takes it as its serializer argument.
            var responseProgRange = new BinarySerializer(App.BinarySerializer, genericSerializer);

            // Initialize networking stuff.
            this.NetworkStateInterval = 1f / this.Rules.NetworkUpdatesPerSecond;
            // Channels 1 and 2 of the messenger's multicast splitter go to the base networking,
            // and channel 0 goes to the RPC reflector below, so the three streams share one
            // messenger.
            this.InitializeNetworking(
                messenger,
                messenger.GetMulticastSplitter().OpenChannel(1),
                messenger.GetMulticastSplitter().OpenChannel(2),
                responseProgRange,
                isServer);
            // Reads RpcSerializer and IsServer from the base, so it is created after
            // InitializeNetworking has run.
            var rpcReflector = new RpcReflector(messenger,
                messenger.GetMulticastSplitter().OpenChannel(0), this.RpcSerializer, this.IsServer);
            // Binds this instance's [Rpc] methods and fills the readonly [RpcInvoker] fields at
            // the end of the class; no code shown here assigns those fields.
            rpcReflector.RegisterRpcsFor(this);

            // Subscribe to disconnect event.
            messenger.ConnectionClosed += this.OnConnectionClosed;
        }

        /// <summary>
        /// Runs the main constructor with player index 0, then replaces the clock time, ships,
        /// bullets and player index with values from the save. Reader must not be null.
        /// </summary>
        public GameRoot(Messenger messenger, bool isServer, GameMode mode, GenericSerialReader reader)
            : this(messenger, isServer, 0, mode)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Wraps the reader with load-game deserializers; the ship one receives this
            // messenger's UniqueID. The keys read below match the ones WriteTo writes.
            reader = reader.GetReaderWithCustomDeserializers(
                new LoadGameShipDeserializer(messenger.UniqueID),
                new LoadGamePartDeserializer(),
                new LoadGameBlueprintPartDeserializer(),
                new LoadGameCrewmanDeserializer());

            // Read game root fields.
            this.Clock.Time = reader.Read<Time>("ClockTime");
            var ships = reader.Read<Ship[]>("Ships");
            foreach (var s in ships)
            {
                // Added with localOnly true, so the ownership check and the RPC broadcast are
                // skipped, and no default command is given.
                this.AddShip(s, false, true);
            }
            var bullets = reader.Read<BulletN[]>("Bullets");
            foreach (var b in bullets)
            {
                this.AddBullet(b);
            }
            this.LocalPlayerIndex = reader.Read<int>("LocalPlayerIndex");
        }

        /// <summary>
        /// Removes every ship from Children and disposes it, then clears the list. Unlike
        /// RemoveShip, it fires no ship events and sends no RPC.
        /// </summary>
        public void Dispose()
        {
            foreach (var ship in this._ships)
            {
                this.Children.Remove(ship);
                ship.Dispose();
            }
            this._ships.Clear();

            if (this.StencilTarget != null)
            {
                this.StencilTarget.Dispose();
                this.StencilTarget = null;
            }
        }

        /// <summary>
        /// Add the given ship to the game.
        /// </summary>
        /// <param name="ship">Ship being added.</param>
        /// <param name="giveDefaultCommand">Whether to give the default command to the ship.</param>
        public void AddShip(Ship ship, bool giveDefaultCommand, bool localOnly = false)
        {
            if (ship == null)
            {
                throw new ArgumentNullException("ship");
            }
            if (ship.Root != null)
            {
                throw new InvalidOperationException("The specified ship is already part of another scene.");
            }
            if (!localOnly && ship.OwnerID != this.Messenger.UniqueID)
            {
                throw new InvalidOperationException("The specified ship to be added is not locally owned.");
            }

            // ShipAdding fires before the ship is in the list or parented to this root, and
            // ShipAdded fires after both, so ShipAdded handlers see ship.Root set.
            this.InvokeShipAdding(ship);

            this._ships.Add(ship);
            ship.Parent = this;

            this.InvokeShipAdded(ship);

            if (!localOnly)
            {
                // Other peers run AddShipRpc, which calls AddShip with localOnly true, so the ship
                // is not broadcast again.
                this._addShipRpc.Invoke(ship, RpcReceivers.Others);
            }

            if (giveDefaultCommand)
            {
                // The default command is a move to the ship's own current centre.
                ship.Commands.GiveCommand(new MoveCommand(ship, ship.Center), false);
            }
        }

        /// <summary>
        /// Destroy the specified ship.
        /// </summary>
        public void RemoveShip(Ship ship, bool dispose, bool localOnly = false)
        {
            if (ship == null)
            {
                throw new ArgumentNullException("ship");
            }
            if (ship.Root != this)
            {
                throw new InvalidOperationException("The specified ship is not part of this scene.");
            }
            // Without localOnly, only owned ships may be removed; the RPC paths pass localOnly
            // true to remove ships owned by other peers.
            if (!localOnly && !ship.IsOwned)
            {
                throw new InvalidOperationException("Cannot remove a non-owned ship.");
            }

            this.InvokeShipRemoving(ship);

            this._ships.Remove(ship);
            ship.Parent = null;

            this.InvokeShipRemoved(ship);

            // Disposal happens before the RPC is invoked, but after the ship has left the list and
            // lost its parent.
            if (dispose)
            {
                ship.Dispose();
            }

            if (!localOnly)
            {
                this._removeShipRpc.Invoke(ship, RpcReceivers.Others);
            }
        }

        /// <summary>
        /// Add the given bullet to the game.
        /// </summary>
        /// <param name="bullet">Bullet being added.</param>
        public void AddBullet(BulletN bullet)
        {
            if (bullet == null)
            {
                throw new ArgumentNullException("bullet");
            }
            if (bullet.Root != null)
            {
                throw new InvalidOperationException("The specified bullet is already part of another scene.");
            }

            // No ownership check, events or RPC here, unlike AddShip.
            this._bullets.Add(bullet);
            bullet.Parent = this;
        }

        /// <summary>
        /// Remove the specified bullet.
        /// </summary>
        public void RemoveBullet(BulletN bullet)
        {
            if (bullet == null)
            {
                throw new ArgumentNullException("bullet");
            }
            if (bullet.Root != this)
            {
                throw new InvalidOperationException("The specified bullet is not part of this scene.");
            }

            this._bullets.Remove(bullet);
            bullet.Parent = null;
        }

        /// <summary>
        /// Find all ships that intersect with the specified world rectangle, subjected to a certain condition.
        /// </summary>
        /// <remarks>Since laziness is the keyword here, and most ships are circular-shaped anyway, the check is done using the 
        /// ship's bounding circle's AABB.</remarks>
        public IEnumerable<Ship> FindShipsIntersectingWith(Rect worldRect, Predicate<Ship> condition = null)
        {
            // Broad phase: asks BoundedRenderables for objects in the ship renderer family, whose
            // objects are cast to ShipRenderer. The AABB of each ship's parts bounding circle is
            // then tested against the rectangle. The query runs lazily as the result is
            // enumerated.
            foreach (var geo in this.BoundedRenderables.FindIntersectsWith(worldRect, (uint)ShipRenderer.RenderableFamily.Normal))
            {
                var ship = ((ShipRenderer)geo.Object).Ship;
                if (Intersection.CheckIntersection(ship.Parts.BoundingCircle.ToRect(), worldRect) &&
                    (condition == null || condition(ship)))
                {
                    yield return ship;
                }
            }
        }

        /// <summary>
        /// Find all blueprints that intersect with the specified world rectangle, subjected to a certain condition.
        /// </summary>
        /// <remarks>Since laziness is the keyword here, and most ships are circular-shaped anyway, the check is done using the 
        /// blueprint's bounding circle's AABB.</remarks>
        public IEnumerable<Ship> FindBlueprintsIntersectingWith(Rect worldRect, Predicate<Ship> condition = null)
        {
            // Same scheme as the ship search, but over the blueprint renderer family and each
            // ship's BlueprintParts.
            foreach (var geo in this.BoundedRenderables.FindIntersectsWith(worldRect, (uint)BlueprintRenderer.RenderableFamily.Normal))
            {
                var ship = ((BlueprintRenderer)geo.Object).Ship;
                if (Intersection.CheckIntersection(ship.BlueprintParts.BoundingCircle.ToRect(), worldRect) &&
                    (condition == null || condition(ship)))
                {
                    yield return ship;
                }
            }
        }

        /// <summary>
        /// Find all ships that intersect with the specified world shape, subjected to a certain condition.
        /// </summary>
        /// <remarks>Since the specified shape is loosely checked against ships' bounding circles, to enforce a tighter check use
        /// the approximate parameter.</remarks>
        public IEnumerable<Ship> FindShipsIntersectingWith(IShape worldShape, bool approximate = false, Predicate<Ship> condition = null)
        {
            // Three tests in order: the parts bounding circle against the shape, then the exact
            // per-part test unless approximate is true, then the optional condition.
            foreach (var geo in this.BoundedRenderables.FindIntersectsWith(worldShape, (uint)ShipRenderer.RenderableFamily.Normal))
            {
                var ship = ((ShipRenderer)geo.Object).Ship;
                if (Intersection.CheckIntersection(ship.Parts.BoundingCircle, worldShape) &&
                    (approximate || ship.Parts.IntersectsWithWorldShape(worldShape)) &&
                    (condition == null || condition(ship)))
                {
                    yield return ship;
                }
            }
        }

        /// <summary>
        /// Find all blueprints that intersect with the specified world shape, subjected to a certain condition.
        /// </summary>
        public IEnumerable<Ship> FindBlueprintsIntersectingWith(IShape worldShape, bool approximate = false, Predicate<Ship> condition = null)
        {
            foreach (var geo in this.BoundedRenderables.FindIntersectsWith(worldShape, (uint)BlueprintRenderer.RenderableFamily.Normal))
            {
                var ship = ((BlueprintRenderer)geo.Object).Ship;
                if (Intersection.CheckIntersection(ship.BlueprintParts.BoundingCircle, worldShape) &&
                    (approximate || ship.BlueprintParts.IntersectsWithWorldShape(worldShape)) &&
                    (condition == null || condition(ship)))
                {
                    yield return ship;
                }
            }
        }

        /// <summary>
        /// Find the first ship that contains the specified world point, or null if none.
        /// </summary>
        /// <param name="worldPoint">World point.</param>
        /// <returns>First ship containing the specified world point, or null if none.</returns>
        public Ship FindShipUnderPoint(Vector2D worldPoint)
        {
            // Among ships whose renderers overlap the point, returns the first whose parts contain
            // it, in the order BoundedRenderables yields them; overlapping ships therefore resolve
            // to whichever comes first.
            var geos = this.BoundedRenderables.FindIntersectsWith(worldPoint, (uint)ShipRenderer.RenderableFamily.Normal);
            return geos
                .Select(geo => ((ShipRenderer)geo.Object).Ship)
                .FirstOrDefault(ship => ship.Parts.IntersectsWithWorldShape(worldPoint));
        }

        /// <summary>
        /// Find the first blueprint that contains the specified world point, or null if none.
        /// </summary>
        /// <param name="worldPoint">World point.</param>
        /// <returns>First ship containing the specified world point, or null if none.</returns>
        public Ship FindBlueprintUnderPoint(Vector2D worldPoint)
        {
            // Same as FindShipUnderPoint, but tested against blueprint renderers and each ship's
            // BlueprintParts.
            var geos = this.BoundedRenderables.FindIntersectsWith(worldPoint, (uint)BlueprintRenderer.RenderableFamily.Normal);
            return geos
                .Select(geo => ((BlueprintRenderer)geo.Object).Ship)
                .FirstOrDefault(ship => ship.BlueprintParts.IntersectsWithWorldShape(worldPoint));
        }

        /// <summary>
        /// Delete any owned ships which is no longer significant.
        /// </summary>
        public void CullInsignificantShips()
        {
            // Host / client reasons:
            // 1. To avoid sending too many ship add / remove RPCs.
            // 2. Avoid ships floating away.

            List<Ship> shipsToRemove = null;
            // Collects the ships first because RemoveShip changes _ships, which cannot happen
            // while it is being enumerated. The list is created only when there is something to
            // remove.
            foreach (var s in this._ships.Where(s => s.IsOwned && !s.IsSignificant))
            {
                if (shipsToRemove == null)
                {
                    shipsToRemove = new List<Ship>();
                }
                shipsToRemove.Add(s);
            }
            if (shipsToRemove != null)
            {
                foreach (var s in shipsToRemove)
                {
                    // Disposes each ship and, with localOnly false, tells other peers to remove it
                    // too.
                    this.RemoveShip(s, true, false);
                }
            }
        }

        /// <summary>
        /// Check whether two players are enemies.  
        /// Non-player -1 is an enemy to everyone; everyone is an enemy to non-player -1.
        /// </summary>
        public bool ArePlayersEnemies(int player1, int player2)
        {
            // For example, players 0 and 0 are not enemies, 0 and 1 are, and -1 with -1 are
            // enemies.
            return player1 == -1 || player2 == -1 || player1 != player2;
        }

        #region Actions
        /// <summary>
        /// Fired from AddShip and RemoveShip, including calls made by RPCs, by the loading
        /// constructor and by culling; Dispose does not fire them.
        /// </summary>
        public event Action<Ship> ShipAdding;
        public event Action<Ship> ShipAdded;
        public event Action<Ship> ShipRemoving;
        public event Action<Ship> ShipRemoved;
        #endregion

        #region IGenericSerializable members.
        public void WriteTo(GenericSerialWriter writer, ProgressTracker pt)
        {
            // Uses save-game serializers in place of the network ones, and writes under the keys
            // the loading constructor reads.
            writer = writer.GetWriterWithCustomSerializers(
                new SaveGameShipSerializer(),
                new SaveGamePartSerializer(),
                new SaveGameBlueprintPartSerializer(),
                new SaveGameCrewmanSerializer()
            );
            writer.Write("ClockTime", this.Clock.Time);
            writer.Write("Ships", this._ships);
            writer.Write("Bullets", this._bullets);
            writer.Write("LocalPlayerIndex", this.LocalPlayerIndex);
        }
        #endregion

        /// <summary>
        /// Subscribed in the constructor, so culling runs after every update.
        /// </summary>
        private void OnAfterUpdate(object sender, UpdateEventArgs e)
        {
            // Cull insignificant ships.
            this.CullInsignificantShips();
        }

        private void OnBeforeDraw(object sender, DrawEventArgs e)
        {
            // reset each frame.
            if (this.ShowBlueprints)
            {
                this.BlueprintShowFactor = Mathx.MoveToward(this.BlueprintShowFactor, 1f, App.Clock.DeltaTime / this.Rules.BlueprintTransitionDuration);
            }
            else
            {
                this.BlueprintShowFactor = Mathx.MoveToward(this.BlueprintShowFactor, 0f, App.Clock.DeltaTime / this.Rules.BlueprintTransitionDuration);
            }
            this.ShowBlueprints = false;

            // reset stencil buffer etc.
            var newStencilBufferSize = App.Window.Size;
            if (this.StencilTarget == null)
            {
                this.StencilTarget = App.Renderer.CreateRenderTarget(newStencilBufferSize);
            }
            else if (this.StencilTarget.SourceSize != newStencilBufferSize)
            {
                this.StencilTarget.Dispose();
                this.StencilTarget = App.Renderer.CreateRenderTarget(newStencilBufferSize);
            }
            // Switches to the stencil target only to clear it to Color.Zero, then restores the
            // previous target so drawing continues where it was.
            var oldRenderTarget = App.Renderer.RenderTarget;
            App.Renderer.RenderTarget = this.StencilTarget;
            App.Renderer.Clear(Color.Zero);
            App.Renderer.RenderTarget = oldRenderTarget;
            App.Renderer.SetSampler2D("_stencilTarget", this.StencilTarget);
            // The ratio maps window-sized coordinates onto the target's actual size. For example,
            // a 1000x600 window with an ActualSize of 1024x1024 gives about (0.977, 0.586). The
            // offset is half a texel, here 0.5 / 1024 ≈ 0.00049.
            App.Renderer.SetFloat2("_stencilTargetRatio",
                new Vector2D(this.StencilTarget.SourceSize.X / (float)this.StencilTarget.ActualSize.X,
                             this.StencilTarget.SourceSize.Y / (float)this.StencilTarget.ActualSize.Y));
            App.Renderer.SetFloat2("_stencilTargetOffset",
                new Vector2D(0.5f / this.StencilTarget.ActualSize.X, 0.5f / this.StencilTarget.ActualSize.Y));
        }

        /// <summary>
        /// Only const fields count (IsLiteral), so static readonly fields are ignored. Each
        /// constant is cast to int, and if two constants share a value, the one enumerated last
        /// wins.
        /// </summary>
        private static void SetBucketNames(IDictionary<int, string> bucketNames, Type constants)
        {
            foreach (var fieldInfo in constants.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (fieldInfo.IsLiteral)
                {
                    int bucketId = (int)fieldInfo.GetValue(null);
                    bucketNames[bucketId] = fieldInfo.Name;
                }
            }
        }

        /// <summary>
        /// Only the server reacts. It sends the departed connection's messenger id to
        /// OnPlayerDisconnectedRpc.
        /// </summary>
        private void OnConnectionClosed(object sender, ConnectionClosedEventArgs<Connection> e)
        {
            if (this.IsServer)
            {
                // delete all the leaving player's ships.
                this._onPlayerDisconnectedRpc.Invoke(e.Connection.UniqueID.MessengerID, default(RpcReceivers));
            }
        }

        #region RPCs
        [Rpc]
        private void AddShipRpc(ByValue<Ship> ship)
        {
            // The ByValue<Ship> argument is passed where a Ship is expected, so it converts
            // implicitly. localOnly true allows a ship owned by the sender.
            this.AddShip(ship, false, true);
        }

        [Rpc]
        private void RemoveShipRpc(Ship ship, RpcInfo info)
        {
            // Throws unless the sender of the RPC owns the ship, so peers can remove only their
            // own ships on others.
            if (ship.OwnerID != info.SenderID)
            {
                throw new InvalidOperationException("Ship can only be removed by its owner.");
            }
            this.RemoveShip(ship, true, true);
        }

        [Rpc]
        private void OnPlayerDisconnectedRpc(int playerID)
        {
            // Copies the matches into a list before removing, because RemoveShip changes _ships.
            // The int id is cast to OwnerID for comparison.
            var deleteShips = new List<Ship>(this._ships.Where(s => s.OwnerID == (OwnerID)playerID));
            foreach (var ship in deleteShips)
            {
                this.RemoveShip(ship, true, true);
            }
        }
        #endregion

        #region Invoke action events.
        private void InvokeShipAdding(Ship ship)
        {
            // Copies the delegate to a local so that a handler unsubscribing between the null
            // check and the call cannot cause a null invocation; the other three invokers follow
            // the same pattern.
            var temp = this.ShipAdding;
            if (temp != null)
            {
                temp(ship);
            }
        }

        private void InvokeShipAdded(Ship ship)
        {
            var temp = this.ShipAdded;
            if (temp != null)
            {
                temp(ship);
            }
        }

        private void InvokeShipRemoving(Ship ship)
        {
            var temp = this.ShipRemoving;
            if (temp != null)
            {
                temp(ship);
            }
        }

        private void InvokeShipRemoved(Ship ship)
        {
            var temp = this.ShipRemoved;
            if (temp != null)
            {
                temp(ship);
            }
        }
        #endregion

        #region RPC Invokers.
        /// <summary>
        /// Filled by RpcReflector.RegisterRpcsFor in the constructor; each attribute string names
        /// the [Rpc] method that the invoker calls on other peers.
        /// </summary>
        [RpcInvoker("AddShipRpc")]
        private readonly RpcActionInvoker<ByValue<Ship>> _addShipRpc;

        [RpcInvoker("RemoveShipRpc")]
        private readonly RpcActionInvoker<Ship> _removeShipRpc;

        [RpcInvoker("OnPlayerDisconnectedRpc")]
        private readonly RpcActionInvoker<int> _onPlayerDisconnectedRpc;
        #endregion
    }
}
