/*
 * Builds a ship as a scene node whose behaviour lives in manager components: physical parts and
 * doors, blueprint parts and doors, and records of destroyed parts and doors. The main constructor
 * adds these managers in a fixed order. The reader constructor runs it first, then fills each
 * manager from a section named after its property, in the same order that WriteTo writes them.
 * Blueprint files are ObjectText data, gzip-compressed into a bitmap that also holds a rendered
 * screenshot of the blueprints. Loading replaces the blueprints and can then rebuild the physical
 * parts to match them through a ShipUpdateInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using static Halfling.App;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Logging;
using Halfling.ObjectText;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Game;
using ZennoVik.Game.Cameras;
using ZennoVik.Ships.AI;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Crew.Pathing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Defenses;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Parts.Propulsion;
using ZennoVik.Ships.Parts.Weapons;
using ZennoVik.Ships.Rendering;
using ZennoVik.Ships.Repairs;

namespace ZennoVik.Ships
{
    class Ship : Node, IDisposable, IGenericSerializable, IViewTarget
    {
        /// <summary>
        /// Raised as the constructor's last step, so it only reaches handlers attached while the
        /// constructor runs.
        /// </summary>
        public event EventHandler<EventArgs> ComponentsCreated;

        /// <summary>
        /// Raised by CancelFocus, which SelfDestruct calls, so view targets tracking this ship can
        /// let go of it.
        /// </summary>
        public event Action<IViewTarget> FocusCanceled;
        
        public ShipRules Rules { get; }

        public ShipMetadata Metadata { get; }
        public PartsManager Parts { get; }
        public DoorsManager Doors { get; }
        public ExternalWallsManager ExternalWalls { get; }
        public StructureContiguityManager StructureContiguity { get; }
        public PathContiguityManager PathContiguity { get; }
        public ThrusterManager Thrusters { get; }
        public WeaponManager Weapons { get; }
        public CrewManager Crew { get; }
        public ShipRenderer Renderer { get; }
        public ShipPhysics Physics { get; }
        public CommandManager Commands { get; }
        public PathManager Paths { get; }
        public JobManager Jobs { get; }

        public HashSet<ArcShield> Shields { get; } = new HashSet<ArcShield>();

        public BlueprintPartsManager BlueprintParts { get; }
        public BlueprintDoorsManager BlueprintDoors { get; }
        public BlueprintContiguityManager BlueprintContiguity { get; }
        public BlueprintRenderer BlueprintRenderer { get; }
        public ExternalBlueprintWallsManager ExternalBlueprintWalls { get; }
        public ShipHistoryManager History { get; }

        public DestroyedPartsManager DestroyedParts { get; }
        public DestroyedDoorsManager DestroyedDoors { get; }
        public RedprintRenderer RedprintRenderer { get; }
        public ExternalRedprintWallsManager ExternalRedprintWalls { get; }

        public ShipScriptAccess ScriptAccess { get; }

        /// <summary>
        /// Backing field for AI; the setter keeps the AI's Node pointing at this ship.
        /// </summary>
        ShipAI p_ai;
        public ShipAI AI
        {
            get => p_ai;
            // Setting the same AI again does nothing; a different AI first has the old one's Node
            // cleared so that it no longer refers to this ship.
            set
            {
                if (value != p_ai)
                {
                    if (p_ai != null)
                        p_ai.Node = null;
                    p_ai = value;
                    if (p_ai != null)
                        p_ai.Node = this;
                }
            }
        }

        public GameRoot Game => Root as GameRoot;
        /// <summary>
        /// True only while the ship sits under a GameRoot and has at least one part.
        /// </summary>
        public bool Exists => Game != null && Parts.Count > 0;
        /// <summary>
        /// These properties read through Game, so they need the ship to be attached to a GameRoot.
        /// </summary>
        public bool IsSignificant => Game.Mode.IsShipSignificant(this);
        /// <summary>
        /// Compares by reference with the shared player ShipRules instance, not by ID.
        /// </summary>
        public bool IsPlayerShip => ReferenceEquals(Rules, ShipRules.Player);
        public bool IsLocalPlayerShip => Metadata.PlayerIndex == Game.PlayerState.LocalPlayerIndex;
        public bool IsSelectableByLocalPlayer => IsSelectableBy(Game.PlayerState.LocalPlayerIndex);
        public bool IsEnemiesWithLocalPlayer => IsEnemiesWith(Game.PlayerState.LocalPlayerIndex);
        public bool IsConstructionLegal => Game.Mode.IsConstructionLegalFor(this);
        public bool IsSelected => Game.PlayerInput.SelectedShips.Contains(this);

        public bool IsInvulnerable { get; set; }
        public const string DefaultShipName = "Unnamed Ship";

        public Direction ForwardDirection
        {
            // Uses the forward-facing part's direction turned back a quarter turn, or -π/2 when no
            // part faces forward.
            get
            {
                Part p = Parts.ForwardFacingPart;
                if (p != null)
                    return p.Direction - MathHelper.PiOver2;
                return (Direction)(-MathHelper.PiOver2);
            }
        }
        public Vector2D WorldCenter
        {
            get => Parts.WorldCenter;
            // Location is the ship's origin, so the target center minus the local center, turned
            // by the ship's rotation, gives it. With rotation 0, LocalCenter (2,1) and a target of
            // (10,10), Location becomes (8,9).
            set
            {
                Vector2D diff = Parts.LocalCenter;
                diff = diff.Rotate(Rotation);
                Location = value - diff;
            }
        }

        /// <summary>
        /// Value of what physically exists: part value minus the cost to repair damaged parts, plus
        /// doors and crew. For example, 1000 - 150 + 40 + 60 = 950.
        /// </summary>
        public int TotalPhysicalValue => Parts.TotalMoneyValue - Parts.GetTotalCostToRepairDamagedParts() + Doors.TotalMoneyValue + Crew.TotalMoneyValue;
        /// <summary>
        /// Includes crew for the full blueprint crew capacity. For example, parts 500 + doors 40 +
        /// 3 capacity × 20 per crewman = 600.
        /// </summary>
        public int TotalBlueprintCost => BlueprintParts.TotalMoneyValue + BlueprintDoors.TotalMoneyValue + BlueprintParts.TotalCrewCapacity * Rules.Crew.CostPerCrewman;

        public bool PhysicalMatchesBlueprints => Parts.MatchesBlueprints && Doors.MatchesBlueprints;
        public bool AreBlueprintsValid => BlueprintParts.IsValid && BlueprintDoors.IsValid;

        public bool CanSaveBlueprints => BlueprintParts.Count > 0 && AreBlueprintsValid;

        /// <summary>
        /// Crew only counts when some were killed and the count is below the capacity of current
        /// parts plus that of destroyed parts still to be rebuilt.
        /// </summary>
        public bool NeedsRepairs => Parts.DamagedParts.Count > 0 || NeedsRebuild || (Crew.KilledCrew > 0 && Crew.Count < Crew.TotalCrewCapacity + DestroyedParts.DestroyedCrewCapacity);
        public bool NeedsRebuild => DestroyedParts.Count > 0 || DestroyedDoors.Count > 0;

        Vector2D IViewTarget.LinearVelocity => (Vector2D)Physics.Body.LinearVelocity;

        public object ModeData
        {
            get;
            set;
        }

        public bool IsSelfDestructing { get; private set; }

        /// <summary>
        /// The base name and Name get the same text. Metadata is added before the managers, and the
        /// blueprint and destroyed managers are added after the physical ones.
        /// </summary>
        public Ship(ShipRules rules, string shipName, int playerIndex)
            : base($"Ship: {shipName}")
        {
            Rules = rules;

            Name = $"Ship: {shipName}";

            Components.Add(Metadata = new ShipMetadata(shipName, playerIndex));

            Components.Add(Parts = new PartsManager(this));
            Components.Add(Doors = new DoorsManager(this));
            Components.Add(StructureContiguity = new StructureContiguityManager(this));
            Components.Add(PathContiguity = new PathContiguityManager(this));
            Components.Add(Thrusters = new ThrusterManager(this));
            Components.Add(Weapons = new WeaponManager());
            Components.Add(Crew = new CrewManager());
            Components.Add(Renderer = new ShipRenderer());
            Components.Add(ExternalWalls = new ExternalWallsManager(this));
            Components.Add(Physics = new ShipPhysics(this));
            Components.Add(Commands = new CommandManager(this));
            Components.Add(Paths = new PathManager(this));
            Components.Add(Jobs = new JobManager());
            
            Components.Add(BlueprintParts = new BlueprintPartsManager(this));
            Components.Add(BlueprintDoors = new BlueprintDoorsManager(this));
            Components.Add(BlueprintContiguity = new BlueprintContiguityManager(this));
            Components.Add(BlueprintRenderer = new BlueprintRenderer(this));
            Components.Add(ExternalBlueprintWalls = new ExternalBlueprintWallsManager(this));
            // History and ScriptAccess are plain properties and are not added to Components.
            History = new ShipHistoryManager();

            Components.Add(DestroyedParts = new DestroyedPartsManager());
            Components.Add(DestroyedDoors = new DestroyedDoorsManager(this));
            Components.Add(RedprintRenderer = new RedprintRenderer(this));
            Components.Add(ExternalRedprintWalls = new ExternalRedprintWallsManager(this));

            ScriptAccess = new ShipScriptAccess(this);

            ComponentsCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the ship from the saved RulesID, then overwrites each manager from its named
        /// section.
        /// </summary>
        public Ship(GenericSerialReader reader, int id, IDictionary<int, Ship> shipsById)
            : this(ZennoVikApp.Rules.GetShipRules(reader.Read<string>("RulesID")), "", 0)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Registers the ship under its ID before any section is read, so the map already holds
            // it during those reads.
            if (shipsById != null)
                shipsById.Add(id, this);

            Metadata.ReadFrom(reader.GetReaderAtPath(nameof(Metadata)));
            Parts.ReadFrom(reader.GetReaderAtPath(nameof(Parts)));
            Doors.ReadFrom(reader.GetReaderAtPath(nameof(Doors)));
            StructureContiguity.ReadFrom(reader.GetReaderAtPath(nameof(StructureContiguity)));
            Thrusters.ReadFrom(reader.GetReaderAtPath(nameof(Thrusters)));
            Weapons.ReadFrom(reader.GetReaderAtPath(nameof(Weapons)));
            Crew.ReadFrom(reader.GetReaderAtPath(nameof(Crew)));
            Jobs.ReadFrom(reader.GetReaderAtPath(nameof(Jobs)));
            Physics.ReadFrom(reader.GetReaderAtPath(nameof(Physics)));
            Commands.ReadFrom(reader.GetReaderAtPath(nameof(Commands)));

            BlueprintParts.ReadFrom(reader.GetReaderAtPath(nameof(BlueprintParts)));
            BlueprintDoors.ReadFrom(reader.GetReaderAtPath(nameof(BlueprintDoors)));

            // The destroyed sections are optional; when they are absent, these managers stay empty
            // as constructed.
            if (reader.HasValueAt(nameof(DestroyedParts)))
                DestroyedParts.ReadFrom(reader.GetReaderAtPath(nameof(DestroyedParts)));
            if (reader.HasValueAt(nameof(DestroyedDoors)))
                DestroyedDoors.ReadFrom(reader.GetReaderAtPath(nameof(DestroyedDoors)));

            // WriteTo writes an empty AIType when there is no AI, so an empty or absent value
            // leaves AI null. Otherwise the name selects the AI rules that create the AI before
            // its state is read.
            string aiName = reader.HasValueAt("AIType") ? reader.Read<string>("AIType") : null;
            if (!string.IsNullOrEmpty(aiName))
            {
                ShipAIRules rules = ZennoVikApp.Rules.ShipAIs[aiName];
                AI = rules.CreateAI();
                AI.ReadFrom(reader.GetReaderAtPath("AI"));
            }
        }

        public Ship(GenericSerialReader reader)
            : this(reader, 0, null)
        {
        }
        
        /// <summary>
        /// Clears commands and disposes the two renderers; the other components are not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            Commands.ClearCommands();
            Renderer.Dispose();
            BlueprintRenderer.Dispose();
        }

        /// <summary>
        /// Writes only blueprint data, under "Parts" and "Doors", the same keys Load reads, then
        /// formats the node for human reading.
        /// </summary>
        public void SaveBlueprints(INode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            
            ObjectTextSerializer.Write(node, "Parts", BlueprintParts.GetSaveData());
            ObjectTextSerializer.Write(node, "Doors", BlueprintDoors.GetSaveData());
            node.Format(Formatters.HumanReadable);
        }

        /// <summary>
        /// Renders the blueprints into a 512×512 target and converts it to a bitmap. It disposes
        /// the target, then gzip-compresses the blueprint text into that same bitmap. The caller
        /// owns the returned bitmap.
        /// </summary>
        public System.Drawing.Bitmap SaveBlueprintsToBitmap()
        {
            RenderTarget target = Halfling.App.Graphics.CreateRenderTarget(new IntVector2D(512, 512));
            BlueprintRenderer.CaptureScreenShot(target);
            var bmp = target.ToBitmap(true);
            target.Dispose();
            
            var data = new ObjectTextFile();
            SaveBlueprints(data);

            using (var stream = new Halfling.IO.BitmapStream(bmp, true))
            {
                // The gzip stream leaves the bitmap stream open, so the writer flushes into gzip
                // first, gzip finishes into the bitmap stream, and that stream is disposed last.
                using (var gzstream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress, true))
                using (TextWriter writer = new StreamWriter(gzstream))
                {
                    data.WriteTo(writer);
                }
            }

            return bmp;
        }

        /// <summary>
        /// The bitmap is disposed once saved. With renameShip, the ship takes the file name without
        /// ".ship.png".
        /// </summary>
        public void SaveBlueprintsAs(string filepath, bool renameShip)
        {
            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));
            
            using (var bmp = SaveBlueprintsToBitmap())
            {
                bmp.Save(filepath);
            }

            if (renameShip)
            {
                string name = GetNameFromFilename(filepath);
                Metadata.ShipName = name;
            }
        }

        /// <summary>
        /// Replaces both blueprint sets with the node's data. Unless blueprintsOnly is set,
        /// physical parts are then rebuilt to match them, and initializeToMax fills the parts
        /// afterwards.
        /// </summary>
        public void Load(INode node, bool undoable, bool blueprintsOnly, bool centerOnCurrent, bool initializeToMax)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            //Get the current center before we delete stuff
            IntVector2D currentCenter = centerOnCurrent ? PartSaveData.GetCenter(Rules, BlueprintParts.GetSaveData()) : IntVector2D.Zero;

            BlueprintDoors.Clear();
            BlueprintParts.Clear();
            try
            {
                //Load in blueprint parts
                var partData = ObjectTextSerializer.Read<PartSaveData[]>(node, "Parts");
                // The shift places the loaded design's center on the old one. For example, a
                // current center of (5,5) and a loaded center of (2,3) give an offset of (3,2).
                var loadCenter = centerOnCurrent ? currentCenter - PartSaveData.GetCenter(Rules, partData) : IntVector2D.Zero;
                // Parts and doors are sorted by location before loading, so the load order does
                // not depend on their order in the file.
                Array.Sort(partData, (psd1, psd2) =>
                {
                    return psd1.Location.CompareTo(psd2.Location);
                });
                BlueprintParts.LoadSaveData(partData, loadCenter);

                //load in blueprint doors
                var doorData = ObjectTextSerializer.Read<DoorSaveData[]>(node, "Doors");
                Array.Sort(doorData, (DoorSaveData d1, DoorSaveData d2) =>
                {
                    return d1.Location.CompareTo(d2.Location);
                });
                BlueprintDoors.LoadSaveData(doorData, loadCenter);
            }
            catch
            {
                // On any failure the node is logged as unformatted text and the exception is
                // rethrown. The blueprints cleared above are not restored.
                node.Format(Formatters.None);
                Halfling.Logging.Logger.Log("Ship save file: " + node.GetDefiningText());
                throw;
            }

            //create the physical parts to match blueprints
            if (!blueprintsOnly)
                MatchPhysicalToBlueprints(true);

            if (initializeToMax)
                InitializeToMax();
        }

        /// <summary>
        /// Reads blueprint text gzip-compressed inside the bitmap's data and passes it to the node
        /// overload. The text is logged if loading fails.
        /// </summary>
        public void Load(System.Drawing.Bitmap bmp, bool undoable, bool blueprintsOnly, bool centerOnCurrent, bool initializeToMax)
        {
            if (bmp == null)
                throw new ArgumentNullException(nameof(bmp));

            using (var stream = new Halfling.IO.BitmapStream(bmp))
            using (var gzstream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, true))
            {
                var data = new ObjectTextFile(gzstream);
                try
                {
                    Load(data, undoable, blueprintsOnly, centerOnCurrent, initializeToMax);
                }
                catch
                {
                    Halfling.Logging.Logger.Log("Ship save data: " + data.GetDefiningText());
                    throw;
                }
            }
        }

        /// <summary>
        /// The bitmap opened from the file is disposed once loading returns or throws.
        /// </summary>
        public void Load(string filepath, bool undoable, bool blueprintsOnly, bool centerOnCurrent, bool initializeToMax)
        {
            using (var bmp = new System.Drawing.Bitmap(filepath))
                Load(bmp, undoable, blueprintsOnly, centerOnCurrent, initializeToMax);
        }

        /// <summary>
        /// Ships with a negative player index can never be selected, and a playerIndex of -1
        /// selects any other ship. For example, a ship of player 2 is selectable by -1 or 2 but not
        /// by 1.
        /// </summary>
        public bool IsSelectableBy(int playerIndex)
        {
            return Metadata.PlayerIndex >= 0 && (playerIndex == -1 || playerIndex == Metadata.PlayerIndex);
        }

        public bool IsEnemiesWith(Ship ship)
        {
            return GameRoot.ArePlayersEnemies(Metadata.PlayerIndex, ship.Metadata.PlayerIndex);
        }
        public bool IsEnemiesWith(int playerIndex)
        {
            return GameRoot.ArePlayersEnemies(Metadata.PlayerIndex, playerIndex);
        }

        /// <summary>
        /// RulesID comes first because the reader constructor reads it before anything else. The
        /// other sections mirror the reader's order and names, and AIType is always written.
        /// </summary>
        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.Write("RulesID", Rules.ID);
            Metadata.WriteTo(writer.GetWriterAtPath(nameof(Metadata)));
            Parts.WriteTo(writer.GetWriterAtPath(nameof(Parts)));
            Doors.WriteTo(writer.GetWriterAtPath(nameof(Doors)));
            StructureContiguity.WriteTo(writer.GetWriterAtPath(nameof(StructureContiguity)));
            Thrusters.WriteTo(writer.GetWriterAtPath(nameof(Thrusters)));
            Weapons.WriteTo(writer.GetWriterAtPath(nameof(Weapons)));
            Crew.WriteTo(writer.GetWriterAtPath(nameof(Crew)));
            Jobs.WriteTo(writer.GetWriterAtPath(nameof(Jobs)));
            Physics.WriteTo(writer.GetWriterAtPath(nameof(Physics)));
            Commands.WriteTo(writer.GetWriterAtPath(nameof(Commands)));

            BlueprintParts.WriteTo(writer.GetWriterAtPath(nameof(BlueprintParts)));
            BlueprintDoors.WriteTo(writer.GetWriterAtPath(nameof(BlueprintDoors)));

            DestroyedParts.WriteTo(writer.GetWriterAtPath(nameof(DestroyedParts)));
            DestroyedDoors.WriteTo(writer.GetWriterAtPath(nameof(DestroyedDoors)));

            if (AI != null)
            {
                writer.Write("AIType", AI.Rules.ID);
                AI.WriteTo(writer.GetWriterAtPath("AI"));
            }
            else
            {
                writer.Write("AIType", "");
            }
        }

        #region Lots of misc. functions

        public void MatchPhysicalToBlueprints(bool adjustCrew)
        {
            // Destroyed records are dropped first, since the rebuilt physical parts replace them.
            ClearDestroyed();
            // All changes are gathered into one update and applied together. Crew is adjusted only
            // after the parts exist.
            using (var update = ShipUpdateInfo.Alloc())
            {
                update.MatchPhysicalToBlueprints(this);
                update.Apply(false, false);
            }

            if (adjustCrew)
                Crew.AdjustCrewPopulation();
        }

        /// <summary>
        /// The reverse of MatchPhysicalToBlueprints; matchDestroyed is handed to the update
        /// unchanged.
        /// </summary>
        public void MatchBlueprintsToPhysical(bool matchDestroyed)
        {
            using (var update = ShipUpdateInfo.Alloc())
            {
                update.MatchBlueprintsToPhysical(this, matchDestroyed);
                update.Apply(false, false);
            }
        }

        public void ClearBlueprints()
        {
            BlueprintDoors.Clear();
            BlueprintParts.Clear();
        }

        public void ClearDestroyed()
        {
            DestroyedDoors.Clear();
            DestroyedParts.Clear();
        }

        /// <summary>
        /// True only when every difference between the physical ship and its blueprints is a
        /// rebuild. Unmatched physical doors must all be holes. Unmatched blueprint doors must
        /// equal the destroyed doors in count, with the same rules instance at each location. The
        /// same checks apply to parts, where unmatched physical parts must have spawned from
        /// destroyed ones.
        /// </summary>
        public bool ConstructionEqualsRebuild()
        {
            if (Doors.UnmatchedDoors.Count(d => !d.Rules.IsHole) > 0)
                return false;
            if (DestroyedDoors.Count != BlueprintDoors.UnmatchedDoors.Count ||
                BlueprintDoors.UnmatchedDoors.Any(d => !ReferenceEquals(DestroyedDoors[d.Location]?.Rules, d.Rules)))
                return false;

            if (Parts.UnmatchedParts.Count(p => !p.SpawnedFromDestroyed) > 0)
                return false;
            if (DestroyedParts.Count != BlueprintParts.UnmatchedParts.Count ||
                BlueprintParts.UnmatchedParts.Any(p => !ReferenceEquals(DestroyedParts[p.Location, PartRectType.Normal]?.Rules, p.Rules)))
                return false;

            return true;
        }

        public void SelfDestruct(Time duration)
        {
            // The flag is set and focus dropped before any part starts.
            IsSelfDestructing = true;
            CancelFocus();

            // Game saving is blocked while the parts are set to self-destruct; each part gets a
            // delay of 0 and the full duration.
            using (Game.BlockGameSaving())
            {
                foreach (Part part in Parts)
                {
                    part.SelfDestruct(0, duration);
                }
            }
        }

        public void InitializeToMax()
        {
            foreach (Part part in Parts)
            {
                part.InitializeToMax();
            }
        }

        public void UpdateBlueprintValidity()
        {
            BlueprintParts.UpdateValidity();
            BlueprintDoors.UpdateValidity();
        }

        public void CancelFocus()
        {
            FocusCanceled?.Invoke(this);
        }

        /// <summary>
        /// The clone gets only the prototype's blueprint parts and doors, with its own player
        /// index, and not its location, rotation or physical state. It then optionally builds parts
        /// and initializes them to max.
        /// </summary>
        public static Ship CloneFromBlueprints(Ship prototype, int playerIndex, bool blueprintsOnly, bool initializeToMax)
        {
            if (prototype == null)
                throw new ArgumentNullException(nameof(prototype));

            Ship newShip = new Ship(prototype.Rules, prototype.Metadata.ShipName, playerIndex);

            foreach (BlueprintPart bprint in prototype.BlueprintParts)
            {
                newShip.BlueprintParts.CreateBlueprintPart(bprint.Rules, bprint.Location, bprint.Rotation);
            }
            foreach (BlueprintDoor bprint in prototype.BlueprintDoors)
            {
                newShip.BlueprintDoors.CreateBlueprintDoor(bprint.Rules, bprint.Location);
            }

            if (!blueprintsOnly)
                newShip.MatchPhysicalToBlueprints(true);

            if (initializeToMax)
                newShip.InitializeToMax();

            return newShip;
        }

        /// <summary>
        /// Copies rules, name, player, location and rotation, but no parts, doors or blueprints.
        /// </summary>
        public static Ship CloneEmptyFrom(Ship cloneFrom)
        {
            Ship newShip = new Ship(cloneFrom.Rules, cloneFrom.Metadata.ShipName, cloneFrom.Metadata.PlayerIndex);
            newShip.Location = cloneFrom.Location;
            newShip.Rotation = cloneFrom.Rotation;

            return newShip;
        }

        /// <summary>
        /// Loads into a new, empty ship, without undo; centerOnZero is passed as centerOnCurrent.
        /// </summary>
        public static Ship Load(ShipRules rules, INode node, string shipName, int playerIndex, bool blueprintsOnly, bool centerOnZero, bool initializeToMax)
        {
            Ship ship = new Ship(rules, shipName, playerIndex);
            ship.Load(node, false, blueprintsOnly, centerOnZero, initializeToMax);
            return ship;
        }
        public static Ship Load(ShipRules rules, System.Drawing.Bitmap bmp, string shipName, int playerIndex, bool blueprintsOnly, bool centerOnZero, bool initializeToMax)
        {
            Ship ship = new Ship(rules, shipName, playerIndex);
            ship.Load(bmp, false, blueprintsOnly, centerOnZero, initializeToMax);
            return ship;
        }

        /// <summary>
        /// The ship's name comes from the file name, as in GetNameFromFilename.
        /// </summary>
        public static Ship Load(ShipRules rules, string filepath, int playerIndex, bool blueprintsOnly, bool centerOnZero, bool initializeToMax)
        {
            string name = GetNameFromFilename(filepath);
            Ship ship = new Ship(rules, name, playerIndex);
            ship.Load(filepath, false, blueprintsOnly, centerOnZero, initializeToMax);
            return ship;
        }

        /// <summary>
        /// Drops the directory and a ".ship.png" suffix in any letter case. "ships/Foo.SHIP.PNG"
        /// gives "Foo", and "a/X.png" stays "X.png".
        /// </summary>
        public static string GetNameFromFilename(string filename)
        {
            filename = Path.GetFileName(filename);
            const string shipextension = ".ship.png";
            if (filename.EndsWith(shipextension, StringComparison.OrdinalIgnoreCase))
                return filename.Substring(0, filename.Length - shipextension.Length);
            else
                return filename;
        }

        /// <summary>
        /// The shift by 10000 and back keeps the integer cast from treating negative coordinates
        /// differently from positive ones. If the cast truncates, -0.5 becomes 9999.5, then 9999,
        /// then -1, rather than 0. Coordinates below -10000 stay negative after the shift and do
        /// not get this effect.
        /// </summary>
        public static IntVector2D GetCellFromShipLoc(Vector2D loc)
        {
            //this gets called a whole heck ton...so I want it to be speeedy.
            loc.X += 10000;
            loc.Y += 10000;
            IntVector2D l = (IntVector2D)loc;
            l.X -= 10000;
            l.Y -= 10000;

            return l;
        }

        #endregion
    }
}
