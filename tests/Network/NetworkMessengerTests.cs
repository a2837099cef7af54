/*
 * Tests NetworkMessenger and in-memory Messenger pairs: channel splitting, serialized channels,
 * closing and reconnecting, stream reads, and real UDP sessions on loopback ports that the OS
 * assigns. In-memory tests join a pair with ConnectTo and then poll b once, so the connection
 * exists on both sides before any traffic. UDP tests drive both messengers with Pump until a
 * condition holds or a time limit passes. They shut both messengers down in finally, so the
 * sockets are closed even when an assertion fails.
 */
using System.Threading.Tasks;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using Halfling.Geometry;
using Halfling.Network;
using Halfling.Serialization.Binary;
using Xunit;

namespace Halfling.Tests.Network
{
	/// <summary>
	/// The messenger that GenericApp creates, message splitting, and UDP sessions on the loopback address only.
	/// </summary>
	public class NetworkMessengerTests
	{
		/// <summary>
		/// Port 0 lets the OS pick a free port. The socket is then handed to InitializeNetworking,
		/// unlike the servers below, which get their socket through the constructor.
		/// </summary>
		static NetworkMessenger CreateOnLoopback(int appID)
		{
			var messenger = new NetworkMessenger();
			var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			messenger.InitializeNetworking(appID, new NonVirtualSocket(udp, null, true));
			return messenger;
		}

		static IPEndPoint LoopbackEndPointOf(UdpClient udp)
		{
			// LocalEndPoint reports the port the OS assigned; it is paired with the loopback
			// address to give a target the other messenger can send to.
			return new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
		}

		/// <summary>
		/// done is checked before each round, and each round polls every messenger once and then
		/// sleeps 5 ms. On timeout the method returns quietly, so callers must assert the condition
		/// themselves afterwards.
		/// </summary>
		static void Pump(Func<bool> done, double seconds, params Messenger[] messengers)
		{
			var watch = Stopwatch.StartNew();
			while (!done() && watch.Elapsed.TotalSeconds < seconds)
			{
				foreach (var m in messengers)
					m.SendReceiveMessages();
				Thread.Sleep(5);
			}
		}

		[Fact]
		public async Task TheAppsMessengerPollsWithNoSocketAndRefusesToConnect()
		{
			// No app ID and no socket are given here, so polling must do nothing and ConnectTo
			// must fail through its task.
			var messenger = new NetworkMessenger();

			for (int i = 0; i < 3; i++)
				messenger.SendReceiveMessages();

			Assert.Equal(NetworkMessengerState.NotInitialized, messenger.State);
			Assert.Equal(0, messenger.ConnectionCount);
			await Assert.ThrowsAsync<InvalidOperationException>(() => messenger.ConnectTo(new IPEndPoint(IPAddress.Loopback, 9), null));
		}

		[Fact]
		public void SplitterDeliversToTheChannelNamedInTheMessageAndRejectsUnopenedOnes()
		{
			var a = new Messenger();
			var b = new Messenger();
			a.ConnectTo(b);
			// b learns of the connection only when it polls.
			b.SendReceiveMessages();
			// Both sides split their multicaster by a channel byte carried in each message; the
			// receiving side routes by that byte to the channel it opened.
			var sendSide = new ChannelSplitter8(a.Multicaster, 0);
			var receiveSide = new ChannelSplitter8(b.Multicaster, 0);
			var channel3 = receiveSide.OpenChannel(3);
			var channel4 = receiveSide.OpenChannel(4);

			var data = MessageData.Alloc();
			data.GetWriter(true).Write("hello");
			sendSide.OpenChannel(3).SendMessage(data);
			// The reference is released before SendMessages, yet the string still arrives below.
			data.Release();
			a.SendMessages();
			b.ReceiveMessages();

			Assert.Equal(1, channel3.QueuedMessageCount);
			Assert.Equal(0, channel4.QueuedMessageCount);
			Assert.Equal("hello", channel3.DequeueMessage().Data.GetReader(true).ReadString());

			var stray = MessageData.Alloc();
			// Channel 5 is opened only on the sending side, so the receiver has no channel for it
			// and ReceiveMessages throws.
			sendSide.OpenChannel(5).SendMessage(stray);
			stray.Release();
			a.SendMessages();
			Assert.Throws<RoutingException<byte>>(() => b.ReceiveMessages());
		}

		/// <summary>
		/// Fields of several kinds (int, string, enum, list, MessengerID, Matrix) so one round trip
		/// checks each through BinarySerializer.
		/// </summary>
		public class Order
		{
			public int Count;
			public string Name;
			public TransmitMode Mode;
			public List<int> Parts;
			public MessengerID From;
			public Matrix Transform;
		}

