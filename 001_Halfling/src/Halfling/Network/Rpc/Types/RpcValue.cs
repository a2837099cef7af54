/*
 * Backs BaseRpcValue with the plain field _value, whose accessors are sealed so subclasses cannot
 * move the storage elsewhere; the constructor without a value starts it at default(TValue).
 */
using System.Linq;

namespace Halfling.Network.Rpc
{
    public class RpcValue<TValue> : BaseRpcValue<TValue>
    {
        public RpcValue(TValue value, RpcAccessibility accessibility = RpcAccessibility.All, bool immediateLocalUpdate = false) : base(accessibility, immediateLocalUpdate)
        {
            _value = value;
        }
        public RpcValue(RpcAccessibility accessibility = RpcAccessibility.All, bool immediateLocalUpdate = false) : this(default, accessibility, immediateLocalUpdate) { }

        protected sealed override TValue GetValue() => _value;
        protected sealed override void SetValue(TValue value) => _value = value;

    }
}
