using ZennoVik.Game.Backgrounds;
using ZennoVik.Game.Cameras;
using ZennoVik.Game.Effects;
using ZennoVik.Game.Tutorials;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Timing;
using Halfling.Windows;

namespace ZennoVik.Game
{
	/// <summary>
	/// Holds all rules related to gameplay.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class GameRules
	{
		[Serial] public float PhysicsUpdatesPerSecond;
		[Serial] public Time ClockScaleIncreaseDuration;
		[Serial] public Time ClockScaleDecreaseDuration;
		[Serial] public BackgroundRules Backgrounds;
		[Serial] public MultiEffectRules AtmosphericEffects;
		[Serial] public GridRules Grid;
		[Serial] public CameraRules Camera;
		[Serial] public PlayerSlotRules[] PlayerSlots;
		[Serial] public OverlayRules Overlays;
		[Serial] public CircleButtonRules CircleButtons;
		[Serial] public GameGuiRules GameGui;
		[Serial] public TutorialRules Tutorials;
	}

	/// <summary>
	/// Describes initial properties of players slots that can be part of a game.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class PlayerSlotRules
	{
		/// <summary>
		/// The places in the world this player's ships can spawn to, ordered by preference.
		/// </summary>
		[Serial] public SpawnPointRules[] SpawnPoints;
	}

	/// <summary>
	/// Describes a possible location for a ship to spawn in.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class SpawnPointRules
	{
		[Serial] public Vector2D Location;
		[Serial] public Direction Rotation;
	}

	/// <summary>
	/// Describes visibility and behavior of various overlays that are drawn or encapsulate
	/// certain gameplay actions.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class OverlayRules
	{
		/// <summary>
		/// Bottom shapes for rendering halos around selected ships.
		/// </summary>
		[Serial] public ISprite SelectionOutlineSprite;
		[Serial] public ISprite SelectionFillSprite;

		/// <summary>
		/// Bottom shapes for rendering halos around focused ships.
		/// </summary>
		[Serial] public ISprite FocusOutlineSprite;
		[Serial] public ISprite FocusFillSprite;

		/// <summary>
		/// Top shapes drawn for specific attack-cursor related circles.
		/// </summary>
		[Serial] public CircleRenderer TentativeShipCircle;
		[Serial] public CircleRenderer SelectedShipCircle;
		[Serial] public CircleRenderer FocusShipCircle;
		[Serial] public CircleRenderer TentativeUncontrollableShipCircle;
		[Serial] public CircleRenderer SelectedUncontrollableShipCircle;
		[Serial] public CircleRenderer TentativeAttackCommandCircle;

		/// <summary>
		/// The cursor shown when the player goes into focus mode.
		/// </summary>
		[Serial] public Cursor FocusModeCursor;

		[Serial] public Time BlueprintTransitionDuration;
		[Serial] public Time BackgroundTransitionDuration;
		[Serial] public Time GridTransitionDuration;
		[Serial] public Color ShipGridLiveModeColor;
		[Serial] public Color ShipGridBlueprintModeColor;
		[Serial] public Color ShipDarkenColor;
	}

	/// <summary>
	/// Describes various GUI's and audio cues that are display during gameplay.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class GameGuiRules
	{
		[Serial] public ISoundEffect ShipSelectSound;
		[Serial] public ISoundEffect ShipFocusSound;
		[Serial] public ISoundEffect MoneyTickUpSound;
		[Serial] public ISoundEffect MoneyTickDownSound;
		[Serial] public ShipIndicatorRules ShipIndicators;
		[Serial] public BuildGuiRules Build;
		[Serial] public RepairGuiRules Repairs;
		[Serial] public CrewGuiRules Crew;
		[Serial] public Shader DisabledIconShader;
		[Serial] public Shader PulsingIconShader;
		[Serial] public Shader DisabledPartIconShader;
		[Serial] public ISprite HealthBarBlockSprite;
		[Serial] public float HealthBarHPPerBlock;
	}
	
	/// <summary>
	/// Describes the various indicators that show up on the edge of the screen when ships are
	/// located off-screen.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class ShipIndicatorRules
	{
		[Serial] public float ArrowDistFromEdge;
		[Serial] public ISprite OwnedArrowSprite;
		[Serial] public ISprite FriendlyArrowSprite;
		[Serial] public ISprite EnemyArrowSprite;

		[Serial] public float GhostDistFromEdge;
		[Serial] public float GhostSize;
		[Serial] public Color OwnedGhostColor;
		[Serial] public Color FriendlyGhostColor;
		[Serial] public Color EnemyGhostColor;
		[Serial] public float NormalGhostAlpha;
		[Serial] public float HighlightedGhostAlpha;
		[Serial] public float PressedGhostAlpha;

		[Serial] public Color OwnedDistanceColor;
		[Serial] public Color FriendlyDistanceColor;
		[Serial] public Color EnemyDistanceColor;
	}

	/// <summary>
	/// Describes the various indicators, cursors, and audio cues that are display during the
	/// ship building portion of the game.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class BuildGuiRules
	{
		[Serial] public ISprite EditShipToolIcon;
		[Serial] public ISprite EditBlueprintsToolIcon;
		[Serial] public ISoundEffect ErrorSound;
		[Serial] public int ErrorFlashCount;
		[Serial] public Time ErrorFlashInterval;

		[Serial] public Color AutoDoorValidColor;
		[Serial] public Color AutoDoorInvalidColor;
		[Serial] public Color AutoDoorInvalidCursorColor;

		[Serial] public Color LegalDoorLocationColor1;
		[Serial] public Color LegalDoorLocationColor2;
		[Serial] public Time LegalDoorLocationInterval;

		[Serial] public ISprite RemovePartSprite;
		[Serial] public ISprite GrabPartSprite;
		[Serial] public Color RemovePartColor;
		[Serial] public Color RemovePartLineColor;
		[Serial] public Color GrabPartColor;
		[Serial] public Color GrabPartLineColor;
		[Serial] public Cursor GrabPartCursor;
		[Serial] public Cursor RemovePartCursor;

		[Serial] public ISprite ProhibitedZoneSprite;
		[Serial] public ISprite TrashcanSprite;
		[Serial] public ISoundEffect BuildSound;
		[Serial] public ISoundEffect MakeItSoSound;
		[Serial] public ISoundEffect BlueprintAddSound;
		[Serial] public ISoundEffect BlueprintDeleteSound;

		[Serial] public ISprite CrewStatSprite;
		[Serial] public ISprite PowerStatSprite;
		[Serial] public ISprite StatBlockSprite;
	}

	/// <summary>
	/// Describes the various indicators, cursors, and audio cues that are display during the
	/// ship repair portion of the game.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class RepairGuiRules
	{
		[Serial] public ISprite ToolIcon;
		[Serial] public Cursor Cursor;
		[Serial] public Color PartBorderColor;
		[Serial] public Color PartFillColor;
		[Serial] public ISoundEffect RepairSound;
		[Serial] public ISoundEffect RepairAllSound;
	}

	/// <summary>
	/// Describes the various indicators, cursors, and audio cues that are display during the
	/// ship crew assignment portion of the game.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	class CrewGuiRules
	{
		[Serial] public ISprite ToolIcon;
		[Serial] public ISprite AddCrewIcon;
		[Serial] public ISprite MaxCrewIcon;
		[Serial] public ISprite RemoveCrewIcon;
	}
}
