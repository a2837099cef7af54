using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectBits;
using System;
using System.IO;

namespace Halfling.Network.Rpc
{
	/// <summary>Defines on who receives an RPC.</summary>
	public partial struct RpcReceivers : IGenericSerializable, IBinarySerializable, IBaseSerializable<BinarySerializer, BinaryWriter>
	{
		/// <summary>Sends the RPC to a single target.</summary>
		/// <param name="messengerID">The target to receive the RPC.</param>
		public static RpcReceivers Single(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.Single, messengerID);
		}
		/// <summary>Sends the RPC to all targets except the specified one.</summary>
		/// <param name="messengerID">The target to exclude.</param>
		public static RpcReceivers AllExcept(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.AllExcept, messengerID);
		}
		/// <summary>Sends the RPC to all other targets than the specified one.</summary>
		/// <param name="messengerId">The target to exclude.</param>
		public static RpcReceivers OthersExcept(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.OthersExcept, messengerID);
		}
		/// <summary>Sends the RPC to all clients except the specified one.</summary>
		/// <param name="messengerID">The client to exclude.</param>
		public static RpcReceivers ClientsExcept(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.ClientsExcept, messengerID);
		}
		/// <summary>Sends the RPC to all other clients than the specified one.</summary>
		/// <param name="messengerId">The client to exclude.</param>
		public static RpcReceivers OtherClientsExcept(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.OtherClientsExcept, messengerID);
		}
		/// <summary>Sends the RPC to all slaves except the specified one.</summary>
		/// <param name="messengerID">The slave to exclude.</param>
		public static RpcReceivers SlavesExcept(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.SlavesExcept, messengerID);
		}
		/// <summary>Sends the RPC to all slaves other than the specified one.</summary>
		/// <param name="messengerId">The slave to exclude.</param>
		public static RpcReceivers OtherSlavesExcept(MessengerID messengerID)
		{
			return new RpcReceivers(RpcMode.OtherSlavesExcept, messengerID);
		}

		/// <summary>Creates the predefined receiver sets.</summary>
		static RpcReceivers()
		{
			All = new RpcReceivers(RpcMode.All);
			Others = new RpcReceivers(RpcMode.Others);
			Server = new RpcReceivers(RpcMode.Server);
			Clients = new RpcReceivers(RpcMode.Clients);
			OtherClients = new RpcReceivers(RpcMode.OtherClients);
			Owner = new RpcReceivers(RpcMode.Owner);
			Slaves = new RpcReceivers(RpcMode.Slaves);
			OtherSlaves = new RpcReceivers(RpcMode.OtherSlaves);
			Self = new RpcReceivers(RpcMode.Self);
		}

		/// <summary>Creates a new instance with the specified mode and target.</summary>
		private RpcReceivers(RpcMode mode, MessengerID messengerId = default(MessengerID))
		{
			this.Mode = mode;
			this.MessengerID = messengerId;
		}
		/// <summary>Reads the object from a binary reader.</summary>
		[BinaryConstructor, ObjectBitsConstructor]
		public RpcReceivers(BinaryReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");
			this.Mode = (RpcMode)reader.ReadByte();
			switch (this.Mode)
			{
				case RpcMode.AllExcept:
				case RpcMode.OthersExcept:
				case RpcMode.ClientsExcept:
				case RpcMode.OtherClientsExcept:
				case RpcMode.SlavesExcept:
				case RpcMode.OtherSlavesExcept:
				case RpcMode.Single:
					this.MessengerID = reader.ReadMessengerID();
					break;
				default:
					this.MessengerID = MessengerID.Zero;
					break;
			}
		}
		/// <summary>Reads the object from a binary reader.</summary>
		public RpcReceivers(BinaryReader reader, out byte customFlags)
		{
			if (reader == null) throw new ArgumentNullException("reader");
			byte flags = reader.ReadByte();
			this.Mode = (RpcMode)(flags & 0x0F);
			customFlags = (byte)(flags & 0xF0);
			switch (this.Mode)
			{
				case RpcMode.AllExcept:
				case RpcMode.OthersExcept:
				case RpcMode.ClientsExcept:
				case RpcMode.OtherClientsExcept:
				case RpcMode.SlavesExcept:
				case RpcMode.OtherSlavesExcept:
				case RpcMode.Single:
					this.MessengerID = reader.ReadMessengerID();
					break;
				default:
					this.MessengerID = MessengerID.Zero;
					break;
			}
		}
		/// <summary>Reads the object from a generic reader.</summary>
		[GenericConstructor]
		RpcReceivers(GenericSerialReader reader)
		{
			if (reader == null) throw new ArgumentNullException("reader");
			this.Mode = reader.ReadFromPath<RpcMode>("Mode");
			switch (this.Mode)
			{
				case RpcMode.AllExcept:
				case RpcMode.OthersExcept:
				case RpcMode.ClientsExcept:
				case RpcMode.OtherClientsExcept:
				case RpcMode.SlavesExcept:
				case RpcMode.OtherSlavesExcept:
				case RpcMode.Single:
					this.MessengerID = reader.ReadFromPath<MessengerID>("MessengerID");
					break;
				default:
					this.MessengerID = MessengerID.Zero;
					break;
			}
		}

		/// <summary>Used when comparing.</summary>
		public override bool Equals(object obj)
		{
			if (obj is RpcReceivers)
			{
				RpcReceivers rpcReceivers = (RpcReceivers)obj;
				return this.Equals(rpcReceivers);
			}
			else return false;
		}
		/// <summary>Used when comparing.</summary>
		public bool Equals(RpcReceivers rpcReceivers)
		{
			return
				this.Mode == rpcReceivers.Mode &&
				this.MessengerID == rpcReceivers.MessengerID;
        }
		/// <summary>Used when comparing.</summary>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + this.Mode.GetHashCode();
			hash = hash * 23 + this.MessengerID.GetHashCode();
			return hash;
		}
		/// <summary>Returns a nice human-readable string for this object.</summary>
		public override string ToString()
		{
			switch (this.Mode)
			{
				case RpcMode.All:
					return "{All}";
				case RpcMode.AllExcept:
					return string.Format("{{All Except: {0}}}", this.MessengerID);
				case RpcMode.Others:
					return "{Others}";
				case RpcMode.OthersExcept:
					return string.Format("{{Others Except: {0}}}", this.MessengerID);
				case RpcMode.Server:
					return "{Server}";
				case RpcMode.Clients:
					return "{Clients}";
				case RpcMode.ClientsExcept:
					return string.Format("{{Clients Except: {0}}}", this.MessengerID);
				case RpcMode.OtherClients:
					return "{Other Clients}";
				case RpcMode.OtherClientsExcept:
					return string.Format("{{Other Clients Except: {0}}}", this.MessengerID);
				case RpcMode.Owner:
					return "{Owner}";
				case RpcMode.Slaves:
					return "{Slaves}";
				case RpcMode.SlavesExcept:
					return string.Format("{{Slaves Except: {0}}}", this.MessengerID);
				case RpcMode.OtherSlaves:
					return "{Other Slaves}";
				case RpcMode.OtherSlavesExcept:
					return string.Format("{{Other Slaves Except: {0}}}", this.MessengerID);
				case RpcMode.Self:
					return "{Self}";
				case RpcMode.Single:
					return string.Format("{{Single Receiver: {0}}}", this.MessengerID);
				default:
					throw new NotSupportedException(string.Format("Unknown RpcMode '{0}'.", this.Mode));
			}
		}

		/// <summary>Writes this object to a binary writer.</summary>
		public void WriteTo(BinaryWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");
			writer.Write((byte)this.Mode);
			switch (this.Mode)
			{
				case RpcMode.AllExcept:
				case RpcMode.OthersExcept:
				case RpcMode.ClientsExcept:
				case RpcMode.OtherClientsExcept:
				case RpcMode.SlavesExcept:
				case RpcMode.OtherSlavesExcept:
				case RpcMode.Single:
					writer.Write(this.MessengerID);
					break;
			}
		}
		/// <summary>Writes this object to a binary writer, together with custom flags.</summary>
		public void WriteTo(BinaryWriter writer, byte customFlags)
		{
			if (writer == null) throw new ArgumentNullException("writer");
			customFlags &= 0xF0;
			writer.Write((byte)((byte)this.Mode | customFlags));
			switch (this.Mode)
			{
				case RpcMode.AllExcept:
				case RpcMode.OthersExcept:
				case RpcMode.ClientsExcept:
				case RpcMode.OtherClientsExcept:
				case RpcMode.SlavesExcept:
				case RpcMode.OtherSlavesExcept:
				case RpcMode.Single:
					writer.Write(this.MessengerID);
					break;
			}
		}
		/// <summary>Writes the object to a generic writer.</summary>
		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			if (writer == null) throw new ArgumentNullException("writer");
			writer.WriteToPath("Mode", (byte)this.Mode);
			switch (this.Mode)
			{
				case RpcMode.AllExcept:
				case RpcMode.OthersExcept:
				case RpcMode.ClientsExcept:
				case RpcMode.OtherClientsExcept:
				case RpcMode.SlavesExcept:
				case RpcMode.OtherSlavesExcept:
				case RpcMode.Single:
					writer.WriteToPath("MessengerID", this.MessengerID);
					break;
			}
		}
		/// <summary>Writes this object to a binary writer.</summary>
		void IBaseSerializable<BinarySerializer, BinaryWriter>.WriteTo(
			BinarySerializer s, BinaryWriter writer, ProgressTracker progressTracker)
		{
			this.WriteTo(writer);
		}
		/// <summary>Writes the object to ObjectBits.</summary>
		void IBaseSerializable<ObjectBitsSerializer, Halfling.ObjectBits.OBNode>.WriteTo(
			ObjectBitsSerializer s, Halfling.ObjectBits.OBNode node, ProgressTracker progressTracker)
		{
			using (BinaryWriter writer = node.GetDataWriter())
			{
				writer.Write((byte)this.Mode);
				writer.Write(this.MessengerID);
			}
		}

		/// <summary>Two instances are equal if all of their values are the same.</summary>
		public static bool operator ==(RpcReceivers left, RpcReceivers right)
		{
			return left.Equals(right);
		}
		/// <summary>Two instances are equal if all of their values are the same.</summary>
		public static bool operator !=(RpcReceivers left, RpcReceivers right)
		{
			return !left.Equals(right);
		}
	}

	/// <summary>Provides information about a remotely requested value change.</summary>
	public partial class RpcValueChangeRequestedEventArgs<TValue> : EventArgs
	{
		/// <summary>Creates a new instance of this object.</summary>
		/// <param name="currentValue">The current value.</param>
		/// <param name="newValue">The new value, which may be changed.</param>
		/// <param name="rpcInfo">Information about the target that requested the change.</param>
		public RpcValueChangeRequestedEventArgs(TValue currentValue, TValue newValue, RpcInfo rpcInfo)
		{
			if (rpcInfo == null) throw new ArgumentNullException("rpcInfo");
			this.CurrentValue = currentValue;
			this.NewValue = newValue;
			this.RpcInfo = rpcInfo;
		}

		/// <summary>Sets the new value to the same as the current value.</summary>
		public void Reject()
		{
			this.NewValue = this.CurrentValue;
		}
	}
}
