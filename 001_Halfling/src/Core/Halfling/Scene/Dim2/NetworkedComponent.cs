using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Network;
using Halfling.Network.Rpc;
using System.IO;

namespace Halfling.Scene.Dim2 {
    /// <summary> A component restricted to work only on scenes that support networking. </summary>
    public class NetworkedComponent : Component {
        #region State persistence
        /// <summary> Structure containing information about the state-persistence delegate override states. </summary>
        private class OverrideInfo {
            public bool OverridesWriteState;
            public bool OverridesReadState;
        }
        /// <summary> A delegate that points to the type's method overload of WriteState. </summary>
        private delegate void WriteStateDelegate(BinaryWriter writer);
        /// <summary> A delegate that points to the type's method overload of ReadState. </summary>
        private delegate void ReadStateDelegate(BinaryReader reader);
        /// <summary> Caches all of the type's OverrideInfo data so it doesn't have to be recalculated each instantiation. </summary>
        private static readonly Dictionary<Type, OverrideInfo> _overrideInfos = new Dictionary<Type, OverrideInfo>();
        /// <summary> Keeps state informations that are known about at run-time. </summary>
        private readonly OverrideInfo _overrideInfo;

        /// <summary> Returns if this class has an implementation of the WriteState response to reflect state to other instances. </summary>
        public bool OverridesWriteState { get { return _overrideInfo.OverridesWriteState; } }
        /// <summary> Returns if this class has an implementation of the ReadState response to reflect state from other instances. </summary>
        public bool OverridesReadState { get { return _overrideInfo.OverridesReadState; } }
        /// <summary> Gets if this component overrides either the read or write state mechanism, enabling state persistence. </summary>
        public bool PersistsState { get { return OverridesWriteState || OverridesReadState; } }
        #endregion


        #region Networking identification.
        private ObjectID? _curObjectID;
        private ObjectID? _rememberedObjectID;

        /// <summary> The manager that sends and receives this component's RPCs. </summary>
        public RpcManager RpcManager { get; }
        /// <summary> A reflector that reflects objects for RPCs. </summary>
        public RpcReflector RpcReflector { get; }
        /// <summary> Gets or sets the unique ID of the user that owns this object. </summary>
        public int OwnerID { 
            get { return p_ownerID; }
            set {
                if (p_ownerID != value) {
                    p_ownerID = value;

                    RpcManager.OwnerID = value;
                    if (RootNode != null && IsActive && NetworkingEnabled) {
                        ReChannel();
                    }//if
                }//if
            }
        }
        private int p_ownerID;
        /// <summary> Gets or sets the index provided by the component owner of the object, or null if it is automatically selected. </summary>
        public int? ObjectIndex {
            get { return p_objectIndex; }
            set {
                if (p_objectIndex != value) {
                    p_objectIndex = value;
                    if (p_objectIndex.HasValue && RootNode != null && IsActive && NetworkingEnabled) {
                        ReChannel();
                    }//if
                }
            }
        }
        private int? p_objectIndex;

        /// <summary> Gets the current ID of the object. If the object is not attached to a scene that supports networking, InvalidOperationException will be thrown. </summary>
        /// <remarks> The reason this will throw an exception is because if ObjectIndex is unspecified, it is automatically generated and LastObjectID has to be used. </remarks>
        public ObjectID ObjectID {
            get {
                // If the object ID is dictated by a set index, then we don't have to wait for it to be registered to have an ObjectID.
                if(ObjectIndex != null) {
                    return new ObjectID(OwnerID, ObjectIndex.Value);
                }
                // If there is a registered _curObjectID, return it.
                if(_curObjectID != null) {
                    return _curObjectID.Value;
                }
                // This means that the object is registered with an auto-generated ID, so it is not possible to retrieve
                // a valid ObjectID unless retrieved through LastObjectID.
                throw new InvalidOperationException("Could not retrieve ObjectID because this networked component has an automatically-generated " +
                    "ObjectIndex and is not currently registered as a networked object.");
            }
        }
        /// <summary> Gets the last object ID that this object was registered as, even if it isn't currently registered. </summary>
        public ObjectID? LastObjectID {
            get {
                // If the object ID is dictated by a set index, then we don't have to wait for it to be registered to have an ObjectID.
                if(ObjectIndex != null) {
                    return new ObjectID(OwnerID, ObjectIndex.Value);
                }
                // If there is a registered _curObjectID, return it.
                if(_curObjectID != null) {
                    return _curObjectID.Value;
                }
                // If there an auto-generated ID was registered before, return that.
                return _rememberedObjectID;
            }
        }

        /// <summary> Gets if this networked component is owned by the current user or not, or returns true if not on a networked scene. </summary>
        public bool IsOwned {
            get { return RootNode == null || RootNode.Messenger == null || RootNode.Messenger.UniqueID == OwnerID; }
        }
        #endregion

