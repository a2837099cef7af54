#region Using Statements

using System;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of ObjectID: its parts.
	/// </summary>
	public partial struct ObjectID : IEquatable<ObjectID>, IComparable<ObjectID>
	{
		/// <summary>
		/// The ObjectID that identifies no object.
		/// </summary>
		public static readonly ObjectID None;

		/// <summary>
		/// Gets the ID of the Messenger that owns the object.
		/// </summary>
		public MessengerID OwnerID { get; private set; }

		/// <summary>
		/// Gets the index of the object among its owner's objects.
		/// </summary>
		public int ObjectIndex { get; private set; }
	}
}
