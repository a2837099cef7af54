/*
 * Defines one door type loaded from data: its identity, price, drawing layers, per-orientation
 * sprites and sizes, and optional open and close effects. Each orientation getter picks the
 * horizontal or vertical variant and throws NotSupportedException for any other value.
 * GetAtlasSprites hands the door and stencil sprites to whichever atlas layer asks for them by
 * name. DrawBlueprint combines the blueprint sprite lookup with the blueprint materials on
 * ShipRules, so ShipRules must be assigned before it is called. GetTooltipText builds marked-up
 * text from the name, cost, description and hotkey.
 */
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
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Doors
{
    [ReflectiveSerializable(Explicit = true)]
    internal class DoorRules
    {
        [Serial]
        public string Name;

        [Serial(Optional = true)]
        public string IconName;

        [Serial]
        public string IDString;
        
        /// <summary>
        /// Alternative IDs accepted by MatchesID in addition to IDString; left null when absent
        /// from the data.
        /// </summary>
        [Serial(Optional = true)]
        public string[] OtherIDs;

        [Serial]
        public int Cost;

        [Serial(Optional = true)]
        public bool IsHole;

        /// <summary>
        /// Starts as true through its initializer, while the other optional bool starts as false.
        /// </summary>
        [Serial(Optional = true)]
        public bool IsBuildable = true;

        /// <summary>
        /// Multiplied by Cost in SaleRefund to give the money returned on sale.
        /// </summary>
        [Serial]
        public float FractionalSaleRefund;

        [Serial]
        public string Layer;

        [Serial]
        public string StencilLayer;

        [Serial]
        public string Description;

        [Serial(Optional = true)]
        public string EditorGroup;

        [Serial(Optional = true)]
        public ViKey? EditorHotkey;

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

        [Serial(Optional = true)]
        public MultiEffectRules OpenEffects;

        [Serial(Optional = true)]
        public MultiEffectRules CloseEffects;

        /// <summary>
        /// The cast truncates toward zero: Cost 150 with fraction 0.33 gives 49.5, which becomes
        /// 49.
        /// </summary>
        public int SaleRefund => (int)(this.Cost * this.FractionalSaleRefund);

        /// <summary>
        /// Unlike the fields above, this carries no [Serial] attribute; DrawBlueprint dereferences
        /// it, so it must be non-null before any blueprint is drawn.
        /// </summary>
        public ShipRules ShipRules;

        public bool MatchesID(string id)
        {
            // Checks the primary ID first; a null OtherIDs counts as having no alternatives rather
            // than failing.
            return id == this.IDString ||
                (this.OtherIDs != null && this.OtherIDs.Contains(id));
        }

        /// <summary>
        /// Lazily yields the four open and closed sprites when layerName equals Layer, and the two
        /// stencil sprites when it equals StencilLayer. If both layers share the name, all six are
        /// yielded; if neither matches, nothing is.
        /// </summary>
        public IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            if (this.Layer == layerName)
            {
                yield return this.HorizontalOpenSprite;
                yield return this.VerticalOpenSprite;
                yield return this.HorizontalClosedSprite;
                yield return this.VerticalClosedSprite;
            }
            if (this.StencilLayer == layerName)
            {
                yield return this.HorizontalStencilSprite;
                yield return this.VerticalStencilSprite;
            }
        }

        public IEnumerable<AtlasSprite> GetBlueprintsAtlasSprites()
        {
            yield return this.HorizontalBlueprintSprite;
            yield return this.VerticalBlueprintSprite;
        }

        /// <summary>
        /// For the given orientation, the open flag chooses between the open and closed sprite.
        /// </summary>
        public AtlasSprite GetAtlasSprite(DoorOrientation orientation, bool open)
        {
            switch (orientation)
            {
                case DoorOrientation.Horizontal:
                    return open ? this.HorizontalOpenSprite : this.HorizontalClosedSprite;
                case DoorOrientation.Vertical:
                    return open ? this.VerticalOpenSprite : this.VerticalClosedSprite;
                default:
                    throw new NotSupportedException(string.Format("Unknown DoorOrientation '{0}'.", orientation));
            }
        }

        public AtlasSprite GetBlueprintAtlasSprite(DoorOrientation orientation)
        {
            switch (orientation)
            {
                case DoorOrientation.Horizontal:
                    return this.HorizontalBlueprintSprite;
                case DoorOrientation.Vertical:
                    return this.VerticalBlueprintSprite;
                default:
                    throw new NotSupportedException(string.Format("Unknown DoorOrientation '{0}'.", orientation));
            }
        }

        public AtlasSprite GetStencilAtlasSprite(DoorOrientation orientation)
        {
            switch (orientation)
            {
                case DoorOrientation.Horizontal:
                    return this.HorizontalStencilSprite;
                case DoorOrientation.Vertical:
                    return this.VerticalStencilSprite;
                default:
                    throw new NotSupportedException(string.Format("Unknown DoorOrientation '{0}'.", orientation));
            }
        }

        public Vector2D GetDoorSize(DoorOrientation orientation)
        {
            switch (orientation)
            {
                case DoorOrientation.Horizontal:
                    return this.HorizontalDoorSize;
                case DoorOrientation.Vertical:
                    return this.VerticalDoorSize;
                default:
                    throw new NotSupportedException(string.Format("Unknown DoorOrientation '{0}'.", orientation));
            }
        }

        /// <summary>
        /// The default valid = false draws with InvalidMaterial, so callers must pass true to get
        /// the normal blueprint material.
        /// </summary>
        public void DrawBlueprint(Vector2D center, float radians, DoorOrientation orientation, Color color, bool valid = false)
        {
            var atlasSprite = this.GetBlueprintAtlasSprite(orientation);

            // The drawn rectangle is the sprite's size centred on the given point shifted by the
            // sprite's own offset.
            var rect = Rect.CenteredOn(center + atlasSprite.Offset, atlasSprite.Size);
            var quad = new AtlasQuad(
                rect, 
                radians, 
                (float) atlasSprite.GetAnimationStartTime(), 
                atlasSprite);
            // The tint is applied to the quad before drawing; radians rotates it and the animation
            // start time comes from the sprite.
            quad.MultiplyColor(color);
            // The material is chosen here, just before Draw, from the ship's blueprint rules
            // according to validity.
            App.Graphics.SetToMaterial(valid ? this.ShipRules.Blueprints.Material : this.ShipRules.Blueprints.InvalidMaterial);
            App.Graphics.Draw(ref quad);
        }

        public string GetTooltipText()
        {
            var sb = new StringBuilder();
            // The name is XML-escaped inside bold tags, while the description below is inserted as
            // is, so it may carry its own markup.
            sb.AppendLine(string.Format("<b>{0}</b>", StringTools.EscapeForXml(this.Name)));
            sb.Append(string.Format("<green>{0}</green>", this.Cost.ToMoneyString()));
            if (!string.IsNullOrEmpty(this.Description))
            {
                sb.Append(string.Format("\n\n{0}", this.Description));
            }
            if (this.EditorHotkey.HasValue)
            {
                // Formatting the nullable uses the underlying ViKey's text, and this line is
                // reached only when a hotkey is set.
                sb.Append(string.Format("\n\nHotkey: {0}", this.EditorHotkey));
            }
            return sb.ToString();
        }
    }
}