        bool p_networkingEnabled = true;
        /// <summary> If networking should be enabled for this particular component. If false, this component will not have any RPCs or state communicated during networked sessions. </summary>
        public bool NetworkingEnabled {
            get { return p_networkingEnabled; }
            set {
                if (p_networkingEnabled != value) {
                    // Enable networking when:
                    // 1) Setting to true,
                    // 2) Component is active, and
                    // 3) RootNode.Messenger is not null
                    if (value && IsActive && RootNode.Messenger != null) {
                        OnNetworkingEnabled();
                    }
                    p_networkingEnabled = value;
                    // Disable networking when:
                    // 1) Setting to false,
                    // 2) Component is active, and
                    // 3) RootNode.Messenger is not null
                    if (!value && IsActive && RootNode.Messenger != null) {
                        OnNetworkingDisabled();
                    }
                }
            }
        }

        /// <summary> Initializes the NetworkedComponent. Call this from child types. </summary>
        protected NetworkedComponent(int ownerID, int? objectIndex, bool registerRpcs = true) {
            _overrideInfo = GetOverrideInfo();
            RpcManager = new RpcManager(null, null, null, false, null, AliasSize.Bits8);
            RpcReflector = new RpcReflector(RpcManager);
            if (registerRpcs) {
                RpcReflector.RegisterRpcsFor(this);
            }

            OwnerID = ownerID;
            ObjectIndex = objectIndex;
        }

        /// <summary> Invokes all methods on the given object that are applied with RpcMethodAttribute automatically. 
        /// The first word of each argument is used to identify the RPC, and must match the RPC's ID. Use method 
        /// name prefix to filter which methods to attempt to register if they are not all relevant. </summary>
        public void RegisterRpcsFor(object obj, string methodNamePrefix = null) {
            RpcReflector.RegisterRpcsFor(obj, methodNamePrefix);
        }

        /// <summary> Invokes an action by RPC ID. </summary>
        public void InvokeAction(string rpcID, params object[] args) {
            RpcManager.DynamicInvokeAction(rpcID, args);
        }
        /// <summary> Invokes an action by RPC ID for the given receivers. </summary>
        public void InvokeActionFor(string rpcID, RpcReceivers receivers, params object[] args) {
            RpcManager.DynamicInvokeActionFor(rpcID, receivers, args);
        }
        /// <summary> Invokes a function by RPC ID. This function's return value (and all related exceptions thrown as a result) will not be immediately available. </summary>
        /// <returns> The task object that allows querying of the function's result when it is received in response. </returns>
        public Task<object> InvokeFunc(string rpcID, params object[] args) {
            return RpcManager.DynamicInvokeFunc(rpcID, args);
        }
        /// <summary> Invokes a function by RPC ID for the given receivers, or throws an invalid operation exception if the match doesn't have exactly one Server or Client. This function's return value (and all related exceptions thrown as a result) will not be immediately available. </summary>
        /// <returns> The task object that allows querying of the function's result when it is received in response. </returns>
        public Task<object> InvokeFuncFor(string rpcID, RpcReceivers receivers, params object[] args) {
            return RpcManager.DynamicInvokeFuncFor(rpcID, receivers, args);
        }


        #region Abstract writing and reading methods
        /// <summary> Persists the current state of the object to the writer. Note: THE ORDER STATE IS WRITTEN MUST MATCH THE ORDER IT IS READ IN. </summary>
        /// <param name="writer"> The binary writer to write information to. </param>
        protected virtual void WriteState(BinaryWriter writer) {
            throw new InvalidOperationException("The WriteState method has not been overridden in the derived class.");
        }
        /// <summary> Restores the current state of the object from the reader. Note: THE ORDER STATE IS WRITTEN MUST MATCH THE ORDER IT IS READ IN. </summary>
        /// <param name="reader"> The binary reader to read information from. </param>
        protected virtual void ReadState(BinaryReader reader) {
            throw new InvalidOperationException("The ReadState method has not been overridden in the derived class.");
        }
        #endregion
        #region Component status events
        /// <summary> Triggered when the NetworkedComponent becomes active. </summary>
        protected sealed override void OnComponentActivated() {
            if (RootNode.Messenger == null) {
                RootNode.NetworkingInitialized += OnNetworkingInitialized;
            }//if
            else {
                OnNetworkingInitialized(null, null);
            }//else

            OnNetworkedComponentActivated();
        }
        /// <summary> Triggered when the NetworkedComponent becomes active. Similar to OnActivated, but must not be sealed. </summary>
        protected virtual void OnNetworkedComponentActivated() { }

