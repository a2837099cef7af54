/*
 * A part placed on a ship's blueprint rather than a physical ship part. It keeps a validity flag
 * that raises IsValidChanged on change, and it finds the physical part that matches it in rules,
 * location and rotation. It serializes as ship rules ID, part rules ID, location and rotation,
 * then the base data. The reading constructor consumes those four values to rebuild the part
 * before ReadFrom reads the rest.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;


namespace ZennoVik.Ships.Blueprints
{
	internal class BlueprintPart : CommonBasePart, IGenericSerializable
	{
		public event EventHandler<EventArgs>
		    IsValidChanged;

		bool p_isValid;

		public bool IsValid
		{
			get
			{ return p_isValid; }

			set
			{
				// Assigning the current value raises no event, so listeners such as the blend
				// sprite redraw only on a real change.
				if(value != p_isValid)
				{
					p_isValid = value;
					InvokeIsValidChanged();
				}
			}
		}

		public Part MatchingPhysicalPart
		{
			get
			{
				Part physicalPart = Ship.Parts[Location];
				// Gives null unless the physical part found at this cell has the same rules, the
				// same Location and the same Rotation; a part at the cell with another origin also
				// counts as no match.
				if(physicalPart == null || physicalPart.Rules != Rules || physicalPart.Location != Location || physicalPart.Rotation != Rotation)
					return null;

				return physicalPart;
			}
		}


		public BlueprintPart(PartRules rules, IntVector2D loc, int rot) :
			base(rules, loc, rot)
		{
			// The sprite objects are not kept in a field; the blend sprite, for one, subscribes to
			// this part's Attached and Detaching events in its own constructor.
			if (Rules.BlueprintSprite != null)
				new BlueprintPartSprite(this, Rules.BlueprintSprite);

            if (Rules.BlueprintBlendSprites != null)
				new BlueprintPartBlendSprite(this, Rules.BlueprintBlendSprites);
		}

		public BlueprintPart(GenericSerialReader reader, int id, IDictionary<int, BlueprintPart> partsById) :
			this(ZennoVikApp.Rules.GetShipRules(
				reader.Read<string>("ShipRulesID")).GetPartByID(
				reader.Read<string>("RulesID")),
				reader.Read<IntVector2D>("Location"),
				reader.Read<int>("Rotation"))
		{
			if(reader == null)
				throw new ArgumentNullException("reader");
			// partsById is null when called through the one-argument constructor, which passes id
			// 0, so nothing is registered then.
			if(partsById != null)
				partsById.Add(id, this);

			// no progress tracker is given here because this constructor is only
			// used when something tries to serialize an object reference to a BlueprintPart
			// and there's no point in tracking its serialization when it's just being
			// folded into the progress being tracked by the reference users
			ReadFrom(reader);
		}

		public BlueprintPart(GenericSerialReader reader) :
			this(reader, 0, null)
		{ }

		public IEnumerable<DoorLocation> GetBlueprintDoors()
		{
			foreach(DoorLocation loc in DoorsManager.GetAllDoorLocationsFor(Rect))
				if(Ship.BlueprintDoors.HasDoorAt(loc))
					yield return loc;
		}

		public override void WriteTo(
			GenericSerialWriter writer, ProgressTracker pt = null)
		{
			// These four values must keep this order and come before the base data, because the
			// reading constructor consumes them in exactly this order.
			writer.Write("ShipRulesID", Rules.ShipRules.ID);
			writer.Write("RulesID", Rules.IDString);
			writer.Write("Location", Location);
			writer.Write("Rotation", Rotation);

			base.WriteTo(writer, pt);
		}

		/// <summary>
		/// Door queries for a blueprint part go to the ship's blueprint door set, not its physical
		/// doors.
		/// </summary>
		protected override bool ShipHasDoorAt(IntVector2D cell, TravelDirection dir)
		{
			return Ship.BlueprintDoors.HasDoorAt(cell, dir);
		}

		void InvokeIsValidChanged()
		{
			if(IsValidChanged != null)
				IsValidChanged(this, EventArgs.Empty);
		}
	}
}
