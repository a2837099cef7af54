/*
 * Draws a ship part as up to six layered quads (structure, floor, operational doodad, operational
 * lighting, non-operational darkening and walls), each set up by an optional DamageLevelSprites
 * slot in PartGraphicsRules. PartGraphics builds its quads when the part attaches. It picks each
 * quad's sprite from the part's integrity, operational state and damage fractions whenever health
 * or operational state changes, and keeps quad location and rotation in step with the component.
 * On detach it blanks the sprites, drops the quads and unsubscribes. PartGraphicsRules can also
 * draw several of the same slots straight to the renderer as an overlay, with no quads.
 */
namespace ZennoVik.Ships.Parts.Graphics
{
	using System;
	using Halfling;
	using Halfling.PortableHashing;
	using Halfling.Serialization;
	using Halfling.Scene.Dim2;
	using Halfling.Graphics;
	using Halfling.Geometry;
	using System.Collections.Generic;
	using System.Linq;
	using Halfling.Timing;
	using ZennoVik.Ships.Rendering;

	class PartGraphics :
		ChainablePartComponent
	{
		/// <summary>
		/// One quad per rules slot, null while the part is detached or when that slot has no rules,
		/// which is why every loop over them checks for null.
		/// </summary>
		ManagedShipQuad _structure;
		ManagedShipQuad _floor;
		ManagedShipQuad _operationalDoodad;
		ManagedShipQuad _operationalLighting;
		ManagedShipQuad _nonOperationalDarkening;
		ManagedShipQuad _walls;

		public PartGraphics(
			Part part,
			PartGraphicsRules rules) :
			base(part, rules)
		{
			Rules = rules;

			// Health and operational events are only subscribed between Attached and Detaching, so
			// sprite updates never run while the quads are absent.
			part.Attached += OnPartAttached;
			part.Detaching += OnPartDetaching;

			// Location and rotation events are subscribed for the component's lifetime; while
			// detached they find every quad null and do nothing.
			LocationChanged += OnLocationChanged;
			RotationChanged += OnRotationChanged;

		}

		public PartGraphicsRules Rules
		{
			get;
			private set;
		}

		void OnPartAttached(object sender, NodeEventArgs e)
		{
			Part.OperationalHealthChanged += OnPartHealthChanged;
			Part.StructuralHealthChanged += OnPartHealthChanged;
			Part.BecameOperational += OnPartOperationalChanged;
			Part.BecameNonOperational += OnPartOperationalChanged;
			// Quads are created at attach time because each one takes its layer's quad list from
			// Ship.Renderer. They start with no sprite, so UpdateSprites must follow to show
			// anything.
			CreateQuads();
			UpdateSprites();
		}

		void OnPartDetaching(object sender, NodeEventArgs e)
		{
			// Runs before the fields are nulled, because ClearSprites only reaches quads still
			// held in the fields; the other order would leave old sprites on the layers.
			ClearSprites();
			_structure = null;
			_floor = null;
			_operationalDoodad = null;
			_operationalLighting = null;
			_nonOperationalDarkening = null;
			_walls = null;

			Part.OperationalHealthChanged -= OnPartHealthChanged;
			Part.StructuralHealthChanged -= OnPartHealthChanged;
			Part.BecameOperational -= OnPartOperationalChanged;
			Part.BecameNonOperational -= OnPartOperationalChanged;
		}

		void OnPartHealthChanged(object sender, EventArgs e)
		{
			UpdateSprites();

		}

		void OnPartOperationalChanged(object sender, EventArgs e)
		{
			UpdateSprites();
		}

		void OnLocationChanged(object sender, EventArgs e)
		{
			// Quads are given Location once at creation, so every later move must be copied to
			// each existing quad here.
			if (_structure != null)
			{
				_structure.Location = Location;
			}
			if (_floor != null)
			{
				_floor.Location = Location;
			}
			if (_operationalDoodad != null)
			{
				_operationalDoodad.Location = Location;
			}
			if (_operationalLighting != null)
			{
				_operationalLighting.Location = Location;
			}
			if (_nonOperationalDarkening != null)
			{
				_nonOperationalDarkening.Location = Location;
			}
			if (_walls != null)
			{
				_walls.Location = Location;
			}
		}

		void OnRotationChanged(object sender, EventArgs e)
		{
			if (_structure != null)
			{
				_structure.Rotation = Rotation;
			}
			if (_floor != null)
			{
				_floor.Rotation = Rotation;
			}
			if (_operationalDoodad != null)
			{
				_operationalDoodad.Rotation = Rotation;
			}
			if (_operationalLighting != null)
			{
				_operationalLighting.Rotation = Rotation;
			}
			if (_nonOperationalDarkening != null)
			{
				_nonOperationalDarkening.Rotation = Rotation;
			}
			if (_walls != null)
			{
				_walls.Rotation = Rotation;
			}
		}

		void ClearSprites()
		{
			if (_structure != null)
			{
				_structure.Sprite = null;
			}
			if (_floor != null)
			{
				_floor.Sprite = null;
			}
			if (_operationalDoodad != null)
			{
				_operationalDoodad.Sprite = null;
			}
			if (_operationalLighting != null)
			{
				_operationalLighting.Sprite = null;
			}
			if (_nonOperationalDarkening != null)
			{
				_nonOperationalDarkening.Sprite = null;
			}
			if (_walls != null)
			{
				_walls.Sprite = null;
			}
		}

		void CreateQuads()
		{
			if (Rules.Structure != null)
			{
				// The sprite argument is null here; UpdateSprites assigns the real one afterwards
				// from the current damage state.
				_structure = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.Structure.Layer),
					null,
					Rules.Structure.RandomUVRotation,
					Location,
					Rules.Structure.Offset,
					Rotation,
					Time.Zero);
			}
			if (Rules.Floor != null)
			{
				_floor = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.Floor.Layer),
					null,
					Rules.Floor.RandomUVRotation,
					Location,
					Rules.Floor.Offset,
					Rotation,
					Time.Zero);
			}
			if (Rules.OperationalDoodad != null)
			{
				_operationalDoodad = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.OperationalDoodad.Layer),
					null,
					Rules.OperationalDoodad.RandomUVRotation,
					Location,
					Rules.OperationalDoodad.Offset,
					Rotation,
					Time.Zero);
			}
			if (Rules.OperationalLighting != null)
			{
				_operationalLighting = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.OperationalLighting.Layer),
					null,
					Rules.OperationalLighting.RandomUVRotation,
					Location,
					Rules.OperationalLighting.Offset,
					Rotation,
					Time.Zero);
			}
			if (Rules.NonOperationalDarkening != null)
			{
				_nonOperationalDarkening = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.NonOperationalDarkening.Layer),
					null,
					Rules.NonOperationalDarkening.RandomUVRotation,
					Location,
					Rules.NonOperationalDarkening.Offset,
					Rotation,
					Time.Zero);
			}
			if (Rules.Walls != null)
			{
				_walls = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.Walls.Layer),
					null,
					Rules.Walls.RandomUVRotation,
					Location,
					Rules.Walls.Offset,
					Rotation,
					Time.Zero);
			}
		}

		void UpdateSprites()
		{
			// Structure is hidden while the part has operational integrity unless
			// ShowStructureWithFloor is set, so normally it only appears once the floor has gone.
			// It alone uses StructuralDamageFraction; the other slots use
			// OperationalDamageFraction.
			if (_structure != null)
			{
				if (!Rules.ShowStructureWithFloor &&
				    Part.HasOperationalIntegrity)
				{
					_structure.Sprite = null;
				}
				else
				{
					_structure.Sprite = Rules.Structure.
						GetAtlasSpriteForDamage(Part.StructuralDamageFraction);
				}
			}
			if (_floor != null)
			{
				if (Part.HasOperationalIntegrity)
				{
					_floor.Sprite = Rules.Floor.
						GetAtlasSpriteForDamage(Part.OperationalDamageFraction);
				}
				else
				{
					_floor.Sprite = null;
				}
			}
			if (_operationalDoodad != null)
			{
				// Doodad and lighting show only for an intact, operational part, while the
				// darkening below shows only for an intact but non-operational one, so at most one
				// of the two states is drawn.
				if (Part.HasOperationalIntegrity && 
				    Part.IsOperational)
				{
					_operationalDoodad.Sprite = Rules.OperationalDoodad.
						GetAtlasSpriteForDamage(Part.OperationalDamageFraction);
				}
				else
				{
					_operationalDoodad.Sprite = null;
				}
			}
			if (_operationalLighting != null)
			{
				if (Part.HasOperationalIntegrity &&
				    Part.IsOperational)
				{
					_operationalLighting.Sprite = Rules.OperationalLighting.
						GetAtlasSpriteForDamage(Part.OperationalDamageFraction);
				}
				else
				{
					_operationalLighting.Sprite = null;
				}
			}
			if (_nonOperationalDarkening != null)
			{
				if (Part.HasOperationalIntegrity &&
				    !Part.IsOperational)
				{
					_nonOperationalDarkening.Sprite = Rules.NonOperationalDarkening.
						GetAtlasSpriteForDamage(Part.OperationalDamageFraction);
				}
				else
				{
					_nonOperationalDarkening.Sprite = null;
				}
			}
			if (_walls != null)
			{
				// Walls stay visible after operational integrity is lost only when
				// ShowWallsWithStructure is true, which is its default.
				if (Part.HasOperationalIntegrity || 
				    Rules.ShowWallsWithStructure)
				{
					_walls.Sprite = Rules.Walls.
						GetAtlasSpriteForDamage(Part.OperationalDamageFraction);
				}
				else
				{
					_walls.Sprite = null;
				}
			}
		}
	}

	[ReflectivePortableHashable]
	[ReflectiveSerializable(Explicit = true)]
	class PartGraphicsRules :
		ChainablePartComponentRules
	{
		[ReflectivePortableHashableAttribute]
		[ReflectiveSerializable(Explicit = true)]
		public class DamageLevelSprites
		{
			/// <summary>
			/// Sprites ordered from least to most damaged; the damage fraction selects one by its
			/// position in the range.
			/// </summary>
			[Serial]
			public AtlasSprite[] DamageLevels;
			[Serial]
			public string Layer;
			[Serial(Optional = true)]
			public Vector2D Offset;
			[Serial(Optional = true)]
			public bool RandomUVRotation;
			[Serial(Optional = true, DefaultValue = 0f)]
			public float MinDamageFraction;
			[Serial(Optional = true, DefaultValue = 1f)]
			public float MaxDamageFraction;

			/// <summary>
			/// Returns null past MaxDamageFraction, which hides the slot. Otherwise the fraction is
			/// mapped into the Min..Max range and scaled by the level count. Example with Min 0,
			/// Max 1 and four levels: 0.5 gives index 2, and 1.0 gives 4, which is clamped to the
			/// last index 3.
			/// </summary>
			public AtlasSprite GetAtlasSpriteForDamage(float damageFraction)
			{
				if (DamageLevels.Length == 0 || damageFraction > MaxDamageFraction)
				{
					return null;
				}
				damageFraction = Mathx.InverseLerp(
					MinDamageFraction,
					MaxDamageFraction,
					damageFraction);
				int index = (int)(damageFraction * DamageLevels.Length);
				index = Math.Min(DamageLevels.Length - 1, index);
				return DamageLevels[index];
			}
			
			
			public void DrawOverlay(
				Vector2D totalLoc, 
				float totalRotation, 
				Color color, 
				IDictionary<string, ShipRenderLayerRules> layers, 
				Shader overrideShader = null, 
				float damageFraction = 0f
			)
			{
				// damageFraction defaults to 0, so an overlay normally shows the first damage
				// level.
				var sprite = GetAtlasSpriteForDamage(damageFraction);
				if (sprite == null)
				{
					return;
				}
				var radii = sprite.Size;
				// The rectangle is centred on totalLoc by subtracting half the sprite size, then
				// shifted by the slot's and the sprite's offsets before being rotated about
				// totalLoc.
				var rect = new Rect(
					totalLoc - radii / 2 + Offset + sprite.Offset,
					radii
				);
				var renderQuad = new AtlasQuad(
					rect,
					0,
					sprite);
				renderQuad.MultiplyColor(color);
				renderQuad.RotateAround(totalLoc, totalRotation);
				
				// Layer must be a key in layers, or the dictionary lookup fails. An override
				// shader is set only after the material.
				App.Renderer.SetToMaterial(layers[Layer].Material);
				if (overrideShader != null)
				{
					App.Renderer.Shader = overrideShader;
				}
				App.Renderer.Draw(ref renderQuad );
			}
		}

		public override IEnumerable<Type> ComponentTypes
		{
			get
			{
				yield return typeof(PartGraphics);
			}
		}

		public override int GetRenderOrder(ShipRules shipRules)
		{
			if (shipRules == null)
			{
				throw new ArgumentNullException("shipRules");
			}
			// Floor is preferred over Structure as the layer that orders the part. A part with
			// neither slot gets order 0; otherwise its layer name must exist in
			// shipRules.RenderLayers.
			var lowestLayer = Floor ?? Structure;
			if (lowestLayer == null)
			{
				return 0;
			}
			return shipRules.RenderLayers[lowestLayer.Layer].UniqueBucket;
		}

		public override PartComponent CreateComponent(Part part)
		{
			return new PartGraphics(part, this);
		}

		[Serial(Optional=true)]
		[PortableHash]
		public DamageLevelSprites Structure;

		[Serial(Optional=true)]
		[PortableHash]
		public DamageLevelSprites Floor;

		[Serial(Optional=true)]
		[PortableHash]
		public DamageLevelSprites OperationalDoodad;

		[Serial(Optional=true)]
		[PortableHash]
		public DamageLevelSprites OperationalLighting;

		[Serial(Optional=true)]
		[PortableHash]
		public DamageLevelSprites NonOperationalDarkening;

		[Serial(Optional=true)]
		[PortableHash]
		public DamageLevelSprites Walls;

		[Serial(Optional=true, DefaultValue=false)]
		[PortableHash]
		public bool ShowStructureWithFloor;

		[Serial(Optional=true, DefaultValue=true)]
		[PortableHash]
		public bool ShowWallsWithStructure;

		/// <summary>
		/// Yields every damage-level sprite of each slot whose Layer equals layerName, in slot
		/// order. Slots sharing a layer all contribute, and duplicates are not removed.
		/// </summary>
		public override IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
		{
			if (Structure != null &&
			    layerName == Structure.Layer)
			{
				foreach (var sprite in Structure.DamageLevels)
				{
					yield return sprite;
				}
			}
			if (Floor != null &&
			    layerName == Floor.Layer)
			{
				foreach (var sprite in Floor.DamageLevels)
				{
					yield return sprite;
				}
			}
			if (OperationalDoodad != null &&
			    layerName == OperationalDoodad.Layer)
			{
				foreach (var sprite in OperationalDoodad.DamageLevels)
				{
					yield return sprite;
				}
			}
			if (OperationalLighting != null &&
			    layerName == OperationalLighting.Layer)
			{
				foreach (var sprite in OperationalLighting.DamageLevels)
				{
					yield return sprite;
				}
			}
			if (NonOperationalDarkening != null &&
			    layerName == NonOperationalDarkening.Layer)
			{
				foreach (var sprite in NonOperationalDarkening.DamageLevels)
				{
					yield return sprite;
				}
			}
			if (Walls != null &&
			    layerName == Walls.Layer)
			{
				foreach (var sprite in Walls.DamageLevels)
				{
					yield return sprite;
				}
			}
		}

		public override void DrawOverlay(
			PartRules part, 
			Vector2D shipCenter, 
			Vector2D rulesCenter, 
			float radians, 
			Color color,
			IDictionary<string,ShipRenderLayerRules> layers, 
			Shader overrideShader = null
		)
		{
			if (layers == null)
			{
				throw new ArgumentNullException("layers");
			}
			// The part's position is taken relative to rulesCenter, rotated by radians, then
			// placed at shipCenter. Its own rotation is added to the same radians so the sprite
			// turns with the ship.
			var totalLoc = GetTotalLocation(part) - rulesCenter;
			var totalLocRot = shipCenter + totalLoc.Rotate(radians);
			float totalRotation = (float)(GetTotalRotation(part) + radians);
			// Structure stands in only when there is no floor, matching GetRenderOrder's choice.
			// Doodad and lighting are never drawn in the overlay.
			if (Floor == null &&
			    Structure != null)
			{
				Structure.DrawOverlay(
					totalLocRot, 
					totalRotation, 
					color, 
					layers, 
					overrideShader
				);
			}
			if (Floor != null)
			{
				Floor.DrawOverlay(
					totalLocRot, 
					totalRotation, 
					color, 
					layers, 
					overrideShader
				);
			}
			if (NonOperationalDarkening != null)
			{
				NonOperationalDarkening.DrawOverlay(
					totalLocRot, 
					totalRotation, 
					color, 
					layers, 
					overrideShader
				);
			}
			if (Walls != null)
			{
				Walls.DrawOverlay(
					totalLocRot, 
					totalRotation, 
					color, 
					layers, 
					overrideShader
				);
			}
		}
	}
}