		[Fact]
		public void SerializedChannelCarriesAnObjectThroughTheAppsBinarySerializer()
		{
			var a = new Messenger();
			var b = new Messenger();
			a.ConnectTo(b);
			b.SendReceiveMessages();
			var serializer = new BinarySerializer();
			// Both ends use channel 1 and the same serializer instance.
			var sendSide = new SerializedChannel<Order>(new ChannelSplitter8(a.Multicaster, 0).OpenChannel(1), serializer);
			var receiveSide = new SerializedChannel<Order>(new ChannelSplitter8(b.Multicaster, 0).OpenChannel(1), serializer);
			var from = MessengerID.NewRandom();

			sendSide.SendMessage(new Order { Count = 3, Name = "dock", Mode = TransmitMode.Unreliable, Parts = new List<int> { 4, 5 },
				From = from, Transform = Matrix.Translation(1, 2, 3) });
			a.SendMessages();
			b.ReceiveMessages();

			var order = receiveSide.DequeueMessage().Object;
			Assert.Equal(3, order.Count);
			Assert.Equal("dock", order.Name);
			Assert.Equal(TransmitMode.Unreliable, order.Mode);
			Assert.Equal(new[] { 4, 5 }, order.Parts);
			Assert.Equal(from, order.From);
			Assert.Equal(Matrix.Translation(1, 2, 3), order.Transform);
		}

		[Fact]
		public void LoopbackSessionConnectsAndDeliversAReliableMessage()
		{
			var serverUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			var server = new NetworkMessenger(77, new NonVirtualSocket(serverUdp, null, true));
			// Same app ID 77 as the server, so the server answers the client's packets.
			var client = CreateOnLoopback(77);
			try
			{
				// The server accepts each request; the client's task then completes with Accepted.
				server.ConnectionRequested += (s, e) => e.Accept();
				var connecting = client.ConnectTo(LoopbackEndPointOf(serverUdp), null);
				Pump(() => connecting.IsCompleted, 5, server, client);

				Assert.True(connecting.IsCompleted);
				Assert.Equal(ConnectionResponse.Accepted, connecting.Result.Response);
				Assert.Equal(1, server.ConnectionCount);

				var serverChannel = new ChannelSplitter8(server.Multicaster, 0).OpenChannel(7);
				var clientChannel = new ChannelSplitter8(client.Multicaster, 0).OpenChannel(7);
				var data = MessageData.Alloc();
				data.GetWriter(true).Write(42);
				// Sent reliably, so delivery over UDP rests on acknowledgements that Pump keeps
				// flowing in both directions.
				clientChannel.SendMessage(data, TransmitMode.Reliable);
				data.Release();
				Pump(() => serverChannel.QueuedMessageCount > 0, 5, client, server);

				Assert.Equal(42, serverChannel.DequeueMessage().Data.GetReader(true).ReadInt32());
			}
			finally
			{
				// Wait(1000) bounds each shutdown to one second, so a shutdown that stalls cannot
				// hang the test.
				client.ShutdownNetworking(immediate: true).Wait(1000);
				server.ShutdownNetworking(immediate: true).Wait(1000);
			}
		}

		[Fact]
		public void PacketsOfAnotherApplicationAreIgnored()
		{
			var serverUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			var server = new NetworkMessenger(1, new NonVirtualSocket(serverUdp, null, true));
			// App ID 2 differs from the server's 1, so the server must ignore the client's
			// packets.
			var client = CreateOnLoopback(2);
			try
			{
				bool requested = false;
				server.ConnectionRequested += (s, e) => requested = true;
				var connecting = client.ConnectTo(LoopbackEndPointOf(serverUdp), null);
				// Success here means timing out, so this test always takes about one second.
				Pump(() => requested, 1, server, client);

				Assert.False(requested);
				Assert.False(connecting.IsCompleted);
				Assert.Equal(0, server.ConnectionCount);
			}
			finally
			{
				client.ShutdownNetworking(immediate: true).Wait(1000);
				server.ShutdownNetworking(immediate: true).Wait(1000);
			}
		}

		[Fact]
		public void AHandlerMayCloseItsConnectionWhileMessagesAreReceived()
		{
			var a = new Messenger();
			var b = new Messenger();
			a.ConnectTo(b);
			b.SendReceiveMessages();
			Connection toA = b[a.UniqueID];
			// Closes the connection from inside its own receive handler, while b is still
			// processing received messages.
			toA.MessageReceived += (s, e) => toA.Close();

			var data = MessageData.Alloc();
			a[b.UniqueID].SendMessage(data);
			data.Release();
			a.SendMessages();
			b.ReceiveMessages();

			Assert.False(b.IsConnectedTo(a.UniqueID));
		}

