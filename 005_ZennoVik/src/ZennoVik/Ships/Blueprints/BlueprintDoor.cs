/*
 * Represents a door in a ship blueprint that shows one of two quads depending on whether it is
 * valid, and that can be linked to a physical door. The quads are created when the component is
 * attached to a scene node and released when it detaches. Between those two points, changing
 * IsValid moves the orientation's blueprint sprite from one quad to the other and raises
 * IsValidChanged. OnMatched and OnUnmatched set or clear the linked physical door and raise
 * Matched or Unmatched.
 */
using Halfling.Geometry;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Rendering;
using System;

namespace ZennoVik.Ships.Blueprints
{
    class BlueprintDoor : CommonBaseDoor
    {
        /// <summary>
        /// Raised only when IsValid actually changes value. Repeated assignments of the same value
        /// do not raise it.
        /// </summary>
        public event EventHandler<EventArgs> IsValidChanged;



        //
        //public fields
        //

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                // Because of this guard, assigning the current value leaves both quads and the
                // event untouched.
                if (value != _isValid)
                {
                    _isValid = value;
                    if (value)
                    {
                        // At most one of the two quads holds the sprite at a time. The setter
                        // writes to both quad fields directly, so a changing assignment relies on
                        // the component being attached.
                        _validQuad.Sprite =
                            Rules.GetBlueprintAtlasSprite(
                                Location.Orientation);
                        _invalidQuad.Sprite = null;
                    }
                    else
                    {
                        _validQuad.Sprite = null;
                        _invalidQuad.Sprite =
                            Rules.GetBlueprintAtlasSprite(
                                Location.Orientation);
                    }

                    IsValidChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Null until OnMatched supplies a door, and set back to null by OnUnmatched.
        /// </summary>
        public Door MatchingPhysicalDoor { get; private set; }

        public event EventHandler<EventArgs> Matched;
        public event EventHandler<EventArgs> Unmatched;



        //
        //constructors
        //

        public BlueprintDoor(DoorRules rules, DoorLocation loc)
            : base(rules, loc)
        {
        }



        //
        //methods
        //

        public void OnMatched(Door matchingDoor)
        {
            // The link is stored before Matched is raised, so handlers can already read
            // MatchingPhysicalDoor.
            MatchingPhysicalDoor = matchingDoor;
            Matched?.Invoke(this, EventArgs.Empty);
        }

        public void OnUnmatched()
        {
            MatchingPhysicalDoor = null;
            Unmatched?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each quad is registered with its own renderer collection, one for valid and one for
        /// invalid door quads. The initial sprite is chosen from the current _isValid, which starts
        /// true.
        /// </summary>
        protected override void OnComponentAttached(Halfling.Scene.Dim2.Node node)
        {
            _validQuad = new ManagedShipQuad(
                Ship.BlueprintRenderer.DoorQuads,
                IsValid ?
                    Rules.GetBlueprintAtlasSprite(Location.Orientation) :
                    null,
                false,
                Location.Center, Vector2D.Zero, Direction.Zero,
                Ship.Root?.Clock);
            // The invalid quad receives the sprite only when the door is currently invalid.
            _invalidQuad = new ManagedShipQuad(
                Ship.BlueprintRenderer.InvalidDoorQuads,
                IsValid ?
                    null :
                    Rules.GetBlueprintAtlasSprite(Location.Orientation),
                false,
                Location.Center, Vector2D.Zero, Direction.Zero,
                Ship.Root?.Clock);
        }

        protected override void OnComponentDetaching(Halfling.Scene.Dim2.Node node)
        {
            // Each Sprite is set to null, the same state the setter uses to hide a quad, before
            // the quad reference is released.
            _validQuad.Sprite = null;
            _validQuad = null;
            _invalidQuad.Sprite = null;
            _invalidQuad = null;
        }



        //
        //private fields
        //

        private bool _isValid = true;

        private ManagedShipQuad _validQuad;
        private ManagedShipQuad _invalidQuad;
    }
}
