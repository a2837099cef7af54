using System;
using System.Collections;
using System.Collections.Generic;
using Halfling.Collections;
using Halfling.Events;
using Halfling.Serialization.Binary;

namespace Halfling.Network.Rpc
{
	/// <summary>
	/// Wraps around an <see cref="ICollection"/> and exposes methods that can be called remotely
	/// to synchronize the collection across the network.
	/// </summary>
	public partial class RpcCollectionWrapper<TItem, TCollection> : ICollection<TItem>, IAfterRegisterRpcs
		where TCollection : ICollection<TItem>
	{
		// Occurs when the owner receives a request to add an item to the collection. This request is sent by a non-owner.
		public event EventHandler<RpcCollectionChangeRequestedEventArgs<TItem>> AddRequested;

		// Occurs when the owner receives a request to remove an item from the collection. This request is sent by a non-owner.
		public event EventHandler<RpcCollectionChangeRequestedEventArgs<TItem>> RemoveRequested;

		// Occurs when the owner receives a request clear the collection. This request is sent by a non-owner.
		public event EventHandler<RpcCollectionChangeRequestedEventArgs<TItem>> ClearRequested;

		// Occurs after an item is added to the collection.
		public event EventHandler<CollectionItemEventArgs<TItem>> ItemAdded;

		// Occurs after an item is removed from the collection.
		public event EventHandler<CollectionItemEventArgs<TItem>> ItemRemoved;


		// Returns the number of items in the wrapped collection.
		public int Count { get { return BackingCollection.Count; } }


		/// <summary>
		/// Creates a new RpcCollectionWrapper that contains the given collection.
		/// </summary>
		public RpcCollectionWrapper(TCollection collection, RpcAccessibility accessibility = RpcAccessibility.All)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));

			BackingCollection = collection;
			Accessibility = accessibility;
		}


		/// <summary>
		/// Requests the owning Messenger to add an item. This is called by any Messenger, but is only executed on the collection's owner.
		/// <para>The Messenger that calls this function must allow synchronization of the RPC.</para>
		/// </summary>
		/// <param name="item"></param>
		public void RequestAdd(TItem item)
		{
			if (!IsLocallyCallable())
				throw new InvalidOperationException("The local Messenger does not have the right to modify this collection.");

			_requestAddRpc.Invoke(item, RpcReceivers.Owner);
		}
		// <summary>
		// Adds the item to the collection locally.
		// </summary>
		public virtual void AddLocal(TItem item)
		{
			int cnt = BackingCollection.Count;
			BackingCollection.Add(item);
			if (BackingCollection.Count == cnt + 1) // Count may not reflect the addition of the item if it already exists (e.g. HashSet) or couldn't be added (e.g. FixedCollection)
				InvokeItemAdded(item);
		}


		/// <summary>
		/// Requests the owning Messenger to remove an item. This is called by any Messenger, but is only executed on the collection's owner.
		/// <para>The Messenger that calls this function must allow synchronization of the RPC.</para>
		/// </summary>
		public void RequestRemove(TItem item)
		{
			if (!IsLocallyCallable())
				throw new InvalidOperationException("The local Messenger does not have the right to modify this collection.");

			_requestRemoveRpc.Invoke(item, RpcReceivers.Owner);
		}
		// Removes the item from the collection locally.
		public virtual bool RemoveLocal(TItem item)
		{
			bool result = BackingCollection.Remove(item);
			if (result)
				InvokeItemRemoved(item);
			return result;
		}


		/// <summary>
		/// Requests the owning Messenger to clear the collection. This is called by any Messenger, but is only executed on the collection's owner.
		/// <para>The Messenger that calls this function must allow synchronization of the RPC.</para>
		/// </summary>
		public void RequestClear()
		{
			if (!IsLocallyCallable())
				throw new InvalidOperationException("The local Messenger does not have the right to modify this collection.");

			_requestClearRpc.Invoke(RpcReceivers.Owner);
		}
		// Clears the collection locally.
		public virtual void ClearLocal()
		{
			var arr = new List<TItem>(BackingCollection);
			for (int i = arr.Count - 1; i >= 0; i--)
			{
				var item = arr[i];
				BackingCollection.Remove(item);
				InvokeItemRemoved(item);
			}
		}


		public bool Contains(TItem item)
		{
			return BackingCollection.Contains(item);
		}

		public void CopyTo(TItem[] array, int arrayIndex)
		{
			BackingCollection.CopyTo(array, arrayIndex);
		}

		public IEnumerator<TItem> GetEnumerator()
		{
			return BackingCollection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return BackingCollection.GetEnumerator();
		}


		protected bool IsLocallyCallable()
		{
			return RpcTools.IsLocallyCallable(Accessibility, _manager);
		}

		protected bool IsCallableBy(MessengerID senderID)
		{
			return RpcTools.IsCallableBy(senderID, Accessibility, _manager);
		}


		private bool InvokeAddRequested(ref TItem item, RpcInfo rpcInfo)
		{
			if (AddRequested != null)
			{
				var args = new RpcCollectionChangeRequestedEventArgs<TItem>(item, rpcInfo, true);
				AddRequested(this, args);
				item = args.Item;
				return args.AcceptRequest;
			}

			return true;
		}

		private bool InvokeRemoveRequested(ref TItem item, RpcInfo rpcInfo)
		{
			if (RemoveRequested != null)
			{
				var args = new RpcCollectionChangeRequestedEventArgs<TItem>(item, rpcInfo, true);
				RemoveRequested(this, args);
				item = args.Item;
				return args.AcceptRequest;
			}

			return true;
		}

		private bool InvokeClearRequested(RpcInfo rpcInfo)
		{
			if (ClearRequested != null)
			{
				var args = new RpcCollectionChangeRequestedEventArgs<TItem>(default(TItem), rpcInfo, true);
				ClearRequested(this, args);
				return args.AcceptRequest;
			}

			return true;
		}

		protected void InvokeItemAdded(TItem item) => ItemAdded?.Invoke(this, new CollectionItemEventArgs<TItem>(item));

		protected void InvokeItemRemoved(TItem item) => ItemRemoved?.Invoke(this, new CollectionItemEventArgs<TItem>(item));




		private void RequestAddRpc(TItem item, RpcInfo rpcInfo)
		{
			if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager))
				throw new InvalidOperationException($"Received add item request from '{rpcInfo.SenderID}' but that sender does not have the right to modify the collection.");

			if (InvokeAddRequested(ref item, rpcInfo))
				_addItemRpc.Invoke(item, default(RpcReceivers));
		}

		private void AddItemRpc(TItem item)
		{
			AddLocal(item);
		}


		private void RequestRemoveRpc(TItem item, RpcInfo rpcInfo)
		{
			if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager))
				throw new InvalidOperationException($"Received remove item request from '{rpcInfo.SenderID}' but that sender does not have the right to modify the collection.");

			if (InvokeRemoveRequested(ref item, rpcInfo))
				_removeItemRpc.Invoke(item, default(RpcReceivers));
		}

		private void RemoveItemRpc(TItem item)
		{
			RemoveLocal(item);
		}


		private void RequestClearRpc(RpcInfo rpcInfo)
		{
			if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager))
				throw new InvalidOperationException($"Received clear request from '{rpcInfo.SenderID}' but that sender does not have the right to modify the collection.");

			if (InvokeClearRequested(rpcInfo))
				_clearRpc.Invoke(default(RpcReceivers));
		}

		private void ClearRpc()
		{
			ClearLocal();
		}



		void IAfterRegisterRpcs.AfterRegisterRpcs(RpcReflector rpcReflector)
		{
			if (_manager != null)
				throw new InvalidOperationException("The BaseRpcValue was reflectively-registered twice.");

			_manager = rpcReflector.Manager;
		}


		// The collection cannot be modified by the user; must use RequestAdd and AddLocal

		void ICollection<TItem>.Add(TItem item)
		{
			throw new NotSupportedException("Items must be added to the collection via the RequestAdd or AddLocal methods.");
		}

		bool ICollection<TItem>.Remove(TItem item)
		{
			throw new NotSupportedException("Items must be removed from the collection via the RequestRemove or RemoveLocal methods.");
		}

		void ICollection<TItem>.Clear()
		{
			throw new NotSupportedException("The collection must be cleared via the RequestClear or ClearLocal methods.");
		}

		bool ICollection<TItem>.IsReadOnly { get { return true; } }
	}
}
