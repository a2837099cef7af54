/*
 * Draws a door on the ship's blueprint as a managed quad in the blueprint renderer's door quad
 * list. The quad's sprite is chosen from the door's orientation and placed at the door's center,
 * and removing the door from the ship blanks that sprite.
 */
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;
using Halfling.Atlases;
using Halfling.Geometry;
using Halfling.Timing;

namespace ZennoVik.Ships.Blueprints
{
    internal class BlueprintDoor : CommonBaseDoor
    {
        #region Interface

        #endregion

        #region Implementation
        readonly ManagedShipQuad _quad;

        public BlueprintDoor(DoorLocation loc, Ship ship) : base(loc, ship)
        {
            _quad = new ManagedShipQuad(ship.BlueprintRenderer.DoorQuads, Rules.GetBlueprintAtlasSprite(loc.Orientation), false, loc.Center, Vector2D.Zero, Direction.Zero, Time.MinValue);
        }
        protected override void OnRemovedFromShip()
        {
            _quad.Sprite = null;
        }
        #endregion
    }
}
