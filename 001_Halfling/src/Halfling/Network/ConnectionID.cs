using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Utilities;
using System;

namespace Halfling.Network
{
	/// <summary>
	/// Uniquely identifies a <see cref="Connection" />,
	/// a tuple of <see cref="Messenger.ID" /> and an incrementing <see cref="Connection.SessionID">session ID</see>.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	public struct ConnectionID : IEquatable<ConnectionID>, IComparable<ConnectionID>
	{
		/// <summary>
		/// The ID of the <see cref="Messenger" /> that created this <see cref="Connection" />.
		/// </summary>
		[Serial]
		[PortableHash]
		public int MessengerID;

		/// <summary>
		/// An incrementing session ID unique to a single <see cref="Messenger.ID">Messenger</see> instance.
		/// </summary>
		[Serial]
		[PortableHash]
		public short SessionID;

		public ConnectionID(int messengerID, short sessionID)
		{
			MessengerID = messengerID;
			SessionID = sessionID;
		}

		public override bool Equals(object obj)
		{
			return obj is ConnectionID && Equals((ConnectionID)obj);
		}

		public bool Equals(ConnectionID cid)
		{
			return MessengerID == cid.MessengerID && SessionID == cid.SessionID;
		}

		public override int GetHashCode()
		{
			int h = 17;
			h = h * 23 + MessengerID.GetHashCode();
			h = h * 23 + SessionID.GetHashCode();
			return h;
		}

		public int CompareTo(ConnectionID cid)
		{
			int cmp = MessengerID.CompareTo(cid.MessengerID);
			if (cmp == 0)
			{
				return SessionID.CompareTo(cid.SessionID);
			}
			return cmp;
		}

		public override string ToString()
		{
			return $"{{MessengerID={MessengerID},SessionID={SessionID}}}";
		}

		public static bool operator ==(ConnectionID cid1, ConnectionID cid2)
		{
			return cid1.Equals(cid2);
		}

		public static bool operator !=(ConnectionID cid1, ConnectionID cid2)
		{
			return !cid1.Equals(cid2);
		}
	}
}
