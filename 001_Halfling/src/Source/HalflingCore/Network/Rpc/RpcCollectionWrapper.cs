/*
 * Wraps a collection so that changes travel through RPCs. A caller with the right to modify the
 * collection uses RequestAdd, RequestRemove or RequestClear, which only send a request RPC to the
 * owner. The owner checks the sender's rights and raises the matching *Requested event, whose
 * handlers may swap the item or reject the change. If accepted, the owner broadcasts the change
 * RPC to everyone, where AddLocal, RemoveLocal or ClearLocal change the backing collection and
 * raise ItemAdded or ItemRemoved. Rights checks use the manager stored by AfterRegisterRpcs, and
 * the plain ICollection mutators throw.
 */
using Halfling.Collections;
using Halfling.Events;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Network.Rpc
{
    public partial class RpcCollectionWrapper<TItem, TCollection> :
        ICollection<TItem>,
        IAfterRegisterRpcs
        where TCollection : ICollection<TItem>
    {
        #region Public Members

        /// <summary>
        /// Handlers run on the owner before the broadcast: they may replace the item through
        /// args.Item and may reject it through AcceptRequest, which starts as true.
        /// </summary>
        public event EventHandler<RpcCollectionChangeRequestedEventArgs<TItem>> AddRequested;
        public event EventHandler<RpcCollectionChangeRequestedEventArgs<TItem>> RemoveRequested;
        public event EventHandler<RpcCollectionChangeRequestedEventArgs<TItem>> ClearRequested;
        /// <summary>
        /// Raised only when the backing collection really changes, so an add that a set ignores as
        /// a duplicate raises nothing.
        /// </summary>
        public event EventHandler<CollectionItemEventArgs<TItem>> ItemAdded;
        public event EventHandler<CollectionItemEventArgs<TItem>> ItemRemoved;

        public int Count
        {
            get { return BackingCollection.Count; }
        }

        /// <summary>
        /// The accessibility, together with the registered manager, decides every local and remote
        /// rights check.
        /// </summary>
        public RpcCollectionWrapper(TCollection collection, RpcAccessibility accessibility = RpcAccessibility.All)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            BackingCollection = collection;
            Accessibility = accessibility;
        }

        public void RequestAdd(TItem item)
        {
            if (!IsLocallyCallable())
                throw new InvalidOperationException("The local Messenger does not have the right to modify this collection.");

            // Nothing changes locally here; this Messenger's copy changes only when the owner's
            // AddItemRpc broadcast comes back.
            _requestAddRpc.Invoke(item, RpcReceivers.Owner);
        }

        public virtual void AddLocal(TItem item)
        {
            var originalCount = BackingCollection.Count;

            BackingCollection.Add(item);

            // Counting before and after finds out whether Add took effect. For example, with 3
            // items, adding a duplicate to a set leaves 3 and raises no event, while a list grows
            // to 4 and raises ItemAdded.
            if (BackingCollection.Count == originalCount + 1)
                InvokeItemAdded(item);
        }

        public void RequestRemove(TItem item)
        {
            if (!IsLocallyCallable())
                throw new InvalidOperationException("The local Messenger does not have the right to modify this collection.");

            _requestRemoveRpc.Invoke(item, RpcReceivers.Owner);
        }

        public virtual bool RemoveLocal(TItem item)
        {
            // ItemRemoved fires only when Remove reports that the item was present.
            var success = BackingCollection.Remove(item);

            if (success)
                InvokeItemRemoved(item);

            return success;
        }

        public void RequestClear()
        {
            if (!IsLocallyCallable())
                throw new InvalidOperationException("The local Messenger does not have the right to modify this collection.");

            _requestClearRpc.Invoke(RpcReceivers.Owner);
        }

        public virtual void ClearLocal()
        {
            // Takes a snapshot first, because removing from the backing collection while
            // enumerating it would break the enumerator. Items are then removed in reverse
            // snapshot order, with ItemRemoved raised for each.
            var itemsToRemove = new List<TItem>(BackingCollection);

            for (var i = itemsToRemove.Count - 1; i >= 0; --i)
            {
                var item = itemsToRemove[i];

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

        #endregion

        #region Protected Members

        /// <summary>
        /// Uses this wrapper's Accessibility and the manager; before AfterRegisterRpcs has run, the
        /// manager is null.
        /// </summary>
        protected bool IsLocallyCallable()
        {
            return RpcTools.IsLocallyCallable(Accessibility, _manager);
        }

        /// <summary>
        /// Same rule as the remote checks in the RPC handlers, which call RpcTools directly with
        /// the same arguments.
        /// </summary>
        protected bool IsCallableBy(MessengerID senderID)
        {
            return RpcTools.IsCallableBy(senderID, Accessibility, _manager);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The item is passed by ref so that a handler's substitute reaches the broadcast. With no
        /// handlers, the request is accepted unchanged.
        /// </summary>
        private bool InvokeAddRequested(ref TItem item, RpcInfo rpcInfo)
        {
            if (AddRequested != null)
            {
                var args = new RpcCollectionChangeRequestedEventArgs<TItem>(item, rpcInfo, true);
                AddRequested(this, args);

                item = args.Item;

                return args.AcceptRequest;
            }
            else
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
            else
                return true;
        }

        private bool InvokeClearRequested(RpcInfo rpcInfo)
        {
            if (ClearRequested != null)
            {
                // A clear has no item, so default(TItem) fills the item slot of the arguments.
                var args = new RpcCollectionChangeRequestedEventArgs<TItem>(default(TItem), rpcInfo, true);
                ClearRequested(this, args);

                return args.AcceptRequest;
            }
            else
                return true;
        }

        protected void InvokeItemAdded(TItem item)
        {
            if (ItemAdded != null)
                ItemAdded(this, new CollectionItemEventArgs<TItem>(item));
        }

        protected void InvokeItemRemoved(TItem item)
        {
            if (ItemRemoved != null)
                ItemRemoved(this, new CollectionItemEventArgs<TItem>(item));
        }

        #endregion

        #region RPCs

        private void RequestAddRpc(TItem item, RpcInfo rpcInfo)
        {
            // Runs on the owner when a request arrives. A sender without rights causes an
            // exception rather than a silently ignored request.
            if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager))
                throw new InvalidOperationException(
                    string.Format("Received add item request from '{0}' but that sender does not have the " +
                        "right to modify the collection.", rpcInfo.SenderID));

            // An accepted item, possibly replaced by a handler, is sent to every receiver, and
            // each one applies it through AddLocal.
            if (InvokeAddRequested(ref item, rpcInfo))
                _addItemRpc.Invoke(item, RpcReceivers.Everyone);
        }

        /// <summary>
        /// Every receiver of the broadcast, the owner included, applies the change here through the
        /// virtual AddLocal, so subclass overrides take part.
        /// </summary>
        private void AddItemRpc(TItem item)
        {
            AddLocal(item);
        }

        private void RequestRemoveRpc(TItem item, RpcInfo rpcInfo)
        {
            if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager))
                throw new InvalidOperationException(
                    string.Format("Received remove item request from '{0}' but that sender does not have the " +
                        "right to modify the collection.", rpcInfo.SenderID));

            if (InvokeRemoveRequested(ref item, rpcInfo))
                _removeItemRpc.Invoke(item, RpcReceivers.Everyone);
        }

        private void RemoveItemRpc(TItem item)
        {
            RemoveLocal(item);
        }

        private void RequestClearRpc(RpcInfo rpcInfo)
        {
            if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager))
                throw new InvalidOperationException(
                    string.Format("Received clear request from '{0}' but that sender does not have the " +
                        "right to modify the collection.", rpcInfo.SenderID));

            if (InvokeClearRequested(rpcInfo))
                _clearRpc.Invoke(RpcReceivers.Everyone);
        }

        private void ClearRpc()
        {
            ClearLocal();
        }

        #endregion

        #region IAfterRegisterRpcs Implementation

        void IAfterRegisterRpcs.AfterRegisterRpcs(RpcReflector rpcReflector)
        {
            // The manager may be set only once; a second registration throws instead of replacing
            // it.
            if (_manager != null)
                throw new InvalidOperationException("The BaseRpcValue was reflectively-registered twice.");

            _manager = rpcReflector.Manager;
        }

        #endregion

        #region ICollection<TItem> Implementation

        /// <summary>
        /// Reporting read-only tells generic callers that the ICollection Add, Remove and Clear
        /// below are not available.
        /// </summary>
        bool ICollection<TItem>.IsReadOnly
        {
            get { return true; }
        }

        void ICollection<TItem>.Add(TItem item)
        {
            throw new NotSupportedException("Items must be added to the collection via the " +
                "RequestAdd or AddLocal methods.");
        }

        bool ICollection<TItem>.Remove(TItem item)
        {
            throw new NotSupportedException("Items must be removed from the collection via the " +
                "RequestRemove or RemoveLocal methods.");
        }

        void ICollection<TItem>.Clear()
        {
            throw new NotSupportedException("The collection must be cleared via the RequestClear or " +
                "ClearLocal methods.");
        }

        #endregion

        #region IEnumerable Implementation

        /// <summary>
        /// The non-generic enumerator reads the same backing collection as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return BackingCollection.GetEnumerator();
        }

        #endregion
    }
}
