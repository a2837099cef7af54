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
			var message = MessageData.Alloc(0);

			var stream = message.GetStream(true);
			stream.SetLength(length);
			reader.Read(stream.GetBuffer(), 0, (int)length);

			return message;
		}

		public object Read(Halfling.Serialization.ObjectBits.ObjectBitsSerializer s, Halfling.ObjectBits.OBNode node, Type type, Halfling.Serialization.ProgressTracker progressTracker)
		{
			return Read(null, node.GetDataReader(), type, progressTracker);
		}

		public object Read(Halfling.Serialization.ObjectText.ObjectTextSerializer s, Halfling.ObjectText.IOTNode node, Type type, Halfling.Serialization.ProgressTracker progressTracker)
		{
			throw new NotSupportedException("A MessageData has no ObjectText form.");
		}
		#endregion
	}
}
