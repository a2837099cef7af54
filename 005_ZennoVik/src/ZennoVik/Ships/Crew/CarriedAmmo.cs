/*
 * Holds one ammo slot as a quantity paired with an integer type, with value equality over both
 * fields. The helper methods never change the slot in place; they return new values. AddOrReplace
 * merges ammo of the same type by summing quantities and otherwise swaps in the incoming stack,
 * and QuantityOfType reports zero for any other type.
 */
namespace ZennoVik.Ships.Crew {
	using Halfling.Serialization;
	using System;
	using H = Halfling;
	using HS = Halfling.Serialization;
	/// <summary>
	/// A structure holding the current quantity/type of ammo someone is carrying in a slot.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	public struct CarriedAmmo : IEquatable<CarriedAmmo> {
		/// <summary>
		/// Default value with Quantity and Type both zero, so any slot holding zero of type 0
		/// compares equal to it.
		/// </summary>
		public static readonly CarriedAmmo None;
		[Serial]
		public int Quantity;
		[Serial]
		public int Type;
		public CarriedAmmo(int quantity, int type) {
			this.Quantity = quantity;
			this.Type = type;
		}
		#region Methods
		public override bool Equals(object obj) {
			return obj is CarriedAmmo && Equals((CarriedAmmo)obj);
		}
		public bool Equals(CarriedAmmo other) {
			return this.Quantity == other.Quantity && this.Type == other.Type;
		}
		public override int GetHashCode() {
			int hash = 17;
			hash = hash * 23 + Quantity.GetHashCode();
			hash = hash * 23 + Type.GetHashCode();
			return hash;
		}
		public override string ToString() {
			return String.Format("{{Quantity: {0}, Type: {1}}}", Quantity, Type);
		}
		#endregion Methods
		#region Manipulation Functions
		/// <summary>
		/// For example, {5, type 2} plus {3, type 2} gives {8, type 2}, while {5, type 2} plus {3,
		/// type 4} gives {3, type 4} and the five are dropped. The sum is not range-checked.
		/// </summary>
		public CarriedAmmo AddOrReplace(CarriedAmmo more) {
			return this.Type == more.Type ? new CarriedAmmo(this.Quantity + more.Quantity, this.Type) : more;
		}
		public CarriedAmmo AddOrReplace(int quantity, int type) {
			return AddOrReplace(new CarriedAmmo(quantity, type));
		}
		public CarriedAmmo UpdateQuantity(int quantity) {
			return new CarriedAmmo(quantity, this.Type);
		}
		#endregion
		#region Query Functions
		public int QuantityOfType(int type) {
			return type == this.Type ? this.Quantity : 0;
		}
		#endregion
		#region Operators
		public static bool operator ==(CarriedAmmo left, CarriedAmmo right) {
			return left.Equals(right);
		}
		public static bool operator !=(CarriedAmmo left, CarriedAmmo right) {
			return !left.Equals(right);
		}
		#endregion
	} // CarriedAmmo
} // ZennoVik.Ships.Crew
