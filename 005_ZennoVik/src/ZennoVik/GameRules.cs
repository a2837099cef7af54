/*
 * Declares the game's configuration as plain data classes nested under GameRules: player slots
 * hold spawn points, and separate classes hold the overlay, circle-button and blueprint-GUI
 * visuals. None of these classes has methods; the Halfling reflective serializer and portable
 * hasher act on them through the attributes on each field. Fields marked PortableHash are fed to
 * the hash. Sprites, colors, text settings and BlueprintTransitionDuration are serialized but not
 * hashed. Each class has an ObjectSaver field that carries neither Serial nor PortableHash.
 */
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Game.Overlays;
using System.Drawing;
using ZennoVik.Game.Cameras;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game
{
    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    class GameRules
    {
        /// <summary>
        /// Only marked ObjectSaver, so this field is neither serialized nor hashed like the data
        /// fields below.
        /// </summary>
        [ObjectSaver]
        public IObjectSaver Saver;

        /// <summary>
        /// Both rates are floats in updates per second and both are hashed, so changing either
        /// changes the hashed input.
        /// </summary>
        [PortableHash]
        [Serial]
        public float PhysicsUpdatesPerSecond;

        [PortableHash]
        [Serial]
        public float NetworkUpdatesPerSecond;

        /// <summary>
        /// Serialized but left out of the hash, like every sprite in these classes.
        /// </summary>
        [Serial]
        public ISprite Background;

        [PortableHash]
        [Serial]
        public GridRules Grid;

        [PortableHash]
        [Serial]
        public CameraRules Camera;

        /// <summary>
        /// Each slot's SpawnPoints array is also marked PortableHash, so every spawn Location and
        /// Rotation reaches the GameRules hash through this field.
        /// </summary>
        [PortableHash]
        [Serial]
        public PlayerSlotRules[] PlayerSlots;

        [PortableHash]
        [Serial]
        public OverlayRules Overlays;

        [PortableHash]
        [Serial]
        public CircleButtonRules CircleButtons;

        [PortableHash]
        [Serial]
        public BlueprintGuiRules Blueprints;

        /// <summary>
        /// Unlike the other data fields of GameRules apart from Background, this Time is serialized
        /// only and never hashed.
        /// </summary>
        [Serial]
        public Time BlueprintTransitionDuration;
    }

    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    class PlayerSlotRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [PortableHash]
        [Serial]
        public SpawnPointRules[] SpawnPoints;
    }

    [ReflectiveSerializable(Explicit = true)]
    [ReflectivePortableHashable]
    class SpawnPointRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [PortableHash]
        [Serial]
        public Vector2D Location;

        [PortableHash]
        [Serial]
        public Direction Rotation;
    }

    /// <summary>
    /// GameRules hashes this object as a field, yet none of its own fields carry PortableHash;
    /// CircleButtonRules and BlueprintGuiRules are built the same way.
    /// </summary>
    [ReflectivePortableHashable]
    [ReflectiveSerializable(Explicit = true)]
    class OverlayRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public ISprite SelectionOutlineSprite;

        [Serial]
        public ISprite SelectionFillSprite;

        [Serial]
        public ISprite TentativeShipCircleSprite;

        [Serial]
        public ISprite SelectedShipCircleSprite;
        
        [Serial]
        public ISprite TentativeUncontrollableShipCircleSprite;

        [Serial]
        public ISprite SelectedUncontrollableShipCircleSprite;

        [Serial]
        public ISprite TentativeAttackCommandCircleSprite;

        [Serial]
        public NineSlice TentativePartTargetRectangle;

        [Serial]
        public int ShipNameTextSize;

        [Serial]
        public FontStyle ShipNameTextStyle;

        [Serial]
        public Color ShipNameTextColor;
    }

    [ReflectivePortableHashable]
    [ReflectiveSerializable(Explicit = true)]
    class CircleButtonRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public ISprite StateNoneSprite;
        
        [Serial]
        public ISprite StateOverSprite;
        
        [Serial]
        public ISprite StateDownSprite;

        [Serial]
        public Color TextColor;
    }

    [ReflectivePortableHashable]
    [ReflectiveSerializable(Explicit = true)]
    class BlueprintGuiRules
    {
        [ObjectSaver]
        public IObjectSaver Saver;

        [Serial]
        public ISprite BlueprintsToolIcon;

        [Serial]
        public Color AutoDoorFadeColorValid;
        
        [Serial]
        public Color AutoDoorFadeColorInvalid;

        [Serial]
        public ISprite RemovePartSprite;

        [Serial]
        public ISprite RemoveDoorSprite;

        [Serial]
        public Color RemovePartColor;

        [Serial]
        public Color RemovePartLineColor;

        [Serial]
        public ISprite ProhibitedZoneSprite;
    }
}
