using System;
using Halfling.Geometry;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// Saved and loaded as part of ShipBlueprintSaveData.
	/// Stores information about one part within a blueprint.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	struct PartSaveData : IEquatable<PartSaveData>
	{
		[Serial(AlternateAliases = new[] { "RulesID" })]
		public string IDString;
		[Serial]
		public IntVector2D Location;
		/// <summary>
		/// A PartRotation, stored as int so that it can be serialized. This is optional for file compatibility, defaulting to a value of zero (unrotated).
		/// </summary>
		[Serial(Optional = true)]
		public int Rotation;

		public PartSaveData(CommonBasePart part)
		{
			if (part == null)
				throw new ArgumentNullException("part");

			IDString = part.Rules.IDString;
			Location = part.Location + part.Rules.GetSaveLocationOffset(part.Rotation);
			Rotation = part.Rotation;
		}

		public bool Equals(PartSaveData other)
		{
			return
				string.Equals(IDString, other.IDString) &&
				Location.Equals(other.Location) &&
				(Rotation == other.Rotation);
		}
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is PartSaveData))
				return false;

			return Equals((PartSaveData)obj);
		}
		public override int GetHashCode()
		{
			int hashCode = (IDString != null) ? IDString.GetHashCode() : 0;
			hashCode = (hashCode * 397) ^ Location.GetHashCode();
			hashCode = (hashCode * 397) ^ Rotation;
			return hashCode;
		}

		/// <summary>
		/// Gets the center of an array of parts.
		/// </summary>
		public static IntVector2D GetCenter(ShipRules shipRules, PartSaveData[] parts)
		{
			return GetBounds(shipRules, parts).IntCenter;
		}
		/// <summary>
		/// Gets the collective bounds of an array of parts.
		/// </summary>
		public static IntRect GetBounds(ShipRules shipRules, PartSaveData[] parts)
		{
			if (parts == null)
				throw new ArgumentNullException("parts");

			IntRect? bounds = null;
			foreach (var part in parts)
			{
				var partRect = GetPartRect(shipRules, part);
				if (!bounds.HasValue)
					bounds = partRect;
				else
					bounds = IntRect.BoundRects(bounds.Value, partRect);
			}
			return bounds ?? IntRect.Zero;
		}
		/// <summary>
		/// Gets the rect of a single part.
		/// </summary>
		public static IntRect GetPartRect(ShipRules shipRules, PartSaveData psd)
		{
			var data = shipRules.GetPartByID(psd.IDString);
			return new IntRect(
				psd.Location - data.GetSaveLocationOffset(psd.Rotation),
				data.GetSize(psd.Rotation));
		}

		public static bool operator ==(PartSaveData psd1, PartSaveData psd2)
		{
			return psd1.Equals(psd2);
		}
		public static bool operator !=(PartSaveData psd1, PartSaveData psd2)
		{
			return !psd1.Equals(psd2);
		}
	}
}
