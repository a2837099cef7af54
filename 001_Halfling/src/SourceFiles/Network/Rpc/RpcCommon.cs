using Halfling.Network.Rpc.Internal;

using System;
using System.Collections.Generic;
using System.Linq;

using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Network.Rpc
{
    [Serialization.ReflectiveSerialization(Explicit = true)]
    public abstract partial class BaseRpcValue<TValue>
    {
        /// <summary>
        /// Occurs when a change of the value has been requested, either by the local messenger or by a remote messenger. For the owner, the change is accepted by default.
        /// </summary><remarks>
        /// For the owner, you might want to update the value within this event. Since the event occurs before the local value is replaced with the new value, you can then
        /// compute the new value based on the old one (in order to modify it) or to check against it (in order to veto the change).
        /// </remarks>
        public event EventHandler<RpcValueChangeRequestedEventArgs<TValue>> ChangeRequested;

        /// <summary>
        /// Occurs when the value changes, no matter whether initiated locally or from a remote connection.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<TValue>> Changed;

        [Serialize(Alias = "")]
        public TValue Value
        {
            get => GetValue();
            protected set
            {
                TValue oldValue = GetValue();

                if (!Equals(value, oldValue))
                {
                    SetValue(value);
                    Changed?.Invoke(this, new ValueChangedEventArgs<TValue>(oldValue, Value));
                }
            }
        }

        protected BaseRpcValue(RpcAccessibility accessibility = RpcAccessibility.All, bool immediateLocalUpdate = false)
        {
            Accessibility = accessibility;
            _immediateLocalUpdate = immediateLocalUpdate;
        }

        public void RequestChange(TValue newValue)
        {
            if (!RpcTools.IsLocallyCallable(Accessibility, _manager)) throw new InvalidOperationException("The local Messenger does not have the right to change this value.");

            if (!Equals(Value, newValue))
            {
                _requestChangeRpc(newValue, RpcReceivers.Owner);
                if (_immediateLocalUpdate && !_manager.IsOwner) Value = newValue;
            }
        }

        public void SetLocalValue(TValue value)
        {
            Value = value;
        }

        /// <summary>
        /// Changes or rejects a remote change request.
        /// </summary>
        /// <param name="newValue">The proposed new value.</param>
        /// <param name="rpcInfo">Information on the message request that led to the method call.</param>
        private void RequestChangeRpc(TValue newValue, RpcInfo rpcInfo)
        {
            if (!RpcTools.IsCallableBy(rpcInfo.SenderID, Accessibility, _manager)) throw new InvalidOperationException(
                $"Received change request from '{rpcInfo.SenderID}' but that sender does not have the right to change this value.");

            if (ChangeRequested != null)
            {
                var e = new RpcValueChangeRequestedEventArgs<TValue>(Value, newValue, rpcInfo);
                ChangeRequested(this, e);
                newValue = e.NewValue;
            }

            if (!Equals(Value, newValue))
            {
                _changeValueRpc(newValue, default(RpcReceivers));
            }
            else if (_immediateLocalUpdate) _changeValueRpc(newValue, RpcReceivers.Single(rpcInfo.SenderID)); // This time with response - the requesting peer will not immediately update to show users the change probably didn't succeed.
        }

        /// <summary>
        /// Force-changes the value.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        private void ChangeValueRpc(TValue newValue)
        {
            if (!Equals(Value, newValue))
            {
                Value = newValue;
            }
        }

        public static implicit operator TValue(BaseRpcValue<TValue> rpcv)
        {
            return rpcv.Value;
        }

        void IAfterRegisterRpcs.AfterRegisterRpcs(RpcReflector rpcReflector)
        {
            if (_manager != null) throw new InvalidOperationException("The BaseRpcValue was reflectively-registered twice.");
            _manager = rpcReflector.Manager;
        }
    }

    /// <summary>
    /// Allows access to an arbitrary value.
    /// </summary>
    /// <typeparam name="TValue">The type to apply RPC to.</typeparam>
    public partial class DelegatedRpcValue<TValue> : BaseRpcValue<TValue>
    {
        public DelegatedRpcValue(Func<TValue> getValue, Action<TValue> setValue, RpcAccessibility accessibility = RpcAccessibility.All, bool immediateLocalUpdate = false)
            : base(accessibility, immediateLocalUpdate)
        {
            if (getValue == null) throw new ArgumentNullException(nameof(getValue));
            if (setValue == null) throw new ArgumentNullException(nameof(setValue));

            _getValue = getValue;
            _setValue = setValue;
        }

        protected override TValue GetValue()
        {
            return _getValue();
        }

        protected override void SetValue(TValue value)
        {
            _setValue(value);
        }
    }

    /// <summary>
    /// Used to initialize the invoker fields of an Rpc<TValue>. The attributed field or property is assigned after scanning the declaring type for a target delegate field or property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public partial class RpcInvokerAttribute : Attribute
    {
        public RpcInvokerAttribute(string rpcName)
        {
            RpcName = rpcName;
        }
    }

    /// <summary>
    /// Used to manually initialize an RpcObject's 'Manager' field from another RpcObject's Manager instance. The field is initialized after the attributed field or property is assigned.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RpcObjectAttribute : Attribute
    {
        public RpcObjectAttribute()
        {
        }
    }

    /// <summary>
    /// Provides information about an Rpc initiated from a remote host.
    /// </summary>
    public partial class RpcInfo
    {
        /// <summary>
        /// Creates a new instance of RpcInfo. This should probably only be called by Rpc Accessors (BaseRpcValue or RpcList).
        /// </summary>
        public RpcInfo(MessengerID senderID, TransmitMode mode)
        {
            SenderID = senderID;
            Mode = mode;
        }
    }

    /// <summary>
    /// Provides an IList&lt;T&gt; with RPC support, i.e. it is synchronized across a NetworkMessenger. Modification can be limited either to a single owner with optional request functionality or be allowed by users.
    /// </summary>
    public class RpcList<TItem> : RpcListWrapper<TItem, List<TItem>>
    {
        /// <summary>
        /// Creates a new RpcList&lt;T&gt;, which is initially empty.
        /// </summary>
        public RpcList(RpcAccessibility accessibility = RpcAccessibility.All)
            : base(new List<TItem>(), accessibility)
        {
        }
    }

    /// <summary>
    /// Provides an IList&lt;T&gt; with RPC support, i.e. it is synchronized across a NetworkMessenger. Modification can be limited either to a single owner with optional request functionality or be allowed by users.
    /// </summary>
    public class RpcListWrapper<TItem> : RpcListWrapper<TItem, IList<TItem>>
    {
        public RpcListWrapper(IList<TItem> list, RpcAccessibility accessibility = RpcAccessibility.All)
            : base(list, accessibility)
        {
        }
    }

    /// <summary>
    /// Provides an IList&lt;T&gt; with RPC support, i.e. it is synchronized across a NetworkMessenger. Modification can be limited either to a single owner with optional request functionality or be allowed by users.
    /// </summary>
    public partial class RpcListWrapper<TItem, TList> : RpcCollectionWrapper<TItem, TList>, IList<TItem> where TList : IList<TItem>
    {
        public event EventHandler<RpcIndexedCollectionChangeRequestedEventArgs<TItem>> InsertRequested;
        public event EventHandler<RpcIndexedCollectionChangeRequestedEventArgs<TItem>> RemoveAtRequested;

        public event EventHandler<IndexedCollectionItemEventArgs<TItem>> ItemAdded;
        public event EventHandler<IndexedCollectionItemEventArgs<TItem>> ItemRemoved;

        #region IList, ICollection, IEnumerable
        public TItem this[int index] => BackingCollection[index];

        #endregion

        public RpcListWrapper(TList list, RpcAccessibility accessibility = RpcAccessibility.All)
            : base(list, accessibility)
        {
        }

        public override void AddLocal(TItem item)
        {
            BackingCollection.Add(item);
            InvokeItemAdded(item, BackingCollection.Count - 1);
        }

        public void RequestInsert(int index, TItem item)
        {
            if (!this.IsLocallyCallable()) throw new InvalidOperationException("The local Messenger does not have the right to modify this list.");
            _requestInsertRpc(index, item, RpcReceivers.Owner);
        }

        public virtual void InsertLocal(int index, TItem item)
        {
            BackingCollection.Insert(index, item);
            InvokeItemAdded(item, index);
        }

        public override bool RemoveLocal(TItem item)
        {
            var index = BackingCollection.IndexOf(item);
            if (index >= 0)
            {
                RemoveAtLocal(index);
                return true;
            }
            return false;
        }

        public void RequestRemoveAt(int index)
        {
            if (!this.IsLocallyCallable()) throw new InvalidOperationException("The local Messenger does not have the right to modify this list.");
            _requestRemoveAtRpc(index, RpcReceivers.Owner);
        }

        public virtual void RemoveAtLocal(int index)
        {
            TItem item = BackingCollection[index];
            BackingCollection.RemoveAt(index);
            InvokeItemRemoved(item, index);
        }

        public override void ClearLocal()
        {
            for (int i = BackingCollection.Count - 1; i >= 0; i--) RemoveAtLocal(i);
        }

        public int IndexOf(TItem item)
        {
            return BackingCollection.IndexOf(item);
        }

        private bool InvokeInsertRequested(ref TItem item, RpcInfo rpcInfo, ref int index)
        {
            if (InsertRequested != null)
            {
                var e = new RpcIndexedCollectionChangeRequestedEventArgs<TItem>(item, rpcInfo, index, true);
                InsertRequested(this, e);
                index = e.Index;
                item = e.Item;
                return e.AcceptRequest;
            }
            return true;
        }

        private bool InvokeRemoveAtRequested(RpcInfo rpcInfo, ref int index)
        {
            if (RemoveAtRequested != null)
            {
                var e = new RpcIndexedCollectionChangeRequestedEventArgs<TItem>(default(TItem), rpcInfo, index, true);
                RemoveAtRequested(this, e);
                index = e.Index;
                return e.AcceptRequest;
            }
            return true;
        }

        protected void InvokeItemAdded(TItem item, int index)
        {
            InvokeItemAdded(item);
            ItemAdded?.Invoke(this, new IndexedCollectionItemEventArgs<TItem>(item, index));
        }

        protected void InvokeItemRemoved(TItem item, int index)
        {
            InvokeItemRemoved(item);
            ItemRemoved?.Invoke(this, new IndexedCollectionItemEventArgs<TItem>(item, index));
        }

        private void RequestInsertRpc(int index, TItem item, RpcInfo rpcInfo)
        {
            if (!IsCallableBy(rpcInfo.SenderID)) throw new InvalidOperationException(
                $"Received an insert item request from '{rpcInfo.SenderID}' but that sender does not have the right to modify the list.");

            if (index < 0 || index > BackingCollection.Count) return;

            if (InvokeInsertRequested(ref item, rpcInfo, ref index) && index >= 0 && index <= BackingCollection.Count)
                _insertItemRpc(index, item, default(RpcReceivers));
        }

        private void InsertItemRpc(int index, TItem item)
        {
            if (index < 0 || index > BackingCollection.Count) return;
            InsertLocal(index, item);
        }

        private void RequestRemoveAtRpc(int index, RpcInfo rpcInfo)
        {
            if (!IsCallableBy(rpcInfo.SenderID)) throw new InvalidOperationException(
                $"Received remove item at index request from '{rpcInfo.SenderID}' but that sender does not have the right to modify the list.");

            if (index < 0 || index >= BackingCollection.Count) return;

            if(InvokeRemoveAtRequested(rpcInfo, ref index) && index >= 0 && index < BackingCollection.Count)
                _removeItemAtRpc(index, default(RpcReceivers));
        }

        private void RemoveItemAtRpc(int index)
        {
            if (index < 0 || index >= BackingCollection.Count) return;
            RemoveAtLocal(index);
        }

        #region IList
        void IList<TItem>.Insert(int index, TItem item)
        {
            throw new NotSupportedException("Items must be inserted into the list via the RequestInsert or InsertLocal methods.");
        }

        void IList<TItem>.RemoveAt(int index)
        {
            throw new NotSupportedException("Indices must be removed from the list via the RequestRemoveAt or RemoveAtLocal methods.");
        }

        TItem IList<TItem>.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException();
        }
        #endregion
    }
}
