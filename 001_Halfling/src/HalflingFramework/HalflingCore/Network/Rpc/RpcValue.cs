using System.Linq;

namespace Halfling.Network.Rpc
{
	/// <summary>
	/// Represents an synchronized value for multiple objects over the network. Also referred to as "Replication"
	/// in many networking frameworks. To define an RPC, first indicate which entities are able to call it by
	/// specifying the <see cref="RpcAccessibility"/>. As a possible additional limitation, whenever the value is
	/// updated by an RPC message, an event <see cref="ValueChanged"/> is triggered and can be used for further
	/// limitations. Only where the value was not changed locally, the event also is triggered.
	/// </summary>
	public partial class RpcValue<TValue> : BaseRpcValue<TValue>
	{
		/// <summary>
		/// Initializes a new value replication (also called RPC-variable).
		/// </summary>
		/// <param name="value">The replicated value's initial value.</param>
		/// <param name="accessibility">Specifies which entities can update this value.</param>
		/// <param name="immediateLocalUpdate">If true, causes the local update and the event <see cref="BaseRpcValue{TValue}.ValueChanged"/>
		/// be triggered whenever the value is set, even before it is sent over the network. This can increase
		/// responsiveness of some applications.</param>
		public RpcValue(TValue value, RpcAccessibility accessibility = RpcAccessibility.All, bool immediateLocalUpdate = false)
			: base(accessibility, immediateLocalUpdate)
		{
			_value = value;
		}

		/// <summary>
		/// Initializes a new value replication (also called RPC-variable) with the default for the value.
		/// </summary>
		/// <param name="accessibility">Specifies which entities can update this value.</param>
		/// <param name="immediateLocalUpdate">If true, causes the local update and the event <see cref="BaseRpcValue{TValue}.ValueChanged"/>
		/// be triggered whenever the value is set, even before it is sent over the network. This can increase
		/// responsiveness of some applications.</param>
		public RpcValue(RpcAccessibility accessibility = RpcAccessibility.All, bool immediateLocalUpdate = false)
			: this(default(TValue), accessibility, immediateLocalUpdate)
		{ }

		protected sealed override TValue GetValue()
		{
			return _value;
		}

		protected sealed override void SetValue(TValue value)
		{
			_value = value;
		}
	}
}
