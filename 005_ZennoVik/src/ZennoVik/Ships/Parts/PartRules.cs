using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Serialization;
using ZennoVik.Game.Effects;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// The rules of one kind of ship part, read from the parts list of <see cref="ShipRules"/>: its size and rects,
	/// cost and health, walls, doors and prohibited zones, crew, editor appearance and the components it is made of.
	/// </summary>
	/// <remarks>
	/// Rules space has its origin at the top-left corner of the unrotated part. A part placed on a ship at a location
	/// with a rotation (quarter turns to the right) covers <see cref="GetRect"/>: the location is the top-left cell of
	/// the rotated rect, and the part turns about the center of that rect.
	/// </remarks>
	[ReflectiveSerializable(Explicit = true)]
	internal class PartRules : IAfterReflectiveDeserialize
	{
		#region Fields

		private const float QuarterTurn = (float)(Math.PI / 2);

		[Serial]
		public string Name;

		[Serial(Optional = true)]
		public string IconName;

		[Serial]
		public string IDString;

		[Serial(Optional = true)]
		public string[] OtherIDs;

		[Serial(Optional = true)]
		public string Description;

		[Serial]
		public int Cost;

		[Serial(Optional = true)]
		public float FractionalSaleRefund = 1f;

		[Serial(Optional = true)]
		public float FractionalCostToRepair = 1f;

		[Serial]
		public int MaxHealth;

		[Serial(Optional = true)]
		public HealthType HealthType = HealthType.Structural;

		[Serial]
		public float Density;

		[Serial(Optional = true)]
		public float PenetrationResistance;

		/// <summary>Size of the unrotated part in cells.</summary>
		[Serial]
		public IntVector2D Size;

		/// <summary>The cells that have mass and collide, in rules space; the whole part when absent.</summary>
		[Serial(Optional = true)]
		public IntRect? PhysicalRect;

		/// <summary>The cells that select the part with the mouse, in rules space; the whole part when absent.</summary>
		[Serial(Optional = true)]
		public IntRect? SelectionRect;

		[Serial(Optional = true)]
		public bool IsRotateable = true;

		/// <summary>Whether the part has walls against every neighbour (crew pass only through doors).</summary>
		[Serial(Optional = true)]
		public bool IsWalled;

		/// <summary>Whether the part is outside the hull (armor, thrusters ...).</summary>
		[Serial(Optional = true)]
		public bool IsExternal;

		/// <summary>Whether a door is added automatically between this part and a new neighbour.</summary>
		[Serial(Optional = true)]
		public bool AutoAddDoor;

		[Serial(Optional = true)]
		public bool IsBuildable = true;

		/// <summary>Whether this part marks the front of the ship.</summary>
		[Serial(Optional = true)]
		public bool IsShipForward;

		/// <summary>Whether this part is where the ship's contiguity search starts.</summary>
		[Serial(Optional = true)]
		public bool IsContiguityOrigin;

		/// <summary>Sides of the unrotated part on which external walls are drawn.</summary>
		[Serial(Optional = true)]
		public AdjacencyFlags ExternalWalls;

		/// <summary>Sides of the unrotated part through which it connects to neighbours.</summary>
		[Serial(Optional = true)]
		public AdjacencyFlags ValidAdjacency = AdjacencyFlags.Sides;

		/// <summary>
		/// Cells just outside the unrotated part (rules space) where a door may join it; doors are allowed all along
		/// its border when absent.
		/// </summary>
		[Serial(Optional = true)]
		public IntVector2D[] DoorLocations;

		/// <summary>Depth in cells of the zone beside each side of the unrotated part where no other part may be.</summary>
		[Serial(Optional = true)]
		public int ProhibitLeft, ProhibitRight, ProhibitAbove, ProhibitBelow;

		[Serial(Optional = true)]
		public PartCategory[] TypeCategories = new PartCategory[0];

		[Serial(Optional = true)]
		public int CrewCapacity;

		/// <summary>Power the part supplies to the ship, and power it needs to operate (the build interface's power bar).</summary>
		[Serial(Optional = true)]
		public float PowerSupplied, PowerNeeded;

		/// <summary>Where crew stand while operating the part, in rules space.</summary>
		[Serial(Optional = true)]
		public Vector2D[] CrewDestinations;

		/// <summary>Where hired crew appear, in rules space.</summary>
		[Serial(Optional = true)]
		public Vector2D[] CrewSpawnLocations = new Vector2D[0];

		/// <summary>Crew walking speed factor on this part; 0 means crew cannot walk over it.</summary>
		[Serial(Optional = true)]
		public float CrewSpeedFactor = 1f;

		/// <summary>Crew walking speed factor on this part when it is full of crew.</summary>
		[Serial(Optional = true)]
		public float CrewCongestedSpeedFactor = 0.5f;

		[Serial(Optional = true)]
		public string EditorGroup;

		[Serial(Optional = true)]
		public ViKey? EditorHotkey;

		[Serial(Optional = true)]
		public ISprite EditorIcon;

		[Serial(Optional = true)]
		public AtlasSprite BlueprintSprite;

		[Serial(Optional = true)]
		public BlueprintPartBlendSpriteRules BlueprintBlendSprites;

		[Serial(Optional = true)]
		public MultiEffectRules DestroyedEffects;

		/// <summary>The components of the part, by ID.</summary>
		[Serial(Optional = true)]
		public Dictionary<string, PartComponentRules> Components = new Dictionary<string, PartComponentRules>();

		/// <summary>The ship rules that list this part (set by <see cref="ShipRules"/> after loading).</summary>
		public ShipRules ShipRules;

		#endregion

		#region Properties

		public int SaleRefund => (int)(Cost * FractionalSaleRefund);

		/// <summary>Whether any component draws something besides the blueprint sprite in blueprint mode.</summary>
		public bool HasSpecialBlueprints => Components.Values.Any(c => c.HasSpecialBlueprints);

		#endregion

		#region IAfterReflectiveDeserialize

		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
		{
			if (Components == null) Components = new Dictionary<string, PartComponentRules>();
			foreach (var kv in Components) kv.Value.ID = kv.Key;
			if (TypeCategories == null) TypeCategories = new PartCategory[0];
			if (CrewSpawnLocations == null) CrewSpawnLocations = new Vector2D[0];
		}

		#endregion

		#region Identity & Text

		public bool MatchesID(string id)
		{
			return id == IDString || (OtherIDs != null && OtherIDs.Contains(id));
		}

		public string GetTooltipText()
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Format("<b>{0}</b>", StringTools.EscapeForXml(Name)));
			sb.Append(string.Format("<green>{0}</green>", Cost.ToMoneyString()));
			if (CrewCapacity > 0)
			{
				sb.Append(string.Format("\nCrew: {0}", CrewCapacity));
			}
			if (!string.IsNullOrEmpty(Description))
			{
				sb.Append(string.Format("\n\n{0}", Description));
			}
			if (EditorHotkey.HasValue)
			{
				sb.Append(string.Format("\n\nHotkey: {0}", EditorHotkey));
			}
			return sb.ToString();
		}

		public override string ToString()
		{
			return IDString;
		}

		#endregion

		#region Geometry

		/// <summary>Size of the part after the rotation.</summary>
		public IntVector2D GetSize(int rot)
		{
			return (rot & 1) == 0 ? Size : new IntVector2D(Size.Y, Size.X);
		}

		public IntVector2D GetPhysicalSize(int rot)
		{
			IntRect r = PhysicalRect ?? new IntRect(IntVector2D.Zero, Size);
			return (rot & 1) == 0 ? new IntVector2D(r.Width, r.Height) : new IntVector2D(r.Height, r.Width);
		}

		public IntVector2D GetSelectionSize(int rot)
		{
			IntRect r = SelectionRect ?? new IntRect(IntVector2D.Zero, Size);
			return (rot & 1) == 0 ? new IntVector2D(r.Width, r.Height) : new IntVector2D(r.Height, r.Width);
		}

		/// <summary>The cells the part covers on a ship.</summary>
		public IntRect GetRect(IntVector2D loc, int rot)
		{
			return new IntRect(loc, GetSize(rot));
		}

		public IntRect GetPhysicalRect(IntVector2D loc, int rot)
		{
			return PhysicalRect.HasValue ? RulesRectToShip(PhysicalRect.Value, loc, rot) : GetRect(loc, rot);
		}

		public IntRect GetSelectionRect(IntVector2D loc, int rot)
		{
			return SelectionRect.HasValue ? RulesRectToShip(SelectionRect.Value, loc, rot) : GetRect(loc, rot);
		}

		/// <summary>Offset of the physical rect from the part's location.</summary>
		public IntVector2D GetPhysicalLocationOffset(int rot)
		{
			return GetPhysicalRect(IntVector2D.Zero, rot).Location;
		}

		/// <summary>
		/// Offset from a part's location to the location saved in ship files: the top-left of the unrotated part
		/// turned about the same center, so that saved locations do not depend on the rotation.
		/// </summary>
		public IntVector2D GetSaveLocationOffset(int rot)
		{
			IntVector2D rotated = GetSize(rot);
			return new IntVector2D((rotated.X - Size.X) / 2, (rotated.Y - Size.Y) / 2);
		}

		/// <summary>Sides through which a part with the rotation connects to its neighbours.</summary>
		public AdjacencyFlags GetValidAdjacency(int rot)
		{
			return ValidAdjacency.Rotate(rot);
		}

		/// <summary>
		/// Whether the wall between this part and a part of the given kind stands (crew cannot pass without a door).
		/// </summary>
		public bool IsWalledAgainst(PartRules other)
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
			return IsWalled || other.IsWalled || IsExternal != other.IsExternal;
		}

		#endregion

		#region Prohibited Zones

		public IntRect GetProhibitedRectLeft(IntVector2D loc, int rot)
		{
			return RulesRectToShip(new IntRect(-ProhibitLeft, 0, ProhibitLeft, Size.Y), loc, rot);
		}

		public IntRect GetProhibitedRectRight(IntVector2D loc, int rot)
		{
			return RulesRectToShip(new IntRect(Size.X, 0, ProhibitRight, Size.Y), loc, rot);
		}

		public IntRect GetProhibitedRectAbove(IntVector2D loc, int rot)
		{
			return RulesRectToShip(new IntRect(0, -ProhibitAbove, Size.X, ProhibitAbove), loc, rot);
		}

		public IntRect GetProhibitedRectBelow(IntVector2D loc, int rot)
		{
			return RulesRectToShip(new IntRect(0, Size.Y, Size.X, ProhibitBelow), loc, rot);
		}

		/// <summary>The cells beside the part where no other part may be.</summary>
		public IEnumerable<IntVector2D> GetProhibitedCells(IntVector2D loc, int rot)
		{
			foreach (var rect in new[]
			{
				GetProhibitedRectLeft(loc, rot), GetProhibitedRectRight(loc, rot),
				GetProhibitedRectAbove(loc, rot), GetProhibitedRectBelow(loc, rot),
			})
			{
				for (int y = rect.Top; y < rect.Bottom; y++)
				{
					for (int x = rect.Left; x < rect.Right; x++)
					{
						yield return new IntVector2D(x, y);
					}
				}
			}
		}

		#endregion

		#region Doors

		/// <summary>
		/// Whether a part of this kind at the location and rotation allows a door on its border next to the given cell
		/// (a cell just outside the part).
		/// </summary>
		public bool AllowsDoorAt(IntVector2D cell, IntVector2D loc, int rot)
		{
			IntRect rect = GetRect(loc, rot);
			bool beside = (cell.X == rect.Left - 1 || cell.X == rect.Right) && cell.Y >= rect.Top && cell.Y < rect.Bottom
				|| (cell.Y == rect.Top - 1 || cell.Y == rect.Bottom) && cell.X >= rect.Left && cell.X < rect.Right;
			if (!beside) return false;
			if (DoorLocations == null) return true;
			IntVector2D rulesCell = ShipCellToRules(cell, loc, rot);
			return DoorLocations.Contains(rulesCell);
		}

		/// <summary>
		/// Whether a door may stand at the location between two parts (either may be null for empty space).
		/// Both sides need a part, and each part must allow the door on its border.
		/// </summary>
		public static bool AllowsDoorBetween(DoorLocation doorLoc,
			PartRules rules1, IntVector2D loc1, int rot1,
			PartRules rules2, IntVector2D loc2, int rot2)
		{
			if (rules1 == null || rules2 == null) return false;
			return rules1.AllowsDoorAt(doorLoc.OppositeCell, loc1, rot1) && rules2.AllowsDoorAt(doorLoc.Cell, loc2, rot2);
		}

		#endregion

		#region Sprites & Drawing

		/// <summary>The sprites the components draw on a ship render layer (for building that layer's atlas).</summary>
		public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
		{
			return Components.Values.SelectMany(c => c.GetAtlasSprites(layerName));
		}

		/// <summary>The sprites of the part's blueprint (for building the blueprints atlas).</summary>
		public IEnumerable<AtlasSprite> GetBlueprintsAtlasSprites()
		{
			if (BlueprintSprite != null) yield return BlueprintSprite;
			if (BlueprintBlendSprites != null)
			{
				foreach (var s in BlueprintBlendSprites.GetAtlasSprites()) yield return s;
			}
		}

		/// <summary>
		/// Draws the blueprint of a part whose rotated rect has the given top-left, with the ship's rotation.
		/// </summary>
		public void DrawBlueprint(Vector2D topLeft, Direction shipRotation, int rot, bool drawSpecialBlueprints)
		{
			DrawBlueprint(topLeft, (float)shipRotation, rot, drawSpecialBlueprints);
		}

		/// <summary>
		/// Draws the blueprint of a part whose rotated rect has the given top-left, with the ship's rotation in radians.
		/// </summary>
		public void DrawBlueprint(Vector2D topLeft, float radians, int rot, bool drawSpecialBlueprints)
		{
			IntVector2D rotatedSize = GetSize(rot);
			Vector2D center = topLeft + new Vector2D(rotatedSize.X / 2f, rotatedSize.Y / 2f);
			if (BlueprintSprite != null)
			{
				var rect = Rect.CenteredOn(center + BlueprintSprite.Offset, BlueprintSprite.Size);
				var quad = new AtlasQuad(rect, radians + rot * QuarterTurn,
					(float)BlueprintSprite.GetAnimationStartTime(null), BlueprintSprite);
				App.Graphics.SetToMaterial(ShipRules.Blueprints.Material);
				App.Graphics.Draw(ref quad);
			}
			if (drawSpecialBlueprints)
			{
				DrawSpecialBlueprints(topLeft, radians, rot, Color.White);
			}
		}

		/// <summary>
		/// Draws what the components show in blueprint mode besides the blueprint sprite.
		/// </summary>
		public void DrawSpecialBlueprints(Vector2D topLeft, float radians, int rot, Color colorScale)
		{
			IntVector2D rotatedSize = GetSize(rot);
			Vector2D center = topLeft + new Vector2D(rotatedSize.X / 2f, rotatedSize.Y / 2f);
			Direction partDir = new Direction(radians + rot * QuarterTurn);
			foreach (var comp in Components.Values)
			{
				if (!comp.HasSpecialBlueprints) continue;
				Vector2D fromCenter = comp.GetTotalLocation(this) - new Vector2D(Size.X / 2f, Size.Y / 2f);
				Vector2D loc = center + fromCenter.Rotate(partDir);
				comp.DrawSpecialBlueprints(loc, (Direction)(partDir + comp.GetTotalRotation(this)), colorScale);
			}
		}

		#endregion

		#region Rotation Helpers

		/// <summary>
		/// Maps a rect in rules space to ship space for a part at the location with the rotation.
		/// </summary>
		private IntRect RulesRectToShip(IntRect rect, IntVector2D loc, int rot)
		{
			int w = Size.X, h = Size.Y;
			IntRect r;
			switch (rot & 3)
			{
				case 1:
					r = new IntRect(h - rect.Y - rect.Height, rect.X, rect.Height, rect.Width);
					break;
				case 2:
					r = new IntRect(w - rect.X - rect.Width, h - rect.Y - rect.Height, rect.Width, rect.Height);
					break;
				case 3:
					r = new IntRect(rect.Y, w - rect.X - rect.Width, rect.Height, rect.Width);
					break;
				default:
					r = rect;
					break;
			}
			return new IntRect(r.X + loc.X, r.Y + loc.Y, r.Width, r.Height);
		}

		/// <summary>
		/// Maps a ship cell back to rules space for a part at the location with the rotation.
		/// </summary>
		private IntVector2D ShipCellToRules(IntVector2D cell, IntVector2D loc, int rot)
		{
			int w = Size.X, h = Size.Y;
			int u = cell.X - loc.X, v = cell.Y - loc.Y;
			switch (rot & 3)
			{
				case 1:
					return new IntVector2D(v, h - 1 - u);
				case 2:
					return new IntVector2D(w - 1 - u, h - 1 - v);
				case 3:
					return new IntVector2D(w - 1 - v, u);
				default:
					return new IntVector2D(u, v);
			}
		}

		#endregion
	}
}
