/*
 * Abstract base for rules that describe one kind of part component: subclasses list their
 * component types and build a component for a given Part, and may override the defaults here for
 * render order, per-layer sprites, special blueprints and placement within the part.
 */
namespace ZennoVik.Ships.Parts
{
	using Halfling.Geometry;
	using Halfling.Graphics;
	using Halfling.Serialization;
	using Rendering;
	using System;
	using System.Collections.Generic;

	[ReflectiveSerializable(Explicit=true)]
	[SerialBaseType(Explicit=true, TypeFieldName="Type", ValueFieldName="")]
	abstract class PartComponentRules
	{
		public string ID;

		public abstract IEnumerable<Type> ComponentTypes { get; }

		public abstract PartComponent CreateComponent(Part part);

		public virtual bool HasSpecialBlueprints { get { return false; } }

		public virtual int GetRenderOrder(ShipRules shipRules)
		{
			return 0;
		}

		/// <summary>
		/// Gets the list of AtlasSprites that will be drawn on the specified layer.
		/// </summary>
		public virtual IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
		{
			// Yields nothing, so the default is an empty sequence for every layer.
			yield break;
		}

		public virtual Vector2D GetTotalLocation(PartRules part)
		{
			if(part == null) throw new ArgumentNullException("part");
			// The default location is half the part's size, so a part of size (4, 2) gives (2, 1).
			return (Vector2D)part.Size/2f;
		}

		public virtual Direction GetTotalRotation(PartRules part)
		{
			return Direction.Zero;
		}

		public virtual void DrawSpecialBlueprints(Vector2D componentLoc, Direction componentRot, Color colorScale)
		{
		}
	}
}
