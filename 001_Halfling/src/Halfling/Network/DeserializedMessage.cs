/*
 * Pooled message variant that also carries a deserialized object of type TObject, drawn from and
 * returned to a pool of its own closed generic type.
 */
using System.Net;
using Halfling.Pooling;

namespace Halfling.Network
{
	public partial class DeserializedMessage<TObject> : Message
	{
		static DeserializedMessage()
		{
			// Gives the pool for each closed TObject type the factory it uses when no recycled
			// instance is available.
			ObjectPool<DeserializedMessage<TObject>>.Allocator = new Allocator<DeserializedMessage<TObject>>(() => new DeserializedMessage<TObject>());
		}

		protected DeserializedMessage() { }

		public new static DeserializedMessage<TObject> Alloc() {
			var result = ObjectPool<DeserializedMessage<TObject>>.Alloc();
			// Whether new or recycled, the instance reaches the caller owning one reference.
			result._refCount = 1;
			return result;
		}

		public static DeserializedMessage<TObject> Alloc(TObject obj, MessageData data, MessengerID? senderID, IPEndPoint senderIPEP, IChannel sourceChannel, TransmitMode mode) {
			var result = Alloc();
			result.Data = data;
			// The message keeps its own reference to the data, which Destroy gives back.
			result.Data?.Retain();
			result.SenderID = senderID;
			result.SenderIPEP = senderIPEP;
			result.SourceChannel = sourceChannel;
			result.Mode = mode;
			result.Object = obj;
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
			// Clearing Object stops a pooled instance from keeping the deserialized object
			// reachable.
			Object = default(TObject);
			ObjectPool<DeserializedMessage<TObject>>.Recycle(this);
		}
	}
}
