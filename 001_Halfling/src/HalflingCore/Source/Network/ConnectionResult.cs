using Halfling.Serialization.Binary;
using System.Linq;

namespace Halfling.Network
{
  /// <summary>
  /// Indicates the result of an attempt to connect.
  /// </summary>
  public partial class ConnectionResult
  {
    private ConnectionResult(ConnectionResponse response, RemoteConnection connection, Message message)
    {
      this.Response = response;
      this.Connection = connection;
      this.Message = message;
    }

    /// <summary>
    /// Returns a new accepted negotiation result.
    /// </summary>
    /// <param name="connection">The new connection.</param>
    /// <param name="message">The acceptance message from the server.</param>
    /// <returns>The negotiation result.</returns>
    public static ConnectionResult CreateAccepted(RemoteConnection connection, Message message)
    {
      return new ConnectionResult(ConnectionResponse.Accepted, connection, message);
    }

    /// <summary>
    /// Returns a new denied negotiation result.
    /// </summary>
    /// <param name="message">The denial message from the server.</param>
    /// <returns>The negotiation result.</returns>
    public static ConnectionResult CreateDenied(Message message)
    {
      return new ConnectionResult(ConnectionResponse.Denied, null, message);
    }

    /// <summary>
    /// Returns a new timed out negotiation result.
    /// </summary>
    /// <returns>The negotiation result.</returns>
    public static ConnectionResult CreateTimedOut()
    {
      return new ConnectionResult(ConnectionResponse.TimedOut, null, null);
    }

    /// <summary>
    /// Returns a new canceled negotiation result.
    /// </summary>
    /// <returns>The negotiation result.</returns>
    public static ConnectionResult CreateCanceled()
    {
      return new ConnectionResult(ConnectionResponse.Canceled, null, null);
    }
  }
}
