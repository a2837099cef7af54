using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Graphics;
using Halfling.Network;
using Halfling.Network.Rpc;

namespace Halfling.Scene.Dim2.Networking
{
	/// <summary> Supports <see cref="RpcManager">remote procedure invocation</see> and object state updating via <see cref="ISceneWriteStateComponent">write</see> and <see cref="ISceneReadStateComponent">read</see> states. </summary>
	public partial class NetworkedSceneComponent : SceneComponent
	{
		public RpcManager RpcManager { get; private set; }
		public RpcReflector RpcReflector { get; private set; }
		
		public MessengerID OwnerID
		{
			get { return p_ownerID; }
			set
			{
				RootNode?.AssertOnSceneThread();
				
				if(p_ownerID != value)
				{
					p_ownerID = value;
					RpcManager.OwnerID = value;
					
					if(RootNode != null) ReChannel();
				}
			}
		}

		/// <remarks> If set to <c>null</c>, then the object index will be automatically generated. </remarks>
		public int? ObjectIndex
		{
			get { return p_objectIndex; }
			set
			{
				RootNode?.AssertOnSceneThread();
				
				if(p_objectIndex != value)
				{
					p_objectIndex = value;
					if(p_objectIndex != null && RootNode != null) ReChannel();
				}
			}
		}

		/// <summary> Throws an exception if not currently registered as a networked object and if the object index was set explicitly as null. </summary>
		public ObjectID ObjectID { get { return ObjectIndex != null ? new ObjectID(OwnerID, ObjectIndex.Value) : _curObjectID ?? throw new InvalidOperationException("Could not retrieve ObjectID because this networked component has an automatically-generated ObjectIndex and is not currently registered as a networked object."); } }
		public ObjectID? LastObjectID { get { return ObjectIndex != null ? new ObjectID(OwnerID, ObjectIndex.Value) : _curObjectID ?? _rememberedObjectID; } }
		
		public bool IsOwned { get { return RootNode?.Messenger == null || RootNode.Messenger.UniqueID == OwnerID; } }
		
		public bool OverridesWriteState { get { return _overrideInfo.OverridesWriteState; } }
		public bool OverridesReadState { get { return _overrideInfo.OverridesReadState; } }
		public bool PersistsState { get { return OverridesWriteState || OverridesReadState; } }
		
		/// <summary> Since it's a common operation, this property can be used to quickly toggle both RPC invocations and state reading/writing on and off as a unit. </summary>
		public bool NetworkingEnabled
		{
			get { return p_networkingEnabled; }
			set
			{
				RootNode?.AssertOnSceneThread();
				
				if(p_networkingEnabled != value)
				{
					if(value && IsActive && RootNode.Messenger != null) OnNetworkingEnabled();
					p_networkingEnabled = value;
					if(!value && IsActive && RootNode.Messenger != null) OnNetworkingDisabled();
				}
			}
		}
		
		protected NetworkedSceneComponent(MessengerID ownerID, int? objectIndex, bool registerRpcs = true)
		{
			p_networkingEnabled = true;
			
			_overrideInfo = GetOverrideInfo();
			
			RpcManager = new RpcManager(null, null, null);
			RpcReflector = new RpcReflector(RpcManager);
			if(registerRpcs) RpcReflector.RegisterRpcsFor(this);
			
			OwnerID = ownerID;
			ObjectIndex = objectIndex;
		}
		
		public void RegisterRpcsFor(object obj, string methodNamePrefix = null)
		{
			RpcReflector.RegisterRpcsFor(obj, methodNamePrefix);
		}
		
		/// <remarks> This method blocks the calling thread indefinitely until the remote invocation returns. </remarks>
		public void InvokeAction(string rpcID, params object[] args)
		{
			RpcManager.DynamicInvokeAction(rpcID, args);
		}
		
		/// <remarks> This method blocks the calling thread indefinitely until the remote invocation returns. </remarks>
		public void InvokeActionFor(string rpcID, RpcReceivers receivers, params object[] args)
		{
			RpcManager.DynamicInvokeActionFor(rpcID, receivers, args);
		}
		
		public Task<object> InvokeFunc(string rpcID, params object[] args)
		{
			return RpcManager.DynamicInvokeFunc(rpcID, args);
		}
		
		public Task<object> InvokeFuncFor(string rpcID, RpcReceivers receivers, params object[] args)
		{
			return RpcManager.DynamicInvokeFuncFor(rpcID, receivers, args);
		}
		
		protected virtual void WriteState(System.IO.BinaryWriter writer)
		{
			throw new InvalidOperationException("The WriteState method has not been overridden in the derived class.");
		}
		
		protected virtual void ReadState(System.IO.BinaryReader reader)
		{
			throw new InvalidOperationException("The ReadState method has not been overridden in the derived class.");
		}
		
