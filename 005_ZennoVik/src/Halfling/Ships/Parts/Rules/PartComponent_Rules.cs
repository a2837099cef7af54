/*
 * Defines the abstract base for a part component's rules, which are serializable and
 * portable-hashable settings plus hooks for subclasses. Each subclass names the component types it
 * produces and builds a component for a given part. The rendering hooks default to doing nothing:
 * render order 0, no sprites and an empty overlay. The placement hooks default to the part's
 * center with no rotation.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts
{
    [ReflectivePortableHashable]
    [ReflectiveSerializable(Explicit = true)]
    internal abstract class PartComponentRules
    {
        #region Saver
        [ObjectSaver]
        public IObjectSaver Saver;
        #endregion

        #region ExistenceStates
        [Serial(Optional = true, DefaultValue = PartComponentExistenceStates.Normal)]
        public PartComponentExistenceStates ExistenceStates;
        #endregion

        #region ID
        public string ID;
        #endregion

        public abstract IEnumerable<Type> ComponentTypes { get; }
        public abstract PartComponent CreateComponent(Part part);
        public virtual int GetRenderOrder(ShipRules shipRules)
        {
            return 0;
        }
        public virtual IEnumerable<AtlasSprite> GetAtlasSprites(string layerName)
        {
            yield break;
        }
        public virtual void DrawOverlay(
            PartRules part, Vector2D shipCenter, Vector2D rulesCenter, float radians, Color color,
            System.Collections.Generic.IDictionary<string, ShipRenderLayerRules> layers,
            Shader overrideShader = null)
        {}

        public virtual Vector2D GetTotalLocation(PartRules part)
        {
            if (part == null)
                throw new ArgumentNullException(nameof(part));
            // Half the part's size gives its center, so a 3x2 part yields (1.5, 1). A null part
            // throws instead.
            return (Vector2D)part.Size / 2;
        }
        public virtual Direction GetTotalRotation(PartRules part)
        {
            return Direction.Zero;
        }
    }
}
