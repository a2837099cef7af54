using System;

using Halfling.IO;
using Halfling.Network;
using Halfling.Serialization.Binary;

namespace Halfling.Network
{
	/// <summary>
	///     Provides a deserialization procedure for a <see cref="MessageData"/> object.
	/// </summary>
	public class MessageDataDeserializer : IBinaryDeserializer
	{
		/// <summary>
		///     A singular instance of this class, since an instance of this class is suitable
		///     for deserializing all <see cref="MessageData"/> objects.
		/// </summary>
		public static readonly MessageDataDeserializer Instance = new MessageDataDeserializer();

		/// <summary>
		///     Prevents a default instance of the <see cref="MessageDataDeserializer"/> class from being created.
		/// </summary>
		private MessageDataDeserializer()
		{
		}

		#region IBinaryDeserializer Members
		public bool CanRead(Type type)
		{
			return type == typeof(MessageData);
		}

		public object Read(BinarySerializer s, System.IO.BinaryReader reader, Type type, Halfling.Serialization.ProgressTracker progressTracker)
		{
			var length = reader.ReadVariableLengthUInt32();
			var message = MessageData.GetRecycled(0);

			var stream = message.GetStream(true);
			stream.SetLength(length);
			reader.Read(stream.GetBuffer(), 0, (int)length);

			return message;
		}
		#endregion
	}
}