		protected sealed override void OnComponentActivated()
		{
			if(RootNode.Messenger == null) RootNode.NetworkingInitialized += OnNetworkingInitialized;
			else OnNetworkingInitialized(null, null);
			
			OnNetworkedComponentActivated();
		}
		
		protected virtual void OnNetworkedComponentActivated()
		{
		}

		protected sealed override void OnComponentDeactivated()
		{
			RootNode.NetworkingInitialized -= OnNetworkingInitialized;
			if(RootNode.Messenger != null && NetworkingEnabled) OnNetworkingDisabled();
			
			OnNetworkedComponentDeactivated();
		}
		
		protected virtual void OnNetworkedComponentDeactivated()
		{
		}
		
		private void OnNetworkingInitialized(object sender, EventArgs e)
		{
			if(NetworkingEnabled) OnNetworkingEnabled();
		}
		
		private void OnNetworkingEnabled()
		{
			ReChannel();
		}
		
		private void OnNetworkingDisabled()
		{
			if(_curObjectID != null)
			{
				RootNode.UnregisterObjectID(_curObjectID.Value);
				
				if(OverridesReadState) RootNode.RemoveStateReader(_curObjectID.Value);
				if(OverridesWriteState) RootNode.RemoveStateWriter(_curObjectID.Value);
				
				RootNode.RpcObjectsSplitter.CloseChannel(_curObjectID.Value);
				
				RpcManager.Channel = null;
				RpcManager.Messenger = null;
				_curObjectID = null;
			}
		}
		
		private void ReChannel()
		{
			if(_curObjectID != null)
			{
				RootNode.UnregisterObjectID(_curObjectID.Value);
				
				if(OverridesReadState) RootNode.RemoveStateReader(_curObjectID.Value);
				if(OverridesWriteState) RootNode.RemoveStateWriter(_curObjectID.Value);
				
				RootNode.RpcObjectsSplitter.CloseChannel(_curObjectID.Value);
				
				RpcManager.Channel = null;
				RpcManager.Serializer = null;
				_curObjectID = null;
			}
			
			if(RootNode.RpcObjectsSplitter != null)
			{
				var channel =
					ObjectIndex != null ? RootNode.RpcObjectsSplitter.OpenChannel(OwnerID, ObjectIndex.Value) :
					_rememberedObjectID != null && _rememberedObjectID.Value.OwnerID == OwnerID && !RootNode.RpcObjectsSplitter.IsChannelOpen(_rememberedObjectID.Value) ? RootNode.RpcObjectsSplitter.OpenChannel(_rememberedObjectID.Value) :
					RootNode.RpcObjectsSplitter.OpenChannel(OwnerID);
				
				RpcManager.Channel = channel;
				RpcManager.Serializer = RootNode.RpcSerializer;
				RpcManager.Messenger = RootNode.Messenger;
				RpcManager.IsServer = RootNode.IsServer;
				
				_curObjectID = channel.UniqueID;
				_rememberedObjectID = _curObjectID;
				
				if(OverridesWriteState) RootNode.AddStateWriter(_curObjectID.Value, WriteState);
				if(OverridesReadState) RootNode.AddStateReader(_curObjectID.Value, ReadState);
				
				RootNode.RegisterObjectID(_curObjectID.Value, this);				
			}
		}
		
		#region State

		private class OverrideInfo
		{
			/// <remarks> Setting this to false can prevent duplicates. In this case, whatever object that owns this component is responsible for writing its state (which will automatically include this component's state). </remarks>
			public bool OverridesWriteState { get; set; }
			
			/// <remarks> Setting this to false can prevent duplicates. In this case, whatever object that owns this component is responsible for reading its state (which will automatically include this component's state). </remarks>
			public bool OverridesReadState { get; set; }
		}
		
		private static readonly Dictionary<Type, OverrideInfo> _overrideInfos = new Dictionary<Type, OverrideInfo>();
		
		private OverrideInfo GetOverrideInfo()
		{
			Type type = GetType();
			
			lock(_overrideInfos)
			{
				OverrideInfo info;
				if(!_overrideInfos.TryGetValue(type, out info)) _overrideInfos.Add(type, info = CreateOverrideInfo());
				return info;
			}
		}

		private OverrideInfo CreateOverrideInfo()
		{
			var writeState = new WriteStateDelegate(WriteState);
			var readState = new ReadStateDelegate(ReadState);
			
			return new OverrideInfo()
			{
				OverridesWriteState = writeState.Method.DeclaringType != typeof(NetworkedSceneComponent),
				OverridesReadState = readState.Method.DeclaringType != typeof(NetworkedSceneComponent),
			};
		}
		
		#endregion
	}
}
