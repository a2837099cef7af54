using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Halfling.Collections;
using Halfling.Serialization;

namespace Halfling.Network {
  #region Channels

  /// <summary>
  /// Exposes a memory stream that writes and reads data to and from a messenger channel.
  /// </summary>
  /// <remarks>
  /// Note that the <see cref="ChannelStream"/> class will internally wrap its written and read
  /// data within messages; thus, the maximum stream length will never exceed <c>int.MaxValue</c>.
  /// </remarks>
  public partial class ChannelStream : Stream {

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the current stream supports reading.
    /// </summary>
    /// <value>
    /// Returns <c>true</c> if the stream supports reading; otherwise, <c>false</c>.
    /// </value>
    public override Boolean CanRead
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the current stream supports writing.
    /// </summary>
    /// <value>
    /// Returns <c>true</c> if the stream supports writing; otherwise, <c>false</c>.
    /// </value>
    public override Boolean CanWrite
    {
      get { return true; }
    }

    /// <summary>
    /// Gets a value indicating whether the current stream supports seeking.
    /// </summary>
    /// <value>
    /// Always returns <c>false</c>.
    /// </value>
    public override Boolean CanSeek
    {
      get { return false; }
    }

    /// <summary>
    /// Gets the length of data written to the stream.
    /// </summary>
    /// <value>The length of data, in bytes, written to the stream.</value>
    /// <exception cref="System.NotSupportedException">This operation is not supported.</exception>
    /// <exception cref="System.IO.ObjectDisposedException">The stream is closed.</exception>
    public override Int64 Length
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Gets or sets the position within the current stream.
    /// </summary>
    /// <value>The current position within the stream.</value>
    /// <exception cref="System.NotSupportedException">This operation is not supported.</exception>
    /// <exception cref="System.IO.ObjectDisposedException">The stream is closed.</exception>
    public override Int64 Position
    {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Gets the number of bytes that are waiting to be sent. <note>This value
    /// doesn&apos;t necessarily equal the total number of bytes sent; the
    /// <see cref="ChannelStream"/> can hold messages until they are confirmed.</note>
    /// </summary>
    /// <value>The number of bytes that are waiting to be sent.</value>
    /// <exception cref="System.IO.ObjectDisposedException">The stream is closed.</exception>
    public Int32 UnsentBytes
    {
      get { return (Int32)_outBuf.Length; }
    }

    /// <summary>
    /// Gets the number of bytes that are waiting to be read.
    /// </summary>
    /// <value>The number of bytes that are waiting to be read.</value>
    /// <exception cref="System.IO.ObjectDisposedException">The stream is closed.</exception>
    public Int32 UnreadBytes
    {
      get { return (Int32)(_inBuf.Length - _inBuf.Position); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.Flush()" />.
    /// </summary>
    public override void Flush() {
      Debug.Assert(!_disposed);

      Flush(true, false);
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.Read(Byte[], Int32, Int32)" />.
    /// </summary>
    public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count) {
      Debug.Assert(!_disposed);

      return _inBuf.Read(buffer, offset, count);
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.ReadByte()" />.
    /// </summary>
    public override Int32 ReadByte() {
      Debug.Assert(!_disposed);

      return _inBuf.ReadByte();
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.Write(Byte[], Int32, Int32)" />.
    /// </summary>
    public override void Write(Byte[] buffer, Int32 offset, Int32 count) {
      Debug.Assert(!_disposed);

      _outBuf.Write(buffer, offset, count);
      Flush(false, false);
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.WriteByte(Byte)" />.
    /// </summary>
    public override void WriteByte(Byte value) {
      Debug.Assert(!_disposed);

      _outBuf.WriteByte(value);
      Flush(false, false);
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.Seek(Int64, SeekOrigin)" />.
    /// </summary>
    public override Int64 Seek(Int64 offset, SeekOrigin origin) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.SetLength(Int64)" />.
    /// </summary>
    public override void SetLength(Int64 value) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// For a detailed description of this member, see <see cref="Stream.Dispose(Boolean)" />.
    /// </summary>
    protected override void Dispose(Boolean disposing) {
      if (disposing) {
        _channel.MessageReceived -= OnMessageReceived;
        if (!_leaveOpen) _channel.Close();
      }
    }
    /// <summary>
    /// Flushes any unsent data to the channel.
    /// </summary>
    /// <param name="force">A value indicating whether otherwise-held data
    /// should be flushed as well in an attempt to force successful delivery.</param>
    /// <param name="forceOneMessage">A value indicating whether at least one message
    /// should be sent, regardless of idealMessageLength.</param>
    private void Flush(Boolean force, Boolean forceOneMessage) {
      _outBuf.Position = 0;

      while (forceOneMessage || (_outBuf.Length - _outBuf.Position >= (force ? 1 : _idealMessageLength)
             && _totalBytesSent - _totalBytesSentConfirmed < MaxTransitingBytes)) {
        var length = (Int32)Mathx.Min(_idealMessageLength, _outBuf.Length - _outBuf.Position);

        using (var data = MessageData.Alloc(_outBuf, length)) {
          var prefixWriter = data.GetWriter(true);
          data.GetStream(true).Position = data.Length;

          prefixWriter.Write(BytesReceived);
          prefixWriter.Write(_totalBytesReceived);

          _channel.SendMessage(data);

          BytesSent += length;
          _totalBytesSent += data.Length;
        }

        forceOneMessage = false;
      }

      if (_outBuf.Position > 0 && _outBuf.Length > 0) {
        var newLength = _outBuf.Length - _outBuf.Position;

        var buf = _outBuf.GetBuffer();
        Array.Copy(buf, _outBuf.Position, buf, 0, newLength);
        _outBuf.SetLength(newLength);
      }

      _outBuf.Position = _outBuf.Length;
    }
    /// <summary>
    /// Handles the <see cref="IChannel.MessageReceived"/> event of the <see cref="_channel"/> field.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">A <see cref="MessageReceivedEventArgs"/> objecting containing the received message.</param>
    private void OnMessageReceived(Object sender, MessageReceivedEventArgs e) {
      var data = e.Message.Data;
      if (data == null || data.Length < 8) return;

      if (_inBuf.Position > 0 && _inBuf.Length > 0) {
        var newLength = _inBuf.Length - _inBuf.Position;

        var buf = _inBuf.GetBuffer();
        Array.Copy(buf, _inBuf.Position, buf, 0, newLength);
        _inBuf.SetLength(newLength);
      }

      _inBuf.Position = _inBuf.Length;

      var length = data.Length - 8;
      var stream = data.GetStream(true);

      _inBuf.Write(stream.GetBuffer(), 0, length);
      stream.Position += length;

      BytesReceived += length;
      _totalBytesReceived += data.Length;

      var reader = data.GetReader(false);
      var b = reader.ReadInt32();
      BytesSentConfirmed = Mathx.Max(BytesSentConfirmed, b);
      var t = reader.ReadInt32();
      _totalBytesSentConfirmed = Mathx.Max(_totalBytesSentConfirmed, t);

      _inBuf.Position = 0;

      Flush(_outBuf.Length < _idealMessageLength, length > 0 && (_totalBytesSent - _totalBytesSentConfirmed) == 0);
    }

    #endregion

  }

  /// <summary>
  /// Identifies an object by the ID of its owning messenger and an index unique to that owner.
  /// </summary>
  [ReflectiveSerialization(Explicit = true)]
  public partial struct ObjectID {

    /// <summary>
    /// Initializes the <see cref="None"/> value.
    /// </summary>
    static ObjectID() {
      None = default(ObjectID);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectID"/> struct.
    /// </summary>
    /// <param name="ownerID">The ID of the owner of the object.</param>
    /// <param name="objectIndex">The index of the object for its owner.</param>
    public ObjectID(MessengerID ownerID, Int32 objectIndex) {
      OwnerID = ownerID;
      ObjectIndex = objectIndex;
    }

    /// <summary>
    /// Determines whether the specified object is an equal <see cref="ObjectID"/>.
    /// </summary>
    /// <param name="obj">The object to compare with.</param>
    /// <returns><c>true</c> if <i>obj</i> is an equal <see cref="ObjectID"/>; otherwise, <c>false</c>.</returns>
    public override Boolean Equals(Object obj) {
      return obj is ObjectID && Equals((ObjectID)obj);
    }

    /// <summary>
    /// Determines whether the specified <see cref="ObjectID"/> is equal to this one.
    /// </summary>
    /// <param name="oid">The <see cref="ObjectID"/> to compare with.</param>
    /// <returns><c>true</c> if both owner ID and object index match; otherwise, <c>false</c>.</returns>
    public Boolean Equals(ObjectID oid) {
      return OwnerID == oid.OwnerID && ObjectIndex == oid.ObjectIndex;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A hash code for this instance.</returns>
    public override Int32 GetHashCode() {
      var hash = 17;
      hash = hash * 23 + OwnerID.GetHashCode();
      hash = hash * 23 + ObjectIndex.GetHashCode();
      return hash;
    }

    /// <summary>
    /// Compares this instance with another <see cref="ObjectID"/>, first by owner ID and then by object index.
    /// </summary>
    /// <param name="oid">The <see cref="ObjectID"/> to compare with.</param>
    /// <returns>A value indicating the relative order of the two instances.</returns>
    public Int32 CompareTo(ObjectID oid) {
      var result = OwnerID.CompareTo(oid.OwnerID);
      return result != 0 ? result : ObjectIndex.CompareTo(oid.ObjectIndex);
    }

    /// <summary>
    /// Returns a <see cref="String"/> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="String"/> that represents this instance.</returns>
    public override String ToString() {
      return String.Format("{{OwnerID={0}, ObjectIndex={1}}}", OwnerID, ObjectIndex);
    }

    /// <summary>
    /// Determines whether two <see cref="ObjectID"/>s are equal.
    /// </summary>
    public static Boolean operator ==(ObjectID oid1, ObjectID oid2) {
      return oid1.Equals(oid2);
    }

    /// <summary>
    /// Determines whether two <see cref="ObjectID"/>s are not equal.
    /// </summary>
    public static Boolean operator !=(ObjectID oid1, ObjectID oid2) {
      return !oid1.Equals(oid2);
    }
  }

  /// <summary>
  /// Provides a packaged implementation of a class that splits a higher-level &quot;object&quot;
  /// <see cref="IChannel"/> into a collection of <see cref="SplitChannel{TTag}"/>s,
  /// each of which expose tags that identify an object.
  /// </summary>
  /// <remarks><para>A single <see cref="ChannelObjectIDSplitter"/> instance allow the user to
  /// treat messages received on a base channel as originating from a particular object.
  /// Furthermore, it allows messages for a particular object to be seemlessly redirected
  /// to that object, using the simple interface of <see cref="IChannel.SendMessage"/>.</para>
  /// <para>A user of a <see cref="ChannelObjectIDSplitter"/> in a network engine can define opening
  /// a channel for each object created in the engine (one for each entity created in
  /// a shooter game, for example), and closing a channel for each object destroyed in
  /// the engine. The <see cref="ChannelObjectIDSplitter"/> class can aid this with the
  /// <see cref="GetAvailableObjectIndex"/> method, which guarantees that the
  /// object index of the returned message will be unique for the given
  /// owner ID (note that object index values are recylced, so be careful!).</para></remarks>
  public partial class ChannelObjectIDSplitter : IEnumerable, IDisposable {

    /// <summary>
    /// Occurs when the <see cref="Close" /> method is called.
    /// </summary>
    public event EventHandler<EventArgs> Closed;

    #region Properties

    /// <summary>
    /// Gets the number of opened channels.
    /// </summary>
    /// <value>The number of opened channels.</value>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    public Int32 ChannelCount {
      get { return _channels.Count; }
    }

    /// <summary>
    /// Gets a <see cref="SplitChannel{TTag}"/> with a particular tag.
    /// </summary>
    /// <param name="objectID">The ID of the object for the desired channel.</param>
    /// <value>The <see cref="SplitChannel{TTag}"/> with the specified object ID.</value>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    public SplitChannel<ObjectID> this[ObjectID objectID] {
      get {
        lock (_channels) {
          return _channels[objectID];
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ChannelObjectIDSplitter"/> is open.
    /// </summary>
    /// <value><c>true</c> if this <see cref="ChannelObjectIDSplitter"/> is open; otherwise, <c>false</c>.</value>
    public Boolean IsOpen {
      get { return !_closed; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Closes the <see cref="ChannelObjectIDSplitter"/>.
    /// </summary>
    void IDisposable.Dispose() {
      Close();
    }

    /// <summary>
    /// Closes the <see cref="ChannelObjectIDSplitter"/> and all of it&apos;s
    /// <see cref="SplitChannel{TTag}"/>s.
    /// </summary>
    public void Close() {
      if (_closed) return;

      _baseChannel.MessageReceived -= OnMessageReceived;

      CloseAllChannels();

      _closed = true;

      if (Closed != null) Closed(this, EventArgs.Empty);
    }

    /// <summary>
    /// Opens a <see cref="SplitChannel{TTag}"/> with a new available object ID given the owner ID.
    /// </summary>
    /// <param name="ownerID">The ID of the owner for the desired channel.</param>
    /// <returns>The <see cref="SplitChannel{TTag}"/> that was opened with a new available object ID.</returns>
    /// <remarks><b>NOTE:</b> Calling this method repeatedly will guarantee that the
    /// tags for the new channels are unique from each other and from those
    /// of any other open <see cref="SplitChannel{TTag}"/>.</remarks>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    public SplitChannel<ObjectID> OpenChannel(MessengerID ownerID) {
      lock (_channels) {
        var newIndex = GetAvailableObjectIndex(ownerID);
        return OpenChannel(ownerID, newIndex);
      }
    }

    /// <summary>
    /// Opens a <see cref="SplitChannel{TTag}"/> with a particular object ID.
    /// </summary>
    /// <param name="objectID">The object ID of the desired channel.</param>
    /// <returns>The <see cref="SplitChannel{TTag}"/> that was opened.</returns>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    /// <exception cref="System.InvalidOperationException">The <see cref="SplitChannel{TTag}"/> with the specified object ID is already open.</exception>
    public SplitChannel<ObjectID> OpenChannel(ObjectID objectID) {
      if (_closed) throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");
      if (IsChannelOpen(objectID)) throw new InvalidOperationException($"The SplitObjectChannel {objectID} is already open.");

      var ch = new InternalSplitObjectChannel(this, objectID);

      lock (_channels) {
        _channels.Add(objectID, ch);
      }

      return ch;
    }

    /// <summary>
    /// Opens a <see cref="SplitChannel{ObjectID}"/> with a particular <see cref="ObjectID"/>.
    /// </summary>
    /// <param name="ownerID">The owner ID of the desired channel.</param>
    /// <param name="objectIndex">The object index of the desired channel.</param>
    /// <returns>The <see cref="SplitChannel{ObjectID}"/> that was opened.</returns>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    /// <exception cref="System.InvalidOperationException">The <see cref="SplitChannel{ObjectID}"/> with the specified object ID is already open.</exception>
    public SplitChannel<ObjectID> OpenChannel(MessengerID ownerID, Int32 objectIndex) {
      return OpenChannel(new ObjectID(ownerID, objectIndex));
    }

    /// <summary>
    /// Closes a <see cref="SplitChannel{ObjectID}"/> with a particular object ID.
    /// </summary>
    /// <param name="objectID">The object ID of the channel to close.</param>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    /// <exception cref="System.InvalidOperationException">The specified <see cref="SplitChannel{ObjectID}"/> is not open.</exception>
    public void CloseChannel(ObjectID objectID) {
      if (_closed) throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");
      if (!IsChannelOpen(objectID)) throw new InvalidOperationException($"The SplitObjectChannel {objectID} is not open.");

      lock (_channels) {
        _channels[objectID].Close();
      }
    }

    /// <summary>
    /// Closes all of the <see cref="SplitChannel{ObjectID}"/>s that are currently open.
    /// </summary>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelObjectIDSplitter"/> is closed.</exception>
    public void CloseAllChannels() {
      if (_closed) throw new ObjectDisposedException(GetType().Name, "The ChannelObjectIDSplitter is not open.");

      lock (_channels) {
        while (_channels.Count > 0) _channels.Values.First().Close();
      }
    }

    /// <summary>
    /// Determines whether a <see cref="SplitChannel{ObjectID}"/> with the specified object ID is open.
    /// </summary>
    /// <param name="objectID">The object ID of the desired channel.</param>
    /// <returns><c>true</c> if the specified <see cref="SplitChannel{ObjectID}"/> is open; otherwise, <c>false</c>.</returns>
    public Boolean IsChannelOpen(ObjectID objectID) {
      lock (_channels) {
        return _channels.ContainsKey(objectID);
      }
    }

    /// <summary>
    /// Determines whether a <see cref="SplitChannel{ObjectID}"/> with the specified object ID is open.
    /// </summary>
    /// <param name="ownerID">The owner ID of the desired channel.</param>
    /// <param name="objectIndex">The object index of the desired channel.</param>
    /// <returns><c>true</c> if the specified <see cref="SplitChannel{ObjectID}"/> is open; otherwise, <c>false</c>.</returns>
    public Boolean IsChannelOpen(MessengerID ownerID, Int32 objectIndex) {
      return IsChannelOpen(new ObjectID(ownerID, objectIndex));
    }
    /// <summary>
    /// Returns an enumerator that iterates through the open channels.
    /// </summary>
    /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
    public IEnumerator<SplitChannel<ObjectID>> GetEnumerator() {
      return _channels.Values.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through the collection.</returns>
    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
    /// <summary>
    /// Gets an available object index with a specified owner ID in a thread-safe manner.
    /// </summary>
    /// <param name="ownerID">The owner ID for which a new object index should be obtained.</param>
    /// <returns>The next object index available for the given owner ID.</returns>
    public Int32 GetAvailableObjectIndex(MessengerID ownerID) {
      lock (_channels) {
        Int32 nextIndex;
        if (!_nextObjectIndices.TryGetValue(ownerID, out nextIndex))
          nextIndex = Int32.MinValue;

        while (IsChannelOpen(ownerID, nextIndex)) nextIndex++;

        var result = nextIndex++;
        _nextObjectIndices[ownerID] = nextIndex;

        return result;
      }
    }

    /// <summary>
    /// Handles the MessageReceived event of the base channel.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">A <see cref="MessageReceivedEventArgs"/> instance containing the event data.</param>
    private void OnMessageReceived(Object sender, MessageReceivedEventArgs e) {
      var dataStream = e.Message.Data.GetStream(true);
      var dataReader = e.Message.Data.GetReader(false);

      var objectID = _aliases.Read(dataReader, e.Message.SenderID.Value);

      lock (_channels) {
      if (_channels.TryGetValue(objectID, out var ch)) {
        var data = MessageData.Alloc(dataStream, (Int32)(dataStream.Length - dataStream.Position));
        var message = Message.Alloc(data, e.Message.SenderID, e.Message.SenderIPEP, e.Message.SourceChannel,
          e.Message.Mode, e.Message.StreamIndex);

        data.Release();
        ch.ReceiveMessage(message);
        message.Release();
      }
      else if (ThrowIfChannelNotOpen) {
        throw new RoutingException<ObjectID>(objectID);
      }
      }
    }

    /// <summary>
    /// Reads the object ID.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <returns>The object ID that was read.</returns>
    private static ObjectID ReadObjectID(BinaryReader reader) {
      var ownerID = reader.ReadMessengerID();
      var objectIndex = reader.ReadInt32();

      return new ObjectID(ownerID, objectIndex);
    }

    /// <summary>
    /// Writes the object ID.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="objectID">The object ID to write.</param>
    private static void WriteObjectID(BinaryWriter writer, ObjectID objectID) {
      writer.Write(objectID.OwnerID);
      writer.Write(objectID.ObjectIndex);
    }

    #endregion

    /// <summary>
    /// Implementation of <see cref="SplitChannel{TTag}"/> for use
    /// with the <see cref="ChannelObjectIDSplitter"/> class.
    /// </summary>
    private partial class InternalSplitObjectChannel : SplitChannel<ObjectID> {
      /// <summary>
      /// Gets the number of messages queued for reception.
      /// </summary>
      /// <value>The number of queued messages.</value>
      /// <exception cref="System.IO.ObjectDisposedException">The <see cref="SplitChannel{TTag}"/> is closed.</exception>
      public override Int32 QueuedMessageCount {
        get { return _receivedMessages.Count; }
      }

      /// <summary>
      /// Gets a value indicating whether this <see cref="SplitChannel{TTag}"/> is open.
      /// </summary>
      /// <value><c>true</c> if the <see cref="SplitChannel{TTag}"/> is open; otherwise, <c>false</c>.</value>
      public override Boolean IsOpen {
        get {
          lock (_splitter._channels) {
            return _splitter.IsChannelOpen(UniqueID) && _splitter[UniqueID] == this;
          }
        }
      }

      /// <summary>
      /// Gets the collection of connections through which messages on this channel can be sent.
      /// </summary>
      /// <value>The collection of <see cref="Connection"/>s through which this channel can send messages.</value>
      public override IEnumerable<Connection> Connections {
        get { return _splitter._baseChannel.Connections; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="ChannelObjectIDSplitter.InternalSplitObjectChannel"/> class.
      /// </summary>
      /// <param name="splitter">The <see cref="ChannelObjectIDSplitter"/> that owns this channel.</param>
      /// <param name="objectID">The ID of the object that corresponds to this channel.</param>
      public InternalSplitObjectChannel(ChannelObjectIDSplitter splitter, ObjectID objectID)
        : base(objectID) {
        _receivedMessages = new Queue<Message>();
        _splitter = splitter;
      }
      /// <summary>
      /// Closes the channel.
      /// </summary>
      public override void Close() {
        lock (_splitter._channels) {
          if (!IsOpen) return;

          _splitter._channels.Remove(UniqueID);
          InvokeClosed();
        }
      }
      /// <summary>
      /// Sends a message through the channel, with the specified connection filter.
      /// </summary>
      /// <param name="data">The <see cref="MessageData"/> to send.  This will determine the contents of
      /// the <see cref="Message"/>s received on the remote peers.</param>
      /// <param name="mode">The <see cref="TransmitMode"/> that messages should be sent with.  This
      /// determines the reliability and ordering characteristics of the message.</param>
      /// <param name="streamIndex">The index of the stream to send the data over.</param>
      /// <param name="connectionFilter">A <see cref="Predicate{T}"/> of <see cref="MessengerID"/>
      /// that indicates which remote messengers should receive the message.  If the predicate returns <c>true</c>
      /// for a particular ID, the message will be sent to the corresponding remote peer.
      /// If <c>null</c> is specified, all connections will receive the message.</param>
      /// <exception cref="System.IO.ObjectDisposedException">The <see cref="SplitChannel{TTag}"/> is closed.</exception>
      /// <exception cref="System.NotSupportedException">The network engine that owns this channel does not support the specified transmission mode.</exception>
      /// <exception cref="System.ArgumentOutOfRangeException">The network engine that owns this channel does not support the specified stream index.</exception>
      public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable,
        Byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null) {
        if (!IsOpen) throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");
        if (data == null) throw new ArgumentNullException("data");

        foreach (var connection in _splitter._baseChannel.Connections.Where(c => connectionFilter == null || connectionFilter(c.TargetID))) {
          SendMessageTo(data, connection, mode, streamIndex);
        }
      }
      /// <summary>
      /// Sends a message through the channel to a specific connection.
      /// </summary>
      /// <param name="data">The <see cref="MessageData"/> to send.  This will determine the contents of
      /// the <see cref="Message"/>s received on the remote peers.</param>
      /// <param name="connection">The <see cref="Connection"/> to which the messages should be sent.</param>
      /// <param name="mode">The <see cref="TransmitMode"/> that messages should be sent with.  This
      /// determines the reliability and ordering characteristics of the message.</param>
      /// <param name="streamIndex">The index of the stream to send the data over.</param>
      /// <exception cref="System.IO.ObjectDisposedException">The <see cref="SplitChannel{TTag}"/> is closed.</exception>
      /// <exception cref="System.NotSupportedException">The network engine that owns this channel does not support the specified transmission mode.</exception>
      /// <exception cref="System.ArgumentOutOfRangeException">The network engine that owns this channel does not support the specified stream index.</exception>
      public override void SendMessageTo(MessageData data, Connection connection,
        TransmitMode mode = TransmitMode.Reliable, Byte streamIndex = 0) {
        if (!IsOpen) throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");
        if (data == null) throw new ArgumentNullException("data");
        if (connection == null) throw new ArgumentNullException("connection");

        using (var baseData = GetBaseChannelData(data, connection.TargetID, ref mode)) {
          _splitter._baseChannel.SendMessageTo(baseData, connection, mode, streamIndex);
        }
      }
      /// <summary>
      /// For a detailed description of this member, see <see cref="IChannel.DequeueMessage()"/>.
      /// </summary>
      public override Message DequeueMessage() {
        if (!IsOpen) throw new ObjectDisposedException(GetType().Name, "The SplitObjectChannel is closed.");
        if (_receivedMessages.Count == 0) throw new InvalidOperationException("There are no queued messages to receive.");

        var msg = _receivedMessages.Dequeue();
        InvokeMessageDequeued();

        return msg;
      }
      /// <summary>
      /// Queues a received <see cref="Message"/> for this channel.
      /// </summary>
      /// <param name="message">A <see cref="Halfling.Network.Message"/> that has been received for this channel.</param>
      public void ReceiveMessage(Message message) {
        InvokeMessageReceived(message, out var enqueue);

        if (!enqueue) return;

        message.Retain();
        _receivedMessages.Enqueue(message);
        InvokeMessageEnqueued();
      }
      /// <summary>
      /// Gets the maximum recommended message length.
      /// </summary>
      /// <param name="mode">The transmit mode for the sent message.</param>
      /// <returns>The maximum recommended message length, in bytes.</returns>
      public override Int32 GetIdealMessageLength(TransmitMode mode) {
        if (_splitter._aliases.AliasByteLength == 0)
          return _splitter._baseChannel.GetIdealMessageLength(mode) - 8;
        else
          return _splitter._baseChannel.GetIdealMessageLength(mode) - _splitter._aliases.AliasByteLength;
      }
      /// <summary>
      /// Gets the <see cref="MessageData"/> to send through the underlying channel,
      /// given a desired user <see cref="MessageData"/> payload.
      /// </summary>
      /// <param name="userData">The user&apos;s <see cref="MessageData"/> payload.</param>
      /// <param name="messengerID">The ID of the desired messenger to receive the data.</param>
      /// <param name="mode">On input, contains the requested user <see cref="TransmitMode"/>. On output,
      /// contains the appropriate <see cref="TransmitMode"/> used on the underlying base channel.</param>
      /// <returns>The <see cref="MessageData"/> to send through the underlying channel.</returns>
      private MessageData GetBaseChannelData(MessageData userData, MessengerID messengerID, ref TransmitMode mode) {
        var dataStream = userData.GetStream(true);

        var baseData = MessageData.Alloc(0);
        var baseWriter = baseData.GetWriter(true);

        lock (_splitter._aliases) {
          _splitter._aliases.Write(baseWriter, UniqueID, messengerID, ref mode);
        }

        baseWriter.Write(dataStream.GetBuffer(), 0, (Int32)dataStream.Length);

        return baseData;
      }
    }
  }
  #endregion

  #region Broadcaster

  /// <summary>
  /// Provides a base implementation of an <see cref="IChannel"/> that sends
  /// unreliable, unordered broadcast messages on behalf of a local messenger.
  /// </summary>
  public abstract partial class Broadcaster : IChannel, IDisposable {

    #region Events

    /// <summary>
    /// Occurs when a <see cref="Message"/> is received, before it is added to the channel.
    /// </summary>
    public event EventHandler<MessageReceivedEventArgs> MessageReceived;

    /// <summary>
    /// Occurs when a <see cref="Message"/> is added to the channel for reception.
    /// </summary>
    public event EventHandler<EventArgs> MessageEnqueued;

    /// <summary>
    /// Occurs after a <see cref="Message"/> is removed from the channel.
    /// </summary>
    public event EventHandler<EventArgs> MessageDequeued;

    /// <summary>
    /// Occurs when receiving is enabled.
    /// </summary>
    public event EventHandler<EventArgs> ReceivingEnabled;

    /// <summary>
    /// Occurs when receiving is disabled.
    /// </summary>
    public event EventHandler<EventArgs> ReceivingDisabled;

    /// <summary>
    /// Occurs when the channel is closed.
    /// </summary>
    event EventHandler<EventArgs> IChannel.Closed {
      add { _closedEvent += value; }
      remove { _closedEvent -= value; }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this channel is open.
    /// </summary>
    Boolean IChannel.IsOpen {
      get { return GetIsOpen(); }
    }

    /// <summary>
    /// Gets the collection of connections through which messages on this channel can be sent.
    /// A <see cref="Broadcaster"/> exposes no connections.
    /// </summary>
    IEnumerable<Connection> IChannel.Connections {
      get { yield break; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Broadcaster"/> class.
    /// </summary>
    /// <param name="localMessenger">The local messenger on whose behalf messages are broadcast.</param>
    protected Broadcaster(NetworkMessenger localMessenger) {
      LocalMessenger = localMessenger;
      ThrowIfReliable = true;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Not supported.
    /// </summary>
    /// <exception cref="System.NotSupportedException">Always thrown.</exception>
    void IDisposable.Dispose() {
      throw new NotSupportedException("Closing Broadcasters is not supported.");
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    /// <exception cref="System.NotSupportedException">Always thrown.</exception>
    void IChannel.Close() {
      throw new NotSupportedException("Closing Broadcasters is not supported.");
    }

    /// <summary>
    /// Broadcasts a message. Messages with a connection filter are not broadcast.
    /// </summary>
    /// <param name="data">The <see cref="MessageData"/> to send.</param>
    /// <param name="mode">The <see cref="TransmitMode"/>; must be unreliable and unordered.</param>
    /// <param name="streamIndex">The stream index; must be 0.</param>
    /// <param name="connectionFilter">The connection filter; must be <c>null</c> for the message to be broadcast.</param>
    void IChannel.SendMessage(MessageData data, TransmitMode mode, Byte streamIndex,
      Predicate<MessengerID> connectionFilter) {
      if (data == null) throw new ArgumentNullException("data");
      if (ThrowIfReliable && mode != TransmitMode.UnreliableUnordered)
        throw new NotSupportedException("Broadcast messages can only be sent using UnreliableUnordered.");
      if (streamIndex != 0) throw new NotSupportedException("Broadcast messages can only be sent on stream index 0.");
      if (connectionFilter != null) return;

      BroadcastMessage(data);
    }

    /// <summary>
    /// Validates the arguments; a <see cref="Broadcaster"/> sends nothing to specific connections.
    /// </summary>
    void IChannel.SendMessageTo(MessageData data, Connection connection, TransmitMode mode, Byte streamIndex) {
      if (data == null) throw new ArgumentNullException("data");
      if (ThrowIfReliable && mode != TransmitMode.UnreliableUnordered)
        throw new NotSupportedException("Broadcast messages can only be sent using UnreliableUnordered.");
      if (streamIndex != 0) throw new NotSupportedException("Broadcast messages can only be sent on stream index 0.");
    }

    /// <summary>
    /// Gets the maximum recommended message length.
    /// </summary>
    /// <param name="mode">The transmit mode for the sent message.</param>
    /// <returns>The maximum recommended message length, in bytes.</returns>
    Int32 IChannel.GetIdealMessageLength(TransmitMode mode) {
      if (ThrowIfReliable && mode != TransmitMode.UnreliableUnordered)
        throw new NotSupportedException("Broadcast messages can only be sent using UnreliableUnordered.");

      return GetIdealMessageLength();
    }

    /// <summary>
    /// Raises the <see cref="MessageReceived"/> event.
    /// </summary>
    /// <param name="message">The received message.</param>
    /// <param name="enqueue">On output, indicates whether the message should be enqueued.</param>
    protected void InvokeMessageReceived(Message message, out Boolean enqueue) {
      if (MessageReceived != null) {
        var mre = new MessageReceivedEventArgs(message, false);

        MessageReceived(this, mre);
        enqueue = mre.Enqueue;
      }
      else {
        enqueue = true;
      }
    }

    /// <summary>
    /// Raises the <see cref="MessageEnqueued"/> event.
    /// </summary>
    protected void InvokeMessageEnqueued() {
      if (MessageEnqueued != null) MessageEnqueued(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="MessageDequeued"/> event.
    /// </summary>
    protected void InvokeMessageDequeued() {
      if (MessageDequeued != null) MessageDequeued(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="ReceivingEnabled"/> event.
    /// </summary>
    protected void InvokeReceivingEnabled() {
      if (ReceivingEnabled != null) ReceivingEnabled(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the <see cref="ReceivingDisabled"/> event.
    /// </summary>
    protected void InvokeReceivingDisabled() {
      if (ReceivingDisabled != null) ReceivingDisabled(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raises the closed event.
    /// </summary>
    protected void InvokeClosed() {
      if (_closedEvent != null) _closedEvent(this, EventArgs.Empty);
    }

    #endregion
  }

  #endregion

  #region Channel Combiner

  /// <summary>
  /// Provides a packaged implementation of <see cref="IChannel"/> that combines
  /// a collection of channels into a single one unit. Useful for managing messages
  /// from many separate sources, all of which are treated equally.
  /// </summary>
  /// <remarks><para>A single <see cref="ChannelCombiner"/> instance allows the user to manage events,
  /// such as <see cref="IChannel.MessageReceived"/>, with many separate
  /// <see cref="IChannel"/>s.</para> <para>The <see cref="ChannelCombiner"/>
  /// class allows the user to transparently add and remove <see cref="IChannel"/> instances to an
  /// <see cref="ChannelCombiner"/>, as a whole acting in the same way as a normal <see cref="IChannel"/>
  /// where user operations are applied to all of the underlying <see cref="IChannel"/>s and events
  /// are generated on behalf of the underlying channels.</para></remarks>
  public partial class ChannelCombiner : CollectionBase<IChannel>, IChannel, IDisposable {

    #region Properties

    /// <summary>
    /// Gets the number of channels in the <see cref="ChannelCombiner"/>.
    /// </summary>
    /// <value>The number of channels in the <see cref="ChannelCombiner"/>.</value>
    public override Int32 Count
    {
      get { return _channels.Count; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ChannelCombiner"/> is open.
    /// </summary>
    /// <value><c>true</c> if this <see cref="ChannelCombiner"/> is open; otherwise, <c>false</c>.</value>
    public Boolean IsOpen {
      get { return !_closed; }
    }

    /// <summary>
    /// Gets the collection of connections through which messages on this channel can be sent.
    /// </summary>
    /// <value>The collection of <see cref="Connection"/>s through which this channel can send messages.</value>
    public IEnumerable<Connection> Connections {
      get { return _channels.SelectMany(channel => channel.Connections); }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelCombiner"/> class.
    /// </summary>
    public ChannelCombiner() {
      _channels = new List<IChannel>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelCombiner"/> class.
    /// </summary>
    /// <param name="channels">The initial collection of <see cref="IChannel"/>s for the <see cref="ChannelCombiner"/>.</param>
    /// <exception cref="System.ArgumentNullException"><i>channels</i> is <c>null</c>.</exception>
    public ChannelCombiner(IEnumerable<IChannel> channels) {
      _channels = new List<IChannel>();

      if (channels == null) throw new ArgumentNullException("channels");
      foreach (var channel in channels) Add(channel);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelCombiner"/> class.
    /// </summary>
    /// <param name="channels">The initial collection of <see cref="IChannel"/>s for the <see cref="ChannelCombiner"/>.</param>
    /// <exception cref="System.ArgumentNullException"><i>channels</i> is <c>null</c>.</exception>
    public ChannelCombiner(params IChannel[] channels) {
      _channels = new List<IChannel>();

      if (channels == null) throw new ArgumentNullException("channels");
      foreach (var channel in channels) Add(channel);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Closes the <see cref="ChannelCombiner"/>.
    /// </summary>
    void IDisposable.Dispose() {
      Close();
    }

    /// <summary>
    /// Closes the <see cref="ChannelCombiner"/>.
    /// </summary>
    public void Close() {
      if (_closed) return;

      Clear();

      _closed = true;

      if (Closed != null) Closed(this, EventArgs.Empty);
    }

    /// <summary>
    /// Adds a channel to the <see cref="ChannelCombiner"/>.
    /// </summary>
    /// <param name="channel">The channel to add to the <see cref="ChannelCombiner"/>.</param>
    /// <exception cref="System.ArgumentNullException"><i>channel</i> is <c>null</c>.</exception>
    /// <exception cref="System.IO.ObjectDisposedException">A <see cref="ChannelCombiner"/> has been closed.</exception>
    public override void Add(IChannel channel) {
      if (channel == null) throw new ArgumentNullException("channel");

      if (_closed) throw new ObjectDisposedException(this.GetType().Name, "The ChannelCombiner has been closed.");

      _channels.Add(channel);
      QueuedMessageCount += channel.QueuedMessageCount;

      channel.MessageReceived += OnMessageReceived;
      channel.MessageEnqueued += OnMessageEnqueued;
      channel.MessageDequeued += OnMessageDequeued;
    }

    /// <summary>
    /// Removes a channel from the <see cref="ChannelCombiner"/>.
    /// </summary>
    /// <param name="channel">The channel to remove from the <see cref="ChannelCombiner"/>.</param>
    /// <returns><c>true</c> if <i>channel</i> was removed successfully; otherwise, <c>false</c>.</returns>
    /// <exception cref="System.ArgumentNullException"><i>channel</i> is <c>null</c>.</exception>
    /// <exception cref="System.IO.ObjectDisposedException">A <see cref="ChannelCombiner"/> has been closed.</exception>
    public override Boolean Remove(IChannel channel) {
      if (channel == null) throw new ArgumentNullException("channel");

      if (_closed) throw new ObjectDisposedException(this.GetType().Name, "The ChannelCombiner has been closed.");

      if (_channels.Remove(channel)) {
        QueuedMessageCount -= channel.QueuedMessageCount;

        channel.MessageReceived -= OnMessageReceived;
        channel.MessageEnqueued -= OnMessageEnqueued;
        channel.MessageDequeued -= OnMessageDequeued;

        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes all channels from the <see cref="ChannelCombiner"/>.
    /// </summary>
    /// <exception cref="System.IO.ObjectDisposedException">A <see cref="ChannelCombiner"/> has been closed.</exception>
    public override void Clear() {
      if (_closed) throw new ObjectDisposedException(this.GetType().Name, "The ChannelCombiner has been closed.");

      while (_channels.Count > 0) Remove(_channels[_channels.Count - 1]);
    }

    /// <summary>
    /// Sends a message through the channel, with the specified connection filter.
    /// </summary>
    /// <param name="data">The <see cref="MessageData"/> to send.  This will determine the contents of
    /// the <see cref="Message"/>s received on the remote peers.</param>
    /// <param name="mode">The <see cref="TransmitMode"/> that messages should be sent with.  This
    /// determines the reliability and ordering characteristics of the message.</param>
    /// <param name="streamIndex">The index of the stream to send the data over.</param>
    /// <param name="connectionFilter">A <see cref="Predicate{T}"/> of <see cref="MessengerID"/>
    /// that indicates which remote messengers should receive the message.  If the predicate returns <c>true</c>
    /// for a particular ID, the message will be sent to the corresponding remote peer.
    /// If <c>null</c> is specified, all connections will receive the message.</param>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="IChannel"/> is closed.</exception>
    /// <exception cref="System.NotSupportedException">The <see cref="IChannel"/> does not support the specified transmission mode.</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">The <see cref="IChannel"/> does not support the specified stream index.</exception>
    public void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, Byte streamIndex = 0,
      Predicate<MessengerID> connectionFilter = null) {
      if (_closed) throw new ObjectDisposedException(this.GetType().Name, "The ChannelCombiner has been closed.");

      foreach (var channel in _channels) {
        channel.SendMessage(data, mode, streamIndex, connectionFilter);
      }
    }

    /// <summary>
    /// Sends a message through the channel to a specific connection.
    /// </summary>
    /// <param name="data">The <see cref="MessageData"/> to send.  This will determine the contents of
    /// the <see cref="Message"/>s received on the remote peers.</param>
    /// <param name="connection">The <see cref="Connection"/> to which the messages should be sent.</param>
    /// <param name="mode">The <see cref="TransmitMode"/> that messages should be sent with.  This
    /// determines the reliability and ordering characteristics of the message.</param>
    /// <param name="streamIndex">The index of the stream to send the data over.</param>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="IChannel"/> is closed.</exception>
    /// <exception cref="System.NotSupportedException">The <see cref="IChannel"/> does not support the specified transmission mode.</exception>
    /// <exception cref="System.ArgumentOutOfRangeException">The <see cref="IChannel"/> does not support the specified stream index.</exception>
    public void SendMessageTo(MessageData data, Connection connection,
      TransmitMode mode = TransmitMode.Reliable, Byte streamIndex = 0) {
      if (_closed) throw new ObjectDisposedException(this.GetType().Name, "The ChannelCombiner has been closed.");

      foreach (var channel in _channels) {
        channel.SendMessageTo(data, connection, mode, streamIndex);
      }
    }
    /// <summary>
    /// Removes the first <see cref="Halfling.Network.Message" /> in the queue.
    /// </summary>
    /// <returns>The first <see cref="Halfling.Network.Message" /> in the queue.</returns>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="IChannel" /> is closed.</exception>
    /// <exception cref="System.InvalidOperationException">There are no messages in the queue.</exception>
    public Message DequeueMessage() {
      if (_closed) throw new ObjectDisposedException(this.GetType().Name, "The ChannelCombiner has been closed.");
      if (QueuedMessageCount == 0) throw new InvalidOperationException("There are no queued messages to receive.");

      foreach (var channel in _channels) {
        if (channel.QueuedMessageCount > 0) {
          var msg = channel.DequeueMessage();
          var newMessage =
            Message.Alloc(msg.Data, msg.SenderID, msg.SenderIPEP, channel, msg.Mode, msg.StreamIndex);
          msg.Release();

          return newMessage;
        }
      }

      throw new Exception("Internal error: Should have found a queued message to return.");
    }
    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="IEnumerator{T}" /> that can be used to iterate through the collection.
    /// </returns>
    public override IEnumerator<IChannel> GetEnumerator() {
      return _channels.GetEnumerator();
    }
    /// <summary>
    /// Gets the maximum recommended message length of all of the associated channels.
    /// </summary>
    /// <param name="mode">The transmit mode for the sent message.</param>
    /// <returns>The maximum recommended message length, in bytes.</returns>
    public Int32 GetIdealMessageLength(TransmitMode mode) {
      return _channels.Count > 0 ? _channels.Min(c => c.GetIdealMessageLength(mode)) : Int32.MaxValue;
    }
    /// <summary>
    /// Handles the MessageReceived event of the internal channels.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">A <see cref="MessageReceivedEventArgs"/> instance containing the event data.</param>
    private void OnMessageReceived(Object sender, MessageReceivedEventArgs e) {
      var sourceChannel = (IChannel)sender;
      var newMessage =
        Message.Alloc(e.Message.Data, e.Message.SenderID, e.Message.SenderIPEP, sourceChannel, e.Message.Mode,
          e.Message.StreamIndex);

      Boolean enqueue;

      if (MessageReceived != null) {
        var mre = new MessageReceivedEventArgs(newMessage, false);

        MessageReceived(this, mre);
        enqueue = mre.Enqueue;
      }
      else {
        enqueue = true;
      }

      newMessage.Release();

      e.Enqueue = enqueue;

      if (AutoForward) {
        foreach (var channel in this.Where(c => c != sourceChannel)) {
          channel.SendMessage(e.Message.Data, e.Message.Mode);
        }
      }
    }

    /// <summary>
    /// Handles the OnMessageEnqueued event for the internal channels.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">A <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnMessageEnqueued(Object sender, EventArgs e) {
      QueuedMessageCount++;

      if (MessageEnqueued != null) MessageEnqueued(this, EventArgs.Empty);
    }

    /// <summary>
    /// Handles the OnMessageDequeued event for the internal channels.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">A <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnMessageDequeued(Object sender, EventArgs e) {
      QueuedMessageCount--;

      if (MessageDequeued != null) MessageDequeued(this, EventArgs.Empty);
    }

    #endregion

    #region IChannel Members

    #region Events

    /// <summary>
    /// Occurs when a <see cref="Message"/> is received, before it is added to the <see cref="IChannel"/>.
    /// </summary>
    public event EventHandler<MessageReceivedEventArgs> MessageReceived;

    /// <summary>
    /// Occurs when a <see cref="Message"/> is added to the channel for reception.
    /// </summary>
    public event EventHandler<EventArgs> MessageEnqueued;

    /// <summary>
    /// Occurs after a <see cref="Message"/> is removed from the channel.
    /// </summary>
    public event EventHandler<EventArgs> MessageDequeued;

    #endregion

    #endregion

    /// <summary>
    /// Occurs when the <see cref="ChannelCombiner"/> is closed.
    /// </summary>
    public event EventHandler<EventArgs> Closed;
  }

  #endregion

  #region Channel Splitter

  /// <summary>
  /// Provides a base implementation of a class that splits a higher-level &quot;master&quot;
  /// <see cref="IChannel"/> into a collection of channels, each of which
  /// expose a &quot;tag&quot; that identifies the expected format of messages and controls
  /// the route of messages sent through the channel.
  /// </summary>
  /// <typeparam name="TIdentifier">The tag type of the <see cref="SplitChannel{TIdentifier}"/>s.</typeparam>
  public abstract partial class ChannelSplitter<TIdentifier> : IEnumerable, IDisposable {

    #region Properties

    /// <summary>
    /// Gets the number of opened channels.
    /// </summary>
    /// <value>The number of opened channels.</value>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelSplitter{TIdentifier}"/> is closed.</exception>
    public Int32 ChannelCount {
      get { return _channels.Count; }
    }

    /// <summary>
    /// Gets a <see cref="SplitChannel{TTag}"/> with a particular tag.
    /// </summary>
    /// <param name="id">The ID of the desired channel.</param>
    /// <value>The <see cref="SplitChannel{TTag}"/> with the specified tag.</value>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelSplitter{TIdentifier}"/> is closed.</exception>
    public SplitChannel<TIdentifier> this[TIdentifier id] {
      get {
        lock (_channels) {
          return _channels[id];
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ChannelSplitter{TIdentifier}"/> is open.
    /// </summary>
    /// <value><c>true</c> if this <see cref="ChannelSplitter{TIdentifier}"/> is open; otherwise, <c>false</c>.</value>
    public Boolean IsOpen {
      get { return !_closed; }
    }

    #endregion

    /// <summary>
    /// Occurs when the <see cref="ChannelSplitter{TIdentifier}.Close" /> method is called.
    /// </summary>
    public event EventHandler<EventArgs> Closed;

    #region Methods

    /// <summary>
    /// Closes the <see cref="ChannelSplitter{TIdentifier}"/>.
    /// </summary>
    void IDisposable.Dispose() {
      Close();
    }

    /// <summary>
    /// Closes the <see cref="ChannelSplitter{TIdentifier}"/> and all of it&apos;s
    /// <see cref="SplitChannel{TTag}"/>s.
    /// </summary>
    public void Close() {
      if (_closed) return;

      _baseChannel.MessageReceived -= OnMessageReceived;
      _baseChannel.Closed -= OnBaseChannelClosed;

      CloseAllChannels();

      _closed = true;

      if (Closed != null) Closed(this, EventArgs.Empty);
    }

    /// <summary>
    /// Opens a <see cref="SplitChannel{TTag}"/> with a new available ID.
    /// </summary>
    /// <returns>The <see cref="SplitChannel{TTag}"/> that was opened with a new available object ID.</returns>
    /// <remarks><b>NOTE:</b> Calling <see cref="ChannelSplitter{TIdentifier}.OpenChannel()"/>
    /// repeatedly with this function will guarantee that the
    /// tags for the new channels are unique from each other and from those
    /// of any other open <see cref="SplitChannel{TTag}"/>.</remarks>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelSplitter{TIdentifier}"/> is closed.</exception>
    public SplitChannel<TIdentifier> OpenChannel() {
      lock (_channels) {
        return OpenChannel(GetAvailableChannelID());
      }
    }

    /// <summary>
    /// Opens a <see cref="SplitChannel{TTag}"/> with a particular ID.
    /// </summary>
    /// <param name="id">The ID of the channel to open.</param>
    /// <returns>The <see cref="SplitChannel{TTag}"/> that was opened.</returns>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelSplitter{TIdentifier}"/> is closed.</exception>
    /// <exception cref="System.InvalidOperationException">The <see cref="SplitChannel{TTag}"/> with the specified
    /// ID already exists in this <see cref="SplitChannel{TTag}"/>.</exception>
    public SplitChannel<TIdentifier> OpenChannel(TIdentifier id) {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name,
          "The ChannelSplitter is not open.");

      if (IsChannelOpen(id))
        throw new InvalidOperationException("The SplitChannel " + id + " is already open.");

      var ch = new InternalSplitChannel(this, id);

      lock (_channels) {
        _channels.Add(id, ch);
      }

      return ch;
    }

    /// <summary>
    /// Closes a <see cref="SplitChannel{TTag}"/> with a particular ID.
    /// </summary>
    /// <param name="id">The ID of the channel to close.</param>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelSplitter{TIdentifier}"/> is closed.</exception>
    /// <exception cref="System.InvalidOperationException">The specified <see cref="SplitChannel{TTag}"/> is not open.</exception>
    public void CloseChannel(TIdentifier id) {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name,
          "The ChannelSplitter is not open.");

      if (!IsChannelOpen(id))
        throw new InvalidOperationException("The SplitChannel " + id + " is not open.");

      lock (_channels) {
        _channels[id].Close();
      }
    }

    /// <summary>
    /// Closes all of the <see cref="SplitChannel{TTag}"/>s that are currently open.
    /// </summary>
    /// <exception cref="System.IO.ObjectDisposedException">The <see cref="ChannelSplitter{TIdentifier}"/> is closed.</exception>
    public void CloseAllChannels() {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name,
          "The ChannelSplitter is not open.");

      lock (_channels) {
        while (_channels.Count > 0) _channels.Values.First().Close();
      }
    }

    /// <summary>
    /// Determines whether a <see cref="SplitChannel{TTag}"/> with the specified ID is open.
    /// </summary>
    /// <param name="id">The ID of the desired channel.</param>
    /// <returns><c>true</c> if the specified <see cref="SplitChannel{TTag}"/> is open; otherwise, <c>false</c>.</returns>
    public Boolean IsChannelOpen(TIdentifier id) {
      lock (_channels) {
        return _channels.ContainsKey(id);
      }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
    public IEnumerator<SplitChannel<TIdentifier>> GetEnumerator() {
      return _channels.Values.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>An <see cref="IEnumerator"/> object that can be used to iterate through the collection.</returns>
    IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }
    /// <summary>
    /// Gets an available channel ID in a thread-safe manner.
    /// </summary>
    /// <returns>The next ID available.</returns>
    public TIdentifier GetAvailableChannelID() {
      lock (_channels) {
        TIdentifier result;

        do {
          result = GetNextChannelID();
        } while (IsChannelOpen(result));

        return result;
      }
    }

    /// <summary>
    /// Handles the MessageReceived event of the base channel.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">A <see cref="MessageReceivedEventArgs"/> instance containing the event data.</param>
    private void OnMessageReceived(Object sender, MessageReceivedEventArgs e) {
      var dataStream = e.Message.Data.GetStream(true);
      var dataReader = e.Message.Data.GetReader(false);

      var id = ReadIdentifier(dataReader, e.Message);

      lock (_channels) {
      if (_channels.TryGetValue(id, out var ch)) {
        var data = MessageData.Alloc(dataStream, (Int32)(dataStream.Length - dataStream.Position));
        var message = Message.Alloc(data, e.Message.SenderID, e.Message.SenderIPEP, e.Message.SourceChannel, e.Message.Mode, e.Message.StreamIndex);

        data.Release();

        ch.ReceiveMessage(message);
        message.Release();
      }
      else if (ThrowIfChannelNotOpen) {
        throw new RoutingException<TIdentifier>(id);
      }
      }
    }

    /// <summary>
    /// Handles the Closed event of the _baseChannel control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnBaseChannelClosed(Object sender, EventArgs e) {
      this.Close();
    }

    #endregion

    /// <summary>
    /// Provides a base implementation of <see cref="SplitChannel{TIdentifier}"/> for usage
    /// in classes that derive from <see cref="ChannelSplitter{TIdentifier}"/>.
    /// </summary>
    private partial class InternalSplitChannel : SplitChannel<TIdentifier> {
      /// <summary>
      /// Gets the number of queued received messages.
      /// </summary>
      /// <value>The number of queued received messages.</value>
      public override Int32 QueuedMessageCount {
        get { return _receivedMessages.Count; }
      }

      /// <summary>
      /// Gets a value indicating whether this <see cref="SplitChannel{TTag}"/> is open.
      /// </summary>
      /// <value><c>true</c> if the <see cref="SplitChannel{TTag}"/> is open; otherwise, <c>false</c>.</value>
      public override Boolean IsOpen {
        get {
          lock (_splitter._channels) {
            return _splitter.IsChannelOpen(this.UniqueID) && _splitter[this.UniqueID] == this;
          }
        }
      }

      /// <summary>
      /// Gets the collection of connections through which messages on this channel can be sent.
      /// </summary>
      /// <value>The collection of <see cref="Connection"/>s through which this channel can send messages.</value>
      public override IEnumerable<Connection> Connections {
        get { return _splitter._baseChannel.Connections; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="InternalSplitChannel"/> class.
      /// </summary>
      /// <param name="splitter">The <see cref="ChannelSplitter{TIdentifier}"/> that owns this channel.</param>
      /// <param name="id">The ID of this channel.</param>
      public InternalSplitChannel(ChannelSplitter<TIdentifier> splitter, TIdentifier id)
        : base(id) {
        _receivedMessages = new Queue<Message>();
        _splitter = splitter;
      }
      /// <summary>
      /// Closes the channel.
      /// </summary>
      public override void Close() {
        lock (_splitter._channels) {
          if (!IsOpen) return;

          _splitter._channels.Remove(this.UniqueID);
          this.InvokeClosed();
        }
      }
      /// <summary>
      /// Sends a message through the channel, with the specified connection filter.
      /// </summary>
      /// <param name="data">The <see cref="MessageData"/> to send.  This will determine the contents of
      /// the <see cref="Message"/>s received on the remote peers.</param>
      /// <param name="mode">The <see cref="TransmitMode"/> that messages should be sent with.  This
      /// determines the reliability and ordering characteristics of the message.</param>
      /// <param name="streamIndex">The index of the stream to send the data over.</param>
      /// <param name="connectionFilter">A <see cref="Predicate{T}"/> of <see cref="MessengerID"/>
      /// that indicates which remote messengers should receive the message.  If the predicate returns <c>true</c>
      /// for a particular ID, the message will be sent to the corresponding remote peer.
      /// If <c>null</c> is specified, all connections will receive the message.</param>
      /// <exception cref="System.IO.ObjectDisposedException">The <see cref="SplitChannel{TTag}"/> is closed.</exception>
      public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable,
        Byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null) {
        if (!IsOpen) throw new ObjectDisposedException(this.GetType().Name, "The SplitChannel is closed.");
        if (data == null) throw new ArgumentNullException("data");

        using (var baseData = GetBaseChannelData(data, ref streamIndex)) {
          _splitter._baseChannel.SendMessage(baseData, mode, streamIndex, connectionFilter);
        }
      }
      /// <summary>
      /// Sends a message through the channel to a specific connection.
      /// </summary>
      /// <param name="data">The <see cref="MessageData"/> to send.  This will determine the contents of
      /// the <see cref="Message"/>s received on the remote peers.</param>
      /// <param name="connection">The <see cref="Connection"/> to which the messages should be sent.</param>
      /// <param name="mode">The <see cref="TransmitMode"/> that messages should be sent with.  This
      /// determines the reliability and ordering characteristics of the message.</param>
      /// <param name="streamIndex">The index of the stream to send the data over.</param>
      /// <exception cref="System.IO.ObjectDisposedException">The <see cref="SplitChannel{TTag}"/> is closed.</exception>
      public override void SendMessageTo(MessageData data, Connection connection,
        TransmitMode mode = TransmitMode.Reliable, Byte streamIndex = 0) {
        if (!IsOpen) throw new ObjectDisposedException(this.GetType().Name, "The SplitChannel is closed.");
        if (data == null) throw new ArgumentNullException("data");

        using (var baseData = GetBaseChannelData(data, ref streamIndex)) {
          _splitter._baseChannel.SendMessageTo(baseData, connection, mode, streamIndex);
        }
      }
      /// <summary>
      /// For a detailed description of this member, see <see cref="IChannel.DequeueMessage()"/>.
      /// </summary>
      public override Message DequeueMessage() {
        if (!IsOpen) throw new ObjectDisposedException(this.GetType().Name, "The SplitChannel is closed.");
        if (_receivedMessages.Count == 0) throw new InvalidOperationException("There are no queued messages to receive.");

        var msg = _receivedMessages.Dequeue();
        InvokeMessageDequeued();

        return msg;
      }

      /// <summary>
      /// Queues a received message for this channel.
      /// </summary>
      /// <param name="message">A <see cref="Message"/> which has been received for this channel.</param>
      public void ReceiveMessage(Message message) {
        InvokeMessageReceived(message, out var enqueue);

        if (!enqueue) return;

        message.Retain();
        _receivedMessages.Enqueue(message);
        InvokeMessageEnqueued();
      }
      /// <summary>
      /// Gets the maximum recommended message length.
      /// </summary>
      /// <param name="mode">The transmit mode for the sent message.</param>
      /// <returns>The maximum recommended message length, in bytes.</returns>
      public override Int32 GetIdealMessageLength(TransmitMode mode) {
        return _splitter._baseChannel.GetIdealMessageLength(mode) - _splitter.GetIdentifierSize();
      }
      /// <summary>
      /// Gets the <see cref="MessageData"/> to send through the underlying channel,
      /// given a desired user <see cref="MessageData" /> payload.
      /// </summary>
      /// <param name="userData">The user&apos;s <see cref="MessageData" /> payload.</param>
      /// <param name="streamIndex">On input, contains the requested stream index.  On output, contains
      /// the actual stream index used on the underlying base channel.</param>
      /// <returns>The <see cref="MessageData"/> to send through the underlying channel.</returns>
      private MessageData GetBaseChannelData(MessageData userData, ref Byte streamIndex) {
        var dataStream = userData.GetStream(true);

        var baseData = MessageData.Alloc(0);
        var baseWriter = baseData.GetWriter(true);

        _splitter.WriteIdentifier(baseWriter, this.UniqueID, ref streamIndex);
        baseWriter.Write(dataStream.GetBuffer(), 0, (Int32)dataStream.Length);

        return baseData;
      }
    }
  }

  #endregion
}
