using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Drawing;
using System.IO;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.Network.Rpc;
using Halfling.ObjectText;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Game;
using ZennoVik.Networking;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Crew.Pathing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Parts.Propulsion;
using ZennoVik.Ships.Parts.Weapons;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships
{
    /// <summary>
    /// Represents a ship that exists in the game world.
    /// </summary>
    internal class Ship : Node, IDisposable, IGenericSerializable
    {
        #region Public Constants

        /// <summary>
        /// Constant identifier for a ship name that has never been set.  This is typically overridden when a serialized
        /// ship is loaded, but can be used for a default new-ship name.
        /// </summary>
        public const string DefaultShipName = "Unnamed Ship";

        #endregion
        #region Public Fields

        /// <summary>
        /// Identifies additional behaviors to the ship, used to indicate to systems like AI what to do with the ship.
        /// </summary>
        public ShipRules Rules { get; private set; }

        #region Attached Components

        /// <summary>
        /// Component that holds the ship's name and the index of the player it belongs to.
        /// </summary>
        public ShipMetadata Metadata { get; private set; }

        /// <summary>
        /// Management component that maintains the physical state of the various parts of the ship.
        /// </summary>
        public PartsManager Parts { get; private set; }

        /// <summary>
        /// Management component that maintains the "doors" of the ship.  These reside in between parts.
        /// </summary>
        public DoorsManager Doors { get; private set; }

        /// <summary>
        /// Management component that maintains the exterior walls of the ship.
        /// </summary>
        public ExternalWallsManager ExternalWalls { get; private set; }

        /// <summary>
        /// Management component that determines which parts belong to what groups.  This may often be one group, but in
        /// the case of severed spacecraft requiring action, multiple groups are determined.
        /// </summary>
        public StructureContiguityManager StructureContiguity { get; private set; }

        /// <summary>
        /// Management component that determines which structures of the ship, based on their area, are valid for being
        /// "inhabited", and what structures occupy which groups.
        /// </summary>
        public PathContiguityManager PathContiguity { get; private set; }

        /// <summary>
        /// Management component that handles the thrust level for each thruster in the ship.
        /// </summary>
        public ThrusterManager Thrusters { get; private set; }

        /// <summary>
        /// Management component that handles the targets and firing for all weapons on the ship.
        /// </summary>
        public WeaponManager Weapons { get; private set; }

        /// <summary>
        /// Management component that handles the "crew", AKA the entities that have to generate air, heat, food, and
        /// man the various parts of the ship.  Parts with crew in them (just that one will do!) gain access to
        /// resources.
        /// </summary>
        public CrewManager Crew { get; private set; }

        /// <summary>
        /// Management component that handles the rendering of the physical state of the ship.
        /// </summary>
        public ShipRenderer Renderer { get; private set; }

        /// <summary>
        /// Management component that encapsulates the Box2d aspect, handling the physical dynamics of the ship within
        /// the game world, including interactions with other ships and projectiles.
        /// </summary>
        public ShipPhysics Physics { get; private set; }

        /// <summary>
        /// Management component that encapsulates a series of commands that have been applied to this ship, so an AI
        /// can refer to them.
        /// </summary>
        public CommandManager Commands { get; private set; }

        /// <summary>
        /// Management component that handles the path-finding of crew members around the ship, including path discovery
        /// through regions of space and doors.
        /// </summary>
        public PathManager Paths { get; private set; }

        /// <summary>
        /// Management component that handles the various jobs that need to be performed, since certain parts can only
        /// be interacted with by certain entities.
        /// </summary>
        public JobManager Jobs { get; private set; }

        /// <summary>
        /// This part of the system holds a "blueprint" of what this ship is currently set up to become.  Clearing the
        /// design of the ship can assist with preparing to save a new set of blueprints, and generally making the
        /// bounds of the ship available to interact with for the user.
        /// </summary>
        public BlueprintPartsManager BlueprintParts { get; private set; }

        /// <summary>
        /// This part of the system holds a "blueprint" of what this ship is currently set up to become.  Clearing the
        /// design of the ship can assist with preparing to save a new set of blueprints, and generally making the doors
        /// available to interact with for the user.
        /// </summary>
        public BlueprintDoorsManager BlueprintDoors { get; private set; }

        /// <summary>
        /// This management system maintains the connectivity of blueprints, and is responsible for telling the user when
        /// they've failed to create a connection to an important ship component, or separated a node without a
        /// corresponding reactor.
        /// </summary>
        public BlueprintContiguityManager BlueprintContiguity { get; private set; }

        /// <summary>
        /// This component handles the rendering process associated with blueprint's graphical representation.
        /// </summary>
        public BlueprintRenderer BlueprintRenderer { get; private set; }

        /// <summary>
        /// Maintains the external walls of the blueprint design.
        /// </summary>
        public ExternalBlueprintWallsManager ExternalBlueprintWalls { get; private set; }

        /// <summary>
        /// This part of the system keeps track of what's been done with the ship's blueprints, so it can record a
        /// history.
        /// </summary>
        public BlueprintHistoryManager BlueprintHistory { get; private set; }

        /// <summary>
        /// This is an identifier for the player that owns this ship.  This is always the owner in a single-player game,
        /// and otherwise synchronized to the owning player's ID.  This allows it to determine which commands it can
        /// execute and which ones it must send as requests instead, in a multiplayer game.
        /// </summary>
        public OwnerID OwnerID { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// If there is both a root, and a messenger, this ship is owned if and only if both share the same IDs.
        /// </summary>
        public bool IsOwned
        {
            get
            {
                return (GameRoot == null || GameRoot.Messenger == null) ||
                    ((OwnerID)GameRoot.Messenger.UniqueID == OwnerID);
            }
        }

        /// <summary>
        /// Gets a reference to the typed <see cref="GameRoot"/> reference.
        /// </summary>
        public GameRoot GameRoot
        {
            get { return (Root as GameRoot); }
        }

        /// <summary>
        /// If true, this ship is significant to the data a given player should derive.  Returns false if the ship is
        /// not part of a game, or has no parts.
        /// </summary>
        public bool IsSignificant
        {
            get { return GameRoot != null && Parts.Count > 0; }
        }

        /// <summary>
        /// Returns true iff the ship rules mark this as a player ship.
        /// </summary>
        public bool IsPlayerShip
        {
            get { return Rules == ShipRules.Player; }
        }

        /// <summary>
        /// Returns the forward direction assuming that the forward part is actually facing forward.
        /// </summary>
        public Direction ForwardDirection
        {
            get
            {
                Part part = Parts.ForwardFacingPart;
                return part == null ? (Direction)(-(float)(Math.PI / 2)) : (part.Direction - (float)(Math.PI / 2));
            }
        }

        /// <summary>
        /// Wrapper around this node's position that takes shifting of the ship center based on sparse parts placement,
        /// and pivot it through the ship's center, not the block at 0, 0.
        /// </summary>
        public Vector2D Center
        {
            get { return Parts.WorldCenter; }
            set
            {
                Vector2D center = Parts.LocalCenter.Rotate((float)Rotation);
                Location = value - center;
            }
        }

        /// <summary>
        /// Gets the total cost of the ship's physically-constructed parts.
        /// </summary>
        public int TotalPhysicalCost
        {
            get { return Parts.TotalCost + Doors.TotalCost; }
        }

        /// <summary>
        /// Gets the total cost of the ship's desired blueprints.
        /// </summary>
        public int TotalBlueprintCost
        {
            get { return BlueprintParts.TotalCost + BlueprintDoors.TotalCost; }
        }

        /// <summary>
        /// Returns whether the physical parts, and doors, match the blueprint designs exactly.
        /// </summary>
        public bool PhysicalMatchesBlueprints
        {
            get { return Parts.MatchesBlueprints && Doors.MatchesBlueprints; }
        }

        /// <summary>
        /// Tells if this ship has a blueprint count that is greater than zero, and can therefore be saved as-is.
        /// </summary>
        public bool CanSaveBlueprints
        {
            get { return (BlueprintParts.Count > 0 && BlueprintParts.IsValid); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Allows code external to the constructor to hook into its completion and perform some final setup once the
        /// components are all hooked up to synchronize this node's state.  This otherwise can't be done because the
        /// constructor immediately creates these components.
        /// </summary>
        public event EventHandler<EventArgs> ComponentsCreated;

        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new ship with the given rules, name and owner, and attaches all of its components.
        /// </summary>
        /// <param name="rules">Rules that define the ship's behaviors.</param>
        /// <param name="shipName">Name of the ship.</param>
        /// <param name="ownerID">Identifier of the player that owns the ship.</param>
        /// <param name="playerIndex">Index of the player the ship belongs to.</param>
        public Ship(ShipRules rules, string shipName, OwnerID ownerID, int playerIndex)
            : base("Ship: " + shipName)
        {
            Rules = rules;
            OwnerID = ownerID;

            Name = "Ship: " + shipName;
            Components.Add(Metadata = new ShipMetadata(shipName, playerIndex));
            Components.Add(Parts = new PartsManager(this));
            Components.Add(Doors = new DoorsManager(this));
            Components.Add(ExternalWalls = new ExternalWallsManager(this));
            Components.Add(StructureContiguity = new StructureContiguityManager(this));
            Components.Add(PathContiguity = new PathContiguityManager(this));
            Components.Add(Thrusters = new ThrusterManager(this));
            Components.Add(Weapons = new WeaponManager());
            Components.Add(Crew = new CrewManager());
            Components.Add(Renderer = new ShipRenderer());
            Components.Add(Physics = new ShipPhysics(this));
            Components.Add(Commands = new CommandManager(this));
            Components.Add(Paths = new PathManager(this));
            Components.Add(Jobs = new JobManager());
            Components.Add(BlueprintParts = new BlueprintPartsManager(this));
            Components.Add(BlueprintDoors = new BlueprintDoorsManager(this));
            Components.Add(BlueprintContiguity = new BlueprintContiguityManager(this));
            Components.Add(BlueprintRenderer = new BlueprintRenderer());
            Components.Add(ExternalBlueprintWalls = new ExternalBlueprintWallsManager(this));
            Components.Add(BlueprintHistory = new BlueprintHistoryManager());

            // This is the best place to throw an event like this, as it's the last line of the constructor.
            if (ComponentsCreated != null) { ComponentsCreated(this, EventArgs.Empty); }
        }

        #region Data Protocol Constructors

        /// <summary>
        /// Creates a new ship with all behaviors scrambled, then reads from the given reader to initialize the state,
        /// and return the ship.
        /// </summary>
        /// <param name="reader">Reader to initialize this ship's state with.</param>
        public Ship(GenericSerialReader reader)
            :this(reader, null, 0, null)
        {
        }

        /// <summary>
        /// Creates a new ship with all behaviors scrambled, then reads from the given reader to initialize the state,
        /// and return the ship.  This variation is for reading ships with an owner ID, and including a mapping of ship
        /// IDs to instances, so those other ships can reference this ship during serial reading.
        /// </summary>
        /// <param name="reader">Reader to initialize this ship's state with.</param>
        /// <param name="defaultOwnerID">
        /// Optional 'default' owner ID, from which the ship will be created if there's no value in the data provided.
        /// </param>
        /// <param name="id">Each ship has an associated ID when read from a combat snapshot.</param>
        /// <param name="shipsById">
        /// Associates IDs to ships as they're created.  This data can be used by other readers to resolve serialized
        /// references to the ship when they're still being built.
        /// </param>
        public Ship(GenericSerialReader reader, int? defaultOwnerID, int id, IDictionary<int, Ship> shipsById)
            :this(ZennoVikApp.Rules.GetShipRules(reader.Read<String>("RulesID")), "",
                   defaultOwnerID == null ? reader.Read<OwnerID>("OwnerID") : reader.ReadOptional<OwnerID>("OwnerID", (OwnerID)defaultOwnerID.Value), 0)
        {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            // Register it in our dictionary (if we were given one) to take care of the cross-entity references.
            if (shipsById != null) { shipsById.Add(id, this); }

            Metadata.ReadFrom(reader.GetReaderAtPath("Metadata"));
            this.Parts.ReadFrom(reader.GetReaderAtPath("Parts"));
            this.Doors.ReadFrom(reader.GetReaderAtPath("Doors"));
            this.ExternalWalls.ReadFrom(reader.GetReaderAtPath("ExternalWalls"));
            this.StructureContiguity.ReadFrom(reader.GetReaderAtPath("StructureContiguity"));
            this.Thrusters.ReadFrom(reader.GetReaderAtPath("Thrusters"));
            this.Weapons.ReadFrom(reader.GetReaderAtPath("Weapons"));
            this.Crew.ReadFrom(reader.GetReaderAtPath("Crew"));
            this.Jobs.ReadFrom(reader.GetReaderAtPath("Jobs"));
            this.Physics.ReadFrom(reader.GetReaderAtPath("Physics"));
            this.Commands.ReadFrom(reader.GetReaderAtPath("Commands"));
            this.BlueprintParts.ReadFrom(reader.GetReaderAtPath("BlueprintParts"));
            this.BlueprintDoors.ReadFrom(reader.GetReaderAtPath("BlueprintDoors"));
            this.BlueprintHistory.ReadFrom(reader.GetReaderAtPath("BlueprintHistory"));
        }

        #endregion

        #endregion
        #region Public Methods

        /// <summary>
        /// Disposes of the ship's renderers.
        /// </summary>
        public void Dispose()
        {
            Renderer.Dispose();
            BlueprintRenderer.Dispose();
        }

        #region Saving And Loading
        
        /// <summary>
        /// Saves the blueprint's block data to the given object text node, in a human-readable format.
        /// </summary>
        /// <param name="node"></param>
        public void SaveBlueprints(INode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }

            if (!CanSaveBlueprints) { throw new InvalidOperationException("Cannot save a ship with invalid blueprints."); }

            // First, save the plan data of all blueprints.
            {
                App.ObjectTextSerializer.Write(node, "Parts", BlueprintParts.GetSaveData());
                App.ObjectTextSerializer.Write(node, "Doors", BlueprintDoors.GetSaveData());

                node.Format(Formatters.HumanReadable);
            }
        }

        /// <summary>
        /// Saves the blueprints for this ship, embedded into a renderer capture of what it currently looks like.  Can
        /// always be re-opened to make a copy of the ship in another place.
        /// </summary>
        /// <param name="filepath"></param>
        public void SaveBlueprintsAs(String filepath)
        {
            if (filepath == null) { throw new ArgumentNullException("filepath"); }

            if (!CanSaveBlueprints) { throw new InvalidOperationException("Cannot save a ship with invalid blueprints."); }

            // First, have the renderer render a screenshot of it.
            RenderTarget target = App.Renderer.CreateRenderTarget(new IntVector2D(512, 512));
            BlueprintRenderer.CaptureScreenShot(target);
            Bitmap bmp = target.ToBitmap(true);
            target.Dispose();

            // Now grab the blueprints, and save it into a string-based object text...
            ObjectTextFile objectText = new ObjectTextFile();
            SaveBlueprints(objectText);

            // Finally, save the entire thing out.
            using (BitmapStream stream = new BitmapStream(bmp, true, 1, 1, 1, 0))
            {
                using (GZipStream gzStream = new GZipStream(stream, CompressionMode.Compress, true))
                using (TextWriter textWriter = new StreamWriter(gzStream))
                {
                    objectText.WriteTo(textWriter);
                }
            }
            
            // Now ensure there's a permanent on-disk copy of the bitmap with the design embedded into it.
            bmp.Save(filepath);
            bmp.Dispose();

            // If owned, request a name change.
            if (IsOwned)
            {
                string shipName = GetNameFromFilename(filepath);
                ((BaseRpcValue<string>)Metadata.ShipName).RequestChange(shipName);
                Name = "Ship: " + shipName;
            }
        }

        #endregion
        #region Querying Players

        /// <summary>
        /// Returns whether this ship is selectable by the given player.  Ships without a player index are never
        /// selectable; a player index of -1 may select any player's ship.
        /// </summary>
        public bool IsSelectableBy(int playerIndex)
        {
            return ((int)Metadata.PlayerIndex >= 0 &&
                    (playerIndex == -1 || playerIndex == (int)Metadata.PlayerIndex));
        }

        /// <summary>
        /// Returns whether this ship is considered an enemy with another ship.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool IsEnemiesWith(Ship ship)
        {
            return (GameRoot.ArePlayersEnemies((int)Metadata.PlayerIndex, (int)ship.Metadata.PlayerIndex));
        }
        #endregion

        /// <summary>
        /// Writes this object's state to the given writer.
        /// </summary>
        /// <param name="writer">
        /// Writer to write serial data to.
        /// </param>
        /// <param name="progressTracker">
        /// Object used to track the progress of serial operations.
        /// </param>
        /// <remarks>
        /// All serialization-related members are included in serialization.
        /// </remarks>
        public void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            // The rules don't set themselves, they must be created at construction to do anything other than default.
            writer.Write("RulesID", Rules.ID);

            writer.Write("OwnerID", OwnerID);

            Metadata.WriteTo(writer.GetWriterAtPath("Metadata"));
            Parts.WriteTo(writer.GetWriterAtPath("Parts"));
            Doors.WriteTo(writer.GetWriterAtPath("Doors"));
            ExternalWalls.WriteTo(writer.GetWriterAtPath("ExternalWalls"));
            StructureContiguity.WriteTo(writer.GetWriterAtPath("StructureContiguity"));
            Thrusters.WriteTo(writer.GetWriterAtPath("Thrusters"));
            Weapons.WriteTo(writer.GetWriterAtPath("Weapons"));
            Crew.WriteTo(writer.GetWriterAtPath("Crew"));
            Jobs.WriteTo(writer.GetWriterAtPath("Jobs"));
            Physics.WriteTo(writer.GetWriterAtPath("Physics"));
            Commands.WriteTo(writer.GetWriterAtPath("Commands"));
            BlueprintParts.WriteTo(writer.GetWriterAtPath("BlueprintParts"));
            BlueprintDoors.WriteTo(writer.GetWriterAtPath("BlueprintDoors"));
            BlueprintHistory.WriteTo(writer.GetWriterAtPath("BlueprintHistory"));
        }
        #region Matching Functionality

        /// <summary>
        /// Synchronizes all physical ship blocks (parts) and doors with the existing set of blueprints.
        /// </summary>
        public void MatchPhysicalToBlueprints(bool localOnly = false)
        {
            Parts.MatchToBlueprints(localOnly);
            Doors.MatchToBlueprints(localOnly);
        }

        /// <summary>
        /// Synchronizes all blueprint block data with the existing set of physically-constructed ship parts and doors.
        /// </summary>
        /// <param name="undoable">
        /// If true, then the history of the ship will record the change, and the change itself will be performed via an
        /// undoable diff command.  This should only be done if the match actually revokes work that was done on the
        /// ship.
        /// </param>
        public void MatchBlueprintsToPhysical(bool undoable, bool localOnly = false)
        {
            this.BlueprintParts.MatchToPhysical(undoable, localOnly);
            this.BlueprintDoors.MatchToPhysical(undoable, localOnly);
        }

        #endregion
        #endregion
        #region Public Static Methods

        /// <summary>
        /// Creates a ship that is a full clone of the given pre-existing ship blueprints, owned by the given owner
        /// identifier.  This can happen in side-by-side windows for the player to test their ships, or to make ships of
        /// their own.
        /// </summary>
        /// <param name="prototype"></param>
        /// <param name="ownerID"></param>
        /// <param name="playerIndex"></param>
        /// <param name="blueprintsOnly"></param>
        /// <returns></returns>
        public static Ship CloneFromBlueprints(Ship prototype, OwnerID ownerID, int playerIndex, bool blueprintsOnly)
        {
            if (prototype == null) { throw new ArgumentNullException("prototype"); }
            Ship ret = new Ship(prototype.Rules, (string)prototype.Metadata.ShipName, ownerID, playerIndex);
            
            foreach (BlueprintPart bpp in prototype.BlueprintParts)
            {
                ret.BlueprintParts.CreateBlueprintPart(bpp.Rules, bpp.Location, bpp.Rotation, false, true, true);
            }

            foreach (DoorLocation dl in prototype.BlueprintDoors)
            {
                ret.BlueprintDoors.AddBlueprintDoor(dl, false, true, true);
            }

            return ret;
        }

        /// <summary>
        /// Performs a clone on the given ship, but creates a clone of it as though it was new (doesn't bring across
        /// physical state, or blueprints).
        /// </summary>
        /// <param name="cloneFrom"></param>
        /// <returns></returns>
        public static Ship CloneEmptyFrom(Ship cloneFrom)
        {
            return new Ship(cloneFrom.Rules, (string)cloneFrom.Metadata.ShipName, cloneFrom.OwnerID, (int)cloneFrom.Metadata.PlayerIndex)
            {
                Location = cloneFrom.Location,
                Rotation = cloneFrom.Rotation,
                Thrusters = { AutoFullThrust = cloneFrom.Thrusters.AutoFullThrust },
            };
        }

        /// <summary>
        /// Loads the given bitmap, and state from that bitmap.
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="shipName"></param>
        /// <param name="ownerID"></param>
        /// <param name="playerIndex"></param>
        /// <param name="bmp"></param>
        /// <param name="blueprintsOnly"></param>
        /// <returns></returns>
        public static Ship Load(ShipRules rules, string shipName, OwnerID ownerID, int playerIndex, Bitmap bmp, bool blueprintsOnly)
        {
            Ship ret = new Ship(rules, shipName, ownerID, playerIndex);

            // Now find the data.
            using (BitmapStream stream = new BitmapStream(bmp, false, 1, 1, 1, 0))
            {
                using (GZipStream gzStream = new GZipStream(stream, CompressionMode.Decompress, true))
                {
                    byte[] buffer = new byte[1024];
                    MemoryStream memoryStream = new MemoryStream();
                    int length;
                    // Copy the decompressed data over and save it as a non-streaming memory stream.
                    while ((length = gzStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memoryStream.Write(buffer, 0, length);
                    }
                    memoryStream.Position = 0;

                    ObjectTextFile objectText = new ObjectTextFile(memoryStream);

                    // Read the block save data.
                    PartSaveData[] partSaveData =
                        App.ObjectTextSerializer.Read<PartSaveData[]>(objectText, "Parts");

                    Array.Sort(partSaveData, (psd1, psd2) => psd1.Location.CompareTo(psd2.Location));
                    ret.BlueprintParts.LoadSaveData(partSaveData, false, !blueprintsOnly);

                    // If there's Doors data...
                    if (objectText.Contains("Doors"))
                    {
                        // Load those too.
                        DoorLocation[] saveDataArray =
                            App.ObjectTextSerializer.Read<DoorLocation[]>(objectText, "Doors");
                        Array.Sort(saveDataArray, (d1, d2) => d1.CompareTo(d2));
                        ret.BlueprintDoors.LoadSaveData(saveDataArray, false, !blueprintsOnly);
                    }
                }
            }

            // Return the complete and built designs, which are ready to use.
            return ret;
        }

        /// <summary>
        /// Loads the bitmap at the given path, and state from that bitmap.
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="ownerID"></param>
        /// <param name="playerIndex"></param>
        /// <param name="filepath"></param>
        /// <param name="blueprintsOnly"></param>
        /// <returns></returns>
        public static Ship Load(ShipRules rules, OwnerID ownerID, int playerIndex, string filepath, bool blueprintsOnly)
        {
            using (Bitmap bmp = new Bitmap(filepath))
            {
                // The ship is named after the file it was loaded from.
                string shipName = GetNameFromFilename(filepath);
                return Load(rules, shipName, ownerID, playerIndex, bmp, blueprintsOnly);
            }
        }

        /// <summary>
        /// Loads the saved ship image at the given path as a preview scaled to the given size.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap LoadIcon(string filename, int width, int height)
        {
            Bitmap ret = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            using (Bitmap bmp = new Bitmap(filename))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(ret))
            {
                g.DrawImage(bmp, 0, 0, width, height);
            }

            return ret;
        }
        #region Coordinate Stuff

        /// <summary>
        /// Converts a vector in ship-relative location back into the ship-specific cell in which it resides.  The
        /// location is offset before truncation so that negative coordinates round down as well.
        /// </summary>
        /// <param name="loc"></param>
        /// <returns></returns>
        public static IntVector2D GetCellFromShipLoc(Vector2D loc)
        {
            loc.X += 10000f;
            loc.Y += 10000f;

            IntVector2D ret = (IntVector2D)loc;
            ret.X -= 10000;
            ret.Y -= 10000;
            return ret;
        }

        #region String Entity Hells

        /// <summary>
        /// If you pass a filename with multiple extensions, "Name.pb.pb", this will trim off all extensions it can find
        /// and return just "Name".  Note that this means one should never pass a filepath which contains '.' anywhere
        /// outside of in the file extension.
        /// </summary>
        /// <param name="filename">
        /// A filepath with perhaps multiple extensions at the end of it.
        /// </param>
        /// <returns>
        /// The filename without any extensions.
        /// </returns>
        public static String GetNameFromFilename(String filename)
        {
            String fileName = Path.GetFileNameWithoutExtension(filename);
            while (fileName != filename)
            {
                filename = fileName;
                fileName = Path.GetFileNameWithoutExtension(filename);
            }
            return fileName;
        }

        #endregion
        #endregion
        #endregion
    }
}