        /// <summary> Triggered when the NetworkedComponent becomes inactive. </summary>
        protected sealed override void OnComponentDeactivated() {
            RootNode.NetworkingInitialized -= OnNetworkingInitialized;
            if (RootNode.Messenger != null && NetworkingEnabled) {
                OnNetworkingDisabled();
            }//if

            OnNetworkedComponentDeactivated();
        }
        /// <summary> Triggered when the NetworkedComponent becomes inactive. Similar to OnDeactivated, but must not be sealed. </summary>
        protected virtual void OnNetworkedComponentDeactivated() { }

        /// <summary> Triggered when networking is initialized on the scene. Registers the object in the network if networking is enabled for it. </summary>
        private void OnNetworkingInitialized(object sender, EventArgs e) {
            if (NetworkingEnabled) {
                OnNetworkingEnabled();
            }//if
        }
        /// <summary> Re-channels the object onto the <see cref="SceneRoot"/>'s RpcObjectsSplitter for incoming and outgoing network action messages. </summary>
        private void OnNetworkingEnabled() {
            ReChannel();
        }

        private void OnNetworkingDisabled() {
            if (_curObjectID != null) {
                RootNode.UnregisterObjectID(_curObjectID.Value);
                // Remove state transfer callbacks if they've been registered.
                if (OverridesReadState) {
                    RootNode.RemoveStateReader(_curObjectID.Value);
                }//if
                if (OverridesWriteState) {
                    RootNode.RemoveStateWriter(_curObjectID.Value);
                }//if
                RootNode.RpcObjectsSplitter.CloseChannel(_curObjectID.Value);
                RpcManager.Channel = null;
                RpcManager.Messenger = null;
                _curObjectID = null;
            }//if
        }
        #endregion

        #region Utility functions for identifying networkable properties of object and registering for RPCs.
        /// <summary> Re-initializes the object after it has been determined that ObjectID is different than _curObjectID. Unregisters old object if necessary, and registers new object with RootNode. </summary>
        private void ReChannel() {
            if (_curObjectID != null) {
                RootNode.UnregisterObjectID(_curObjectID.Value);
                // Remove state transfer callbacks if they've been registered.
                if (OverridesReadState) {
                    RootNode.RemoveStateReader(_curObjectID.Value);
                }//if
                if (OverridesWriteState) {
                    RootNode.RemoveStateWriter(_curObjectID.Value);
                }//if
                RootNode.RpcObjectsSplitter.CloseChannel(_curObjectID.Value);
                RpcManager.Channel = null;
                RpcManager.Serializer = null;
                _curObjectID = null;
            }//if

            if (RootNode.RpcObjectsSplitter != null) {
                // Open the new channel using the given ObjectIndex, the remembered object ID, or a dynamic allocation (in that order).
                SplitChannel<ObjectID> newChannel;
                if (ObjectIndex != null) {
                    newChannel = RootNode.RpcObjectsSplitter.OpenChannel(OwnerID, ObjectIndex.Value);
                }
                else if (_rememberedObjectID != null && _rememberedObjectID.Value.OwnerID == OwnerID && !RootNode.RpcObjectsSplitter.IsChannelOpen(_rememberedObjectID.Value)) {
                    newChannel = RootNode.RpcObjectsSplitter.OpenChannel(_rememberedObjectID.Value); // Use the remembered object ID
                }
                else {
                    newChannel = RootNode.RpcObjectsSplitter.OpenChannel(OwnerID);
                }
                RpcManager.Channel = newChannel;
                RpcManager.Serializer = RootNode.RpcSerializer;
                RpcManager.Messenger = RootNode.Messenger;
                RpcManager.IsServer = RootNode.IsServer;

                _curObjectID = newChannel.UniqueID;
                _rememberedObjectID = _curObjectID;

                // Set up state transfer callbacks if needed.
                if (OverridesWriteState) {
                    RootNode.AddStateWriter(_curObjectID.Value, WriteState);
                }
                if (OverridesReadState) {
                    RootNode.AddStateReader(_curObjectID.Value, ReadState);
                }
                RootNode.RegisterObjectID(_curObjectID.Value, this);
            }//if
        }
        /// <summary> Retrieves or identifies the override-info for the current type. </summary>
        private OverrideInfo GetOverrideInfo() {
            var type = GetType();
            lock (_overrideInfos) {
                OverrideInfo output;
                if (!_overrideInfos.TryGetValue(type, out output)) {
                    _overrideInfos.Add(type, output = CreateOverrideInfo());
                }
                return output;
            }
        }
        /// <summary> Obtains the override-info for the current type. </summary>
        private OverrideInfo CreateOverrideInfo() {
            var writeStateDelegate = new WriteStateDelegate(WriteState);
            var readStateDelegate = new ReadStateDelegate(ReadState);

            var output = new OverrideInfo();
            output.OverridesWriteState = writeStateDelegate.Method.DeclaringType != typeof(NetworkedComponent);
            output.OverridesReadState = readStateDelegate.Method.DeclaringType != typeof(NetworkedComponent);
            return output;
        }
        #endregion
    }
}
