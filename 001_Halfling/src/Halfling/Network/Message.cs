/*
 * Reference-counted message drawn from an object pool: Alloc hands out an instance that owns one
 * reference, and the overload with arguments also fills its fields and retains the data.
 */
using System.Net;
using Halfling.Pooling;

namespace Halfling.Network
{
	public partial class Message : ReferenceCounted
	{
		static Message()
		{
			ObjectPool<Message>.Allocator = new Allocator<Message>(() => new Message());
			ObjectPool<Message>.NewBatchCount = 32;
		}

		protected Message() { }

		public static Message Alloc() {
			var result = ObjectPool<Message>.Alloc();
			result._refCount = 1;
			return result;
		}

		public static Message Alloc(MessageData data, MessengerID? senderID, IPEndPoint senderIPEP, IChannel sourceChannel, TransmitMode mode, byte streamIndex) {
			var result = Alloc();
			result.Data = data;
			result.Data?.Retain();
			result.SenderID = senderID;
			result.SenderIPEP = senderIPEP;
			result.SourceChannel = sourceChannel;
			result.Mode = mode;
			result.StreamIndex = streamIndex;
			return result;
		}

		protected override void Destroy() {
			if (Data != null) {
				Data.Release();
				Data = null;
			}
			SenderID = null;
			SenderIPEP = null;
			SourceChannel = null;
			Mode = TransmitMode.Reliable;
			StreamIndex = 0;
			// Every field is reset first, so the next Alloc receives a blank instance with no
			// leftover data reference.
			ObjectPool<Message>.Recycle(this);
		}
	}
}