		[Fact]
		public void AMessengerThatClosesAndReconnectsBeforeTheOtherPollsIsConnectedAfresh()
		{
			var a = new Messenger();
			var b = new Messenger();
			a.ConnectTo(b);
			b.SendReceiveMessages();
			Connection old = b[a.UniqueID];

			// a closes and reconnects before b polls, so b sees both the close and the new
			// connection in a single poll; the later rounds complete the exchange on both sides.
			a.CloseConnection(b.UniqueID);
			a.ConnectTo(b);
			b.SendReceiveMessages();
			a.SendReceiveMessages();
			b.SendReceiveMessages();

			Assert.False(old.IsOpen);
			Assert.True(a.IsConnectedTo(b.UniqueID));
			Assert.True(b.IsConnectedTo(a.UniqueID));
			// b must hold a new Connection object, not the closed one reopened.
			Assert.NotSame(old, b[a.UniqueID]);
		}

		[Fact]
		public void ADelegateChannelTellsWhenItQueuesAReceivedMessage()
		{
			var channel = new DelegateChannel(null, null);
			int enqueued = 0;
			channel.MessageEnqueued += (s, e) => enqueued++;

			var data = MessageData.Alloc();
			// The channel queues the message it receives; the test then releases its own
			// references.
			var message = Message.Alloc(data, null, null, channel, TransmitMode.Reliable, 0);
			channel.ReceiveMessage(message);
			message.Release();
			data.Release();

			Assert.Equal(1, channel.QueuedMessageCount);
			Assert.Equal(1, enqueued);
		}

		/// <summary>A stream that hands out at most three bytes per read, as a network stream may.</summary>
		class TrickleStream : System.IO.MemoryStream
		{
			public TrickleStream(byte[] bytes) : base(bytes) { }
			/// <summary>
			/// Caps every read at 3 bytes, so a reader that expects one Read to fill its buffer
			/// gets only part of the data.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));
		}

		[Fact]
		public void AMessageReadFromAStreamThatDeliversInPiecesIsWhole()
		{
			// Values 1 to 20 are all distinct, so a missing or misplaced byte shows. Reading 20
			// bytes takes at least seven reads of at most 3.
			byte[] bytes = new byte[20];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = (byte)(i + 1);
			var written = new System.IO.MemoryStream();
			using (var sent = MessageData.Alloc(bytes))
			using (var data = MessageData.Alloc())
			{
				// The message is written in full, then read back through the deserialization
				// interface from the trickling stream, so the reader must loop until all of it has
				// arrived.
				sent.WriteTo(new System.IO.BinaryWriter(written), true);
				((Halfling.Serialization.Base.IBaseContentDeserializable<BinarySerializer, System.IO.BinaryReader>)data)
					.ReadContentFrom(null, new System.IO.BinaryReader(new TrickleStream(written.ToArray())), null);
				Assert.Equal(bytes, data.ToBytes());
			}
		}

		[Fact]
		public void ChannelStreamsDoNotAcknowledgeAcknowledgements()
		{
			var a = new Messenger();
			var b = new Messenger();
			a.ConnectTo(b);
			b.SendReceiveMessages();
			var channelA = new ChannelSplitter8(a.Multicaster, 0).OpenChannel(1);
			var channelB = new ChannelSplitter8(b.Multicaster, 0).OpenChannel(1);
			var streamA = new ChannelStream(channelA);
			var streamB = new ChannelStream(channelB);
			int toA = 0, toB = 0;
			channelA.MessageReceived += (s, e) => toA++;
			channelB.MessageReceived += (s, e) => toB++;

			streamA.WriteByte(7);
			streamA.Flush();
			// Ten rounds give the data byte and its acknowledgement time to travel.
			for (int i = 0; i < 10; i++)
			{
				a.SendReceiveMessages();
				b.SendReceiveMessages();
			}

			Assert.Equal(7, streamB.ReadByte());
			// BytesSentConfirmed of 1 shows the acknowledgement reached A. A received one message,
			// the acknowledgement, and B received one, the data. An acknowledgement of that
			// acknowledgement would make toB 2.
			Assert.Equal(1, streamA.BytesSentConfirmed);
			Assert.Equal(1, toB);
			Assert.Equal(1, toA);
		}
	}
}
