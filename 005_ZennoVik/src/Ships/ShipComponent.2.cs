/*
 * Base for components that may be attached only to Ship nodes, either networked themselves or
 * paired with a separate networked proxy that holds their network identity. Serialization writes
 * the reflective fields, then an object index taken from whichever object holds that identity.
 * Attaching runs the subclass hook first, then copies the ship's owner to this component and the
 * proxy and records the ship. Detaching unlinks the proxy and clears Ship before the subclass hook
 * runs.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.PortableHashing;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships
{
  /// <summary>
  /// Components that are attached to ship dims
  /// </summary>
  [ReflectiveSerializable(Explicit = true)]
  internal abstract class ShipComponent : NetworkedComponent
  {
    #region Properties

    /// <summary>
    /// The ship attached to this component
    /// </summary>
    public Ship Ship { get; private set; }

    /// <summary>
    /// The root node for the game instance
    /// </summary>
    public Game.GameRoot GameRoot => this.RootNode as Game.GameRoot;

    /// <summary>
    /// Proxy object for this component if attached
    /// </summary>
    public NetworkedComponent NetworkProxy { get; private set; }

    /// <summary>
    /// The flag goes to the base constructor and is also set on NetworkingEnabled.
    /// </summary>
    protected ShipComponent(bool enableNetworking = false)
      : base(enableNetworking: enableNetworking)
    {
      this.NetworkingEnabled = enableNetworking;
    }

    /// <summary>
    /// With a proxy, this component itself is not networked. Its RPCs are registered on the proxy
    /// under the "ProxyMaster." prefix.
    /// </summary>
    protected ShipComponent(NetworkedComponent networkProxy)
      : this(false)
    {
      if (networkProxy == null) throw new ArgumentNullException(nameof(networkProxy));
      this.NetworkProxy = networkProxy;
      this.NetworkProxy.RegisterRpcsFor(this, "ProxyMaster.");
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Serializes data for the component
    /// </summary>
    public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
    {
      if (writer == null) throw new ArgumentNullException(nameof(writer));
      writer.ReflectiveWrite(this);

      // With neither networking nor a proxy, no ObjectIndex entry is written. ReadFrom then reads
      // none, so the writing and reading sides must have the same networking and proxy setup.
      if (this.NetworkingEnabled)
      {
        writer.Write("ObjectIndex", this.ObjectID.ObjectIndex);
      }
      else if (this.NetworkProxy != null)
      {
        writer.Write("ObjectIndex", this.NetworkProxy.ObjectID.ObjectIndex);
      }
    }

    /// <summary>
    /// Deserializes data for the component
    /// </summary>
    public virtual void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
    {
      if (reader == null) throw new ArgumentNullException(nameof(reader));
      reader.ReflectiveRead(this);

      // This mirrors WriteTo: the index goes to this component or to its proxy, and nothing is
      // read when neither holds network identity.
      if (this.NetworkingEnabled)
      {
        this.ObjectIndex = reader.Read<int>("ObjectIndex");
      }
      else if (this.NetworkProxy != null)
      {
        this.NetworkProxy.ObjectIndex = reader.Read<int>("ObjectIndex");
      }
    }

    #endregion

    #region Attach Info

    /// <summary>
    /// Called when this component is being attached to a ship node.
    /// </summary>
    protected sealed override void OnComponentAttaching(Node node)
    {
      var ship = node as Ship;
      if (ship == null) throw new InvalidOperationException("Attempted to attach a ShipComponent to a non-ship node.");

      // The hook runs before OwnerID and Ship are assigned, so overrides must use the ship
      // parameter rather than this.Ship.
      this.OnShipComponentAttaching(ship);

      this.OwnerID = ship.OwnerID;
      if (this.NetworkProxy != null)
      {
        this.NetworkProxy.OwnerID = ship.OwnerID;
        this.NetworkProxy.Node = ship;
      }

      this.Ship = ship;
    }

    protected virtual void OnShipComponentAttaching(Ship ship) { }

    protected sealed override void OnComponentDetached(Node node)
    {
      if (this.NetworkProxy != null)
      {
        this.NetworkProxy.Node = null;
      }

      var ship = this.Ship;
      this.Ship = null;

      // Ship is already null here, so the override gets the former ship only through its
      // parameter.
      this.OnShipComponentDetached(ship);
    }

    protected virtual void OnShipComponentDetached(Ship ship) { }

    #endregion
  }
}
