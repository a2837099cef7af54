/*
 * Draws a 1x1 blueprint part whose image depends on which of its eight neighbouring cells hold
 * parts it blends with. On attach it registers add and remove handlers on those eight cells and
 * creates two quads, one in the normal part layer and one in the invalid part layer. It then
 * encodes the neighbours as an 8-bit situation code and looks up the sprite for that code. IsValid
 * decides which of the two quads shows the sprite. Neighbour or validity changes redraw it, and
 * detaching undoes all of this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// Handles visual representation of a part on a blueprint ship.
	/// Blueprint blend sprites are not portable objects; instead, they are
	/// managed as secondary properties of blueprint parts.
	/// 
	/// This further differs from ordinary blueprint sprites in that it can
	/// handle blended variants of parts, which blend to form a continuous
	/// structure when they're adjacent to other parts they blend with.
	/// </summary>
	internal class BlueprintPartBlendSprite
	{
		readonly BlueprintPart _part;
		readonly BlueprintPartBlendSpriteRules _rules;

		ManagedShipQuad _validQuad;
		ManagedShipQuad _invalidQuad;

		/// <summary>
		/// Bits run from 128 for the top-left cell down to 1 for the left cell; for example,
		/// blending neighbours above (64) and to the right (16) give code 80.
		/// </summary>
		byte _sitCode;
		// situation code describes surrounding blendable walls.
		// Each bit is assigned to a direction, in order from top
		// and moving clockwise around.

		public BlueprintPartBlendSprite(BlueprintPart part, BlueprintPartBlendSpriteRules rules)
		{
			if(part == null)
				throw new ArgumentNullException("part");
			if(rules == null)
				throw new ArgumentNullException("rules");
			// Neighbour cells are computed from Location alone, which only describes the
			// surroundings correctly for a single-cell part.
			if(part.Size != IntVector2D.One)
				throw new InvalidOperationException("A blueprint part blend sprite cannot be attached " +
					"to a part whose size is not 1x1.");

			_part = part;
			_rules = rules;
			
			// All work touching the ship waits for Attached; these subscriptions also keep this
			// object reachable through the part.
			_part.Attached += OnPartAttached;
			_part.Detaching += OnPartDetaching;
		}


		void OnPartAttached(object sender, NodeEventArgs e)
		{
			// Quads must exist and the code must be computed before UpdateSprites, which skips
			// null quads.
			RegisterAdjacentCellHandlers();
			CreateQuads();
			RecalculateSitCode();
			UpdateSprites();
			// Subscribed last here and removed first on detach, so validity changes only reach
			// live quads.
			_part.IsValidChanged += OnPartValidityChanged;
		}


		void OnPartValidityChanged(object sender, EventArgs e)
		{
			UpdateSprites();
		}

		void OnPartDetaching(object sender, NodeEventArgs e)
		{
			_part.IsValidChanged -= OnPartValidityChanged;
			ClearSprites();
			// With the quads nulled, UpdateSprites and ClearSprites do nothing until the next
			// attach.
			_validQuad = null;
			_invalidQuad = null;
			UnregisterAdjacentCellHandlers();
		}

		/// <summary>
		/// The changed cell is ignored; the whole code is recomputed from all eight neighbours.
		/// </summary>
		void OnAdjacentCellAddedOrRemoved(IntVector2D cell)
		{
			RecalculateSitCode();
			UpdateSprites();
		}

		void RegisterAdjacentCellHandlers()
		{
			foreach(IntVector2D cell in GetEightAdjacentCells())
			{
				_part.Ship.BlueprintParts.RegisterCellAddedHandler(
					cell, OnAdjacentCellAddedOrRemoved);
				_part.Ship.BlueprintParts.RegisterCellRemovedHandler(
					cell, OnAdjacentCellAddedOrRemoved);
			}
		}

		void UnregisterAdjacentCellHandlers()
		{
			// This removes exactly the registered handlers only if Location is the same as it was
			// at attach.
			foreach(IntVector2D cell in GetEightAdjacentCells())
			{
				_part.Ship.BlueprintParts.UnregisterCellAddedHandler(
					cell, OnAdjacentCellAddedOrRemoved);
				_part.Ship.BlueprintParts.UnregisterCellRemovedHandler(
					cell, OnAdjacentCellAddedOrRemoved);
			}
		}

		void ClearSprites()
		{
			if(_validQuad != null)
				_validQuad.Sprite = null;
			if(_invalidQuad != null)
				_invalidQuad.Sprite = null;
		}

		void CreateQuads()
		{
			_validQuad = new ManagedShipQuad(
				_part.Ship.BlueprintRenderer.PartQuads, null, false,
				(Vector2D)_part.Location + (Vector2D)_part.Size / 2f, Vector2D.Zero,
				Direction.Zero, _part.Ship.Root?.Clock);

			_invalidQuad = new ManagedShipQuad(
				_part.Ship.BlueprintRenderer.InvalidPartQuads, null, false,
				(Vector2D)_part.Location + (Vector2D)_part.Size / 2f, Vector2D.Zero,
				Direction.Zero, _part.Ship.Root?.Clock);
		}

		void UpdateSprites()
		{
			// Exactly one quad gets the sprite, always at damage level 0.
			if(_validQuad != null)
				_validQuad.Sprite = (_part.IsValid ?
					_rules.GetUnambiguousSprite(_sitCode).GetAtlasSpriteForDamage(0) :
					null);
			if(_invalidQuad != null)
				_invalidQuad.Sprite = (_part.IsValid ?
					null :
					_rules.GetUnambiguousSprite(_sitCode).GetAtlasSpriteForDamage(0));
		}

		void RecalculateSitCode()
		{
			// Resetting first ensures a neighbour that was removed clears its bit.
			_sitCode = 0;

			if(CanBlendWith(_part.Location + new IntVector2D(-1, -1)))
				_sitCode |= 128;
			if(CanBlendWith(_part.Location + new IntVector2D( 0, -1)))
				_sitCode |= 64;
			if(CanBlendWith(_part.Location + new IntVector2D( 1, -1)))
				_sitCode |= 32;
			if(CanBlendWith(_part.Location + new IntVector2D( 1,  0)))
				_sitCode |= 16;
			if(CanBlendWith(_part.Location + new IntVector2D( 1,  1)))
				_sitCode |= 8;
			if(CanBlendWith(_part.Location + new IntVector2D( 0,  1)))
				_sitCode |= 4;
			if(CanBlendWith(_part.Location + new IntVector2D(-1,  1)))
				_sitCode |= 2;
			if(CanBlendWith(_part.Location + new IntVector2D(-1,  0)))
				_sitCode |= 1;
		}

		bool CanBlendWith(IntVector2D cell)
		{
			BlueprintPart part = _part.Ship.BlueprintParts[cell];

			// An empty cell never blends; a part blends if any of its categories appears in
			// BlendsWithCategories.
			return (part != null && part.Rules.TypeCategories.Any(c => _rules.BlendsWithCategories.Contains(c)));
		}

		IEnumerable<IntVector2D> GetEightAdjacentCells()
		{
			// Same cell order as the bits in RecalculateSitCode, from 128 down to 1.
			yield return _part.Location + new IntVector2D(-1, -1);
			yield return _part.Location + new IntVector2D( 0, -1);
			yield return _part.Location + new IntVector2D( 1, -1);
			yield return _part.Location + new IntVector2D( 1,  0);
			yield return _part.Location + new IntVector2D( 1,  1);
			yield return _part.Location + new IntVector2D( 0,  1);
			yield return _part.Location + new IntVector2D(-1,  1);
			yield return _part.Location + new IntVector2D(-1,  0);
		}
	}
}
