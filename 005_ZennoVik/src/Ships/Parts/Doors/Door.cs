/*
 * Draws one ship door as two quads, a visible sprite on the doors layer and a stencil sprite on
 * the stencil layer, and swaps the visible sprite between open and closed as callers open and
 * close the door. Open and Close share a counter so several callers can hold the door open at
 * once. Only the 0-to-1 and 1-to-0 transitions change the sprite, and each swap shifts the
 * animation start so the new animation picks up where the old one had reached.
 */
using System;
using Halfling.Geometry;
using Halfling.Timing;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Doors
{
  /// <summary>
  /// A door on a ship.
  /// </summary>
  class Door : CommonBaseDoor
  {
    #region Construction

    /// <summary>
    /// Blanket constructor.
    /// </summary>
    public Door(DoorLocation loc, Ship ship)
      : base(loc, ship)
    {
      // The door starts with its closed sprite, and both quads sit at the location's center.
      _quad = new ManagedShipQuad(ship.Renderer.GetLayerQuads(ship.Doors.Rules.Layer),
        this.Rules.GetAtlasSprite(loc.Orientation, false), false, loc.Center);
      _stencilQuad = new ManagedShipQuad(ship.Renderer.GetLayerQuads(ship.Doors.Rules.StencilLayer),
        this.Rules.GetStencilAtlasSprite(loc.Orientation), false, loc.Center);
    }

    #endregion Construction

    #region Operations

    /// <summary>
    /// Increments the open count of the door, playing the opening animation
    /// if the count goes from 0 to 1.
    /// </summary>
    public void Open()
    {
      _openCount++;

      if(_openCount == 1 && this.Ship != null)
      {
        AtlasSprite openSprite = this.Rules.GetAtlasSprite(base.Location.Orientation, true);
        _quad.Sprite = openSprite;
        AtlasSprite closedSprite = this.Rules.GetAtlasSprite(base.Location.Orientation, false);
        Time curTime = Ship.GameRoot.Clock.Time;
        // Example: a 0.4 s closing animation that started 0.1 s ago gives portion 0.25; with a 0.4
        // s opening animation the start moves 0.3 s back, so opening resumes 75% through, matching
        // a door that was only a quarter closed.
        float portion = Halfling.Mathx.InverseLerp(_quad.AnimationStartTime, _quad.AnimationStartTime + closedSprite.AnimationDuration, curTime);
        _quad.AnimationStartTime = curTime - (1f - portion) * openSprite.AnimationDuration;
      }
    }

    /// <summary>
    /// Decrements the open count of the door, playing the closing animation
    /// if the count goes from 1 to 0.
    /// </summary>
    public void Close()
    {
      _openCount--;
      // Each Open must be matched by exactly one Close; an extra Close throws.
      if(_openCount < 0)
      {
        throw new InvalidOperationException("Door.Close() called too many times.");
      }
      if(_openCount == 0 && this.Ship != null)
      {
        AtlasSprite closedSprite = this.Rules.GetAtlasSprite(base.Location.Orientation, false);
        _quad.Sprite = closedSprite;
        AtlasSprite openSprite = this.Rules.GetAtlasSprite(base.Location.Orientation, true);
        Time curTime = Ship.GameRoot.Clock.Time;
        float portion = Halfling.Mathx.InverseLerp(_quad.AnimationStartTime, _quad.AnimationStartTime + openSprite.AnimationDuration, curTime);
        _quad.AnimationStartTime = curTime - (1f - portion) * closedSprite.AnimationDuration;
      }
    }

    protected override void OnRemovedFromShip()
    {
      _quad.Sprite = null;
      _stencilQuad.Sprite = null;
    }

    #endregion Operations

    #region Data Members

    private readonly ManagedShipQuad _quad;
    private readonly ManagedShipQuad _stencilQuad;
    private int _openCount;

    #endregion Data Members
  }
}
