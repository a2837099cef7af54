/*
 * Holds the serialized settings for one door type: its cost, its names and layers, a sprite for
 * each orientation in the open, closed, stencil and blueprint forms, and its size per orientation.
 * The orientation lookups pick a field by a switch on DoorOrientation, and the draw methods use
 * them to build one tinted, rotated quad. DrawOverlay takes a layer material from the caller,
 * while DrawBlueprint uses the blueprint materials of ShipRules. GetTooltipText builds marked-up
 * text from the name, cost, description and hotkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;
using System.Diagnostics.Contracts;
using Halfling.Input;

namespace ZennoVik.Ships.Parts.Doors {
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class DoorRules {
		/// <summary>
		/// Cost is the only field here marked for portable hashing, so the other settings do not
		/// change that hash.
		/// </summary>
		[Serial, PortableHash]
		public int Cost;
		[Serial]
		public string Layer;
		[Serial]
		public string StencilLayer;
		[Serial]
		public string Name;
		[Serial]
		public string Description;
		[Serial(Optional = true)]
		public string EditorGroup;
		[Serial(Optional = true)]
		public Key EditorHotkey;
		[Serial]
		public ISprite EditorIcon;
		[Serial]
		public AtlasSprite HorizontalOpenSprite;
		[Serial]
		public AtlasSprite VerticalOpenSprite;
		[Serial]
		public AtlasSprite HorizontalClosedSprite;
		[Serial]
		public AtlasSprite VerticalClosedSprite;
		[Serial]
		public AtlasSprite HorizontalStencilSprite;
		[Serial]
		public AtlasSprite VerticalStencilSprite;
		[Serial]
		public AtlasSprite HorizontalBlueprintSprite;
		[Serial]
		public AtlasSprite VerticalBlueprintSprite;
		[Serial]
		public Vector2D HorizontalDoorSize;
		[Serial]
		public Vector2D VerticalDoorSize;
		/// <summary>
		/// Not serialized, so it is null until something assigns it, and DrawBlueprint reads it on
		/// every call.
		/// </summary>
		public ShipRules ShipRules;
		/// <summary>
		/// Yields four sprites when the name matches Layer and two when it matches StencilLayer, so
		/// six if both match and none if neither does. Blueprint sprites are never included.
		/// </summary>
		public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName) {
			if(Layer == layerName)
			{
				yield return HorizontalOpenSprite;
				yield return VerticalOpenSprite;
				yield return HorizontalClosedSprite;
				yield return VerticalClosedSprite;
			}
			if(StencilLayer == layerName)
			{
				yield return HorizontalStencilSprite;
				yield return VerticalStencilSprite;
			}
		}
		public IEnumerable<AtlasSprite> GetBlueprintsAtlasSprites()
		{
			yield return HorizontalBlueprintSprite;
			yield return VerticalBlueprintSprite;
		}
		/// <summary>
		/// Any orientation value other than Horizontal or Vertical, such as one cast from an
		/// integer, throws NotSupportedException, as do the three lookups below.
		/// </summary>
		public AtlasSprite GetAtlasSprite(DoorOrientation orientation, bool open) {
			switch (orientation) {
				case DoorOrientation.Horizontal:
					return open ? HorizontalOpenSprite : HorizontalClosedSprite;
				case DoorOrientation.Vertical:
					return open ? VerticalOpenSprite : VerticalClosedSprite;
				default:
					throw new NotSupportedException("Unknown DoorOrientation '" + orientation + "'.");
			}
		}
		public AtlasSprite GetBlueprintAtlasSprite(DoorOrientation orientation) {
			switch (orientation) {
				case DoorOrientation.Horizontal:
					return HorizontalBlueprintSprite;
				case DoorOrientation.Vertical:
					return VerticalBlueprintSprite;
				default:
					throw new NotSupportedException("Unknown DoorOrientation '" + orientation + "'.");
			}
		}
		public AtlasSprite GetStencilAtlasSprite(DoorOrientation orientation) {
			switch (orientation) {
				case DoorOrientation.Horizontal:
					return HorizontalStencilSprite;
				case DoorOrientation.Vertical:
					return VerticalStencilSprite;
				default:
					throw new NotSupportedException("Unknown DoorOrientation '" + orientation + "'.");
			}
		}
		public Vector2D GetDoorSize(DoorOrientation orientation) {
			switch (orientation) {
				case DoorOrientation.Horizontal:
					return HorizontalDoorSize;
				case DoorOrientation.Vertical:
					return VerticalDoorSize;
				default:
					throw new NotSupportedException("Unknown DoorOrientation '" + orientation + "'.");
			}
		}
		/// <summary>
		/// Always draws the closed sprite for the orientation.
		/// </summary>
		public void DrawOverlay(
			Vector2D center,
			float radians,
			DoorOrientation orientation,
			Color color,
			IDictionary<string, ShipRenderLayerRules> layers,
			Shader overrideShader = null)
		{
			if(layers == null) throw new ArgumentNullException("layers");

			AtlasSprite sprite = GetAtlasSprite(orientation, false);

			// The sprite offset moves the rectangle's centre away from the given centre before the
			// sprite size is applied around it.
			Rect rect = Rect.CenteredOn(center + sprite.Offset, sprite.Size);

			AtlasQuad quad = new AtlasQuad(rect, radians, float.MinValue, sprite);
			quad.MultiplyColor(color);

			// Indexing by Layer fails if the caller's dictionary has no entry for this door's
			// layer.
			App.Renderer.SetToMaterial(layers[Layer].Material);
			// The shader is set after the material so that it replaces the material's shader for
			// this draw.
			if(overrideShader != null)
				App.Renderer.Shader = overrideShader;
			App.Renderer.Draw(ref quad);
		}
		public void DrawBlueprint(
			Vector2D center,
			float radians,
			DoorOrientation orientation,
			Color color,
			bool valid)
		{
			AtlasSprite sprite = GetBlueprintAtlasSprite(orientation);

			Rect rect = Rect.CenteredOn(center + sprite.Offset, sprite.Size);

			AtlasQuad quad = new AtlasQuad(rect, radians, float.MinValue, sprite);
			quad.MultiplyColor(color);

			// The valid flag only picks the material; the sprite and the tint are the same either
			// way.
			App.Renderer.SetToMaterial(valid
				? ShipRules.Blueprints.Material
				: ShipRules.Blueprints.InvalidMaterial);
			App.Renderer.Draw(ref quad);
		}
		/// <summary>
		/// With Cost 40 and no description or hotkey, this gives the bold escaped name, a line
		/// break, then "&lt;green&gt;$40&lt;/green&gt;".
		/// </summary>
		public string GetTooltipText() {
			StringBuilder tooltip = new StringBuilder();
			tooltip.AppendLine("<b>" + Name.EscapeForXml() + "</b>");
			tooltip.AppendFormat("<green>${0}</green>", Cost);
			// Description is appended as it is, without the XML escaping applied to the name.
			if(!string.IsNullOrEmpty(Description))
				tooltip.Append("\n\n" + Description);
			// The hotkey line is left out when EditorHotkey is the default Key value.
			if(EditorHotkey != default(Key))
				tooltip.Append("\n\nHotkey: " + EditorHotkey);

			return tooltip.ToString();
		}
	}
}
