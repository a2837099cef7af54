namespace Halfling.Network
{
	/// <summary>
	///     A class which conveys information about a connection request.
	/// </summary>
	public class ConnectionResult
	{
		public ConnectionResponse Response { get; private set; }
		public RemoteConnection Connection { get; private set; }
		public Message Message { get; private set; }

		private ConnectionResult(ConnectionResponse response, RemoteConnection connection, Message message)
		{
			Response = response;
			Connection = connection;
			Message = message;
		}

		/// <summary>
		///		Returns a new accepted <see cref="ConnectionResult"/>.
		/// </summary>
		/// <param name="connection">
		///		The newly-created <see cref="RemoteConnection"/> that the client
		///		received.
		/// </param>
		/// <param name="message">
		///		The message that contains response data from the bind point host.
		/// </param>
		/// <returns>
		///		A new <see cref="ConnectionResult"/>.
		/// </returns>
		public static ConnectionResult CreateAccepted(RemoteConnection connection, Message message)
		{
			return new ConnectionResult(ConnectionResponse.Accepted, connection, message);
		}

		/// <summary>
		///		Returns a new denied <see cref="ConnectionResult"/>.
		/// </summary>
		/// <param name="message">
		///		The message that contains response data from the bind point host.
		/// </param>
		/// <returns>
		///		A new <see cref="ConnectionResult"/>.
		/// </returns>
		public static ConnectionResult CreateDenied(Message message)
		{
			return new ConnectionResult(ConnectionResponse.Denied, null, message);
		}

		/// <summary>
		///		Returns a new timed out <see cref="ConnectionResult"/>.
		/// </summary>
		public static ConnectionResult CreateTimedOut()
		{
			return new ConnectionResult(ConnectionResponse.TimedOut, null, null);
		}

		/// <summary>
		///		Returns a new canceled <see cref="ConnectionResult"/>.
		/// </summary>
		public static ConnectionResult CreateCanceled()
		{
			return new ConnectionResult(ConnectionResponse.Canceled, null, null);
		}
	}
}
