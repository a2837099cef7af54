#pragma warning disable IDE0060 // Unused parameters are for future use.

namespace Halfling.Network
{
	/// <summary>
	/// Describes whether and how a new connection was initiated.
	/// </summary>
	public partial class ConnectionResult
	{
		private ConnectionResult(ConnectionResponse response, RemoteConnection connection, Message message)
		{
			Response = response;
			Connection = connection;
			Message = message;
		}

		/// <summary>
		/// Prepares an approved result for a new incoming connection.
		/// </summary>
		/// <param name="connection">The new connection that was approved.</param>
		/// <param name="message">The optional response message.</param>
		/// <returns>A new <see cref="ConnectionResult"/> with result <see cref="ConnectionResponse.Accepted"/>.</returns>
		public static ConnectionResult CreateAccepted(RemoteConnection connection, Message message) => new ConnectionResult(ConnectionResponse.Accepted, connection, message);

		/// <summary>
		/// Prepares a denied result for a new incoming connection.
		/// </summary>
		/// <param name="message">The optional response message.</param>
		/// <returns>A new <see cref="ConnectionResult"/> with result <see cref="ConnectionResponse.Denied"/>.</returns>
		public static ConnectionResult CreateDenied(Message message) => new ConnectionResult(ConnectionResponse.Denied, null, message);

		/// <summary>
		/// Prepares a timed out result for a new incoming connection.
		/// </summary>
		/// <returns>A new <see cref="ConnectionResult"/> with result <see cref="ConnectionResponse.TimedOut"/>.</returns>
		public static ConnectionResult CreateTimedOut() => new ConnectionResult(ConnectionResponse.TimedOut, null, null);

		/// <summary>
		/// Prepares a canceled result for a new incoming connection.
		/// </summary>
		/// <returns>A new <see cref="ConnectionResult"/> with result <see cref="ConnectionResponse.Canceled"/>.</returns>
		public static ConnectionResult CreateCanceled() => new ConnectionResult(ConnectionResponse.Canceled, null, null);
	}
}
