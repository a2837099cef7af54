using Halfling.Performance;
using Halfling.Serialization;
using System;
using System.Linq;

namespace Halfling.Random
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class FastRand : Rand, ICloneable
	{
		#region Creation

		/// <summary>
		/// Initializes a new instance of <see cref="FastRand"/>
		/// that will use a random seed.
		/// </summary>
		public FastRand()
			:base()
		{
			// Initialize the lock object
			this._lockObj = new LockObject();
			// Generate the seed by obtaining a random value
			// from 64-bits
			this.Reseed(CryptoRand.Instance.UInt64());
		}
		/// <summary>
		/// Initializes a new instance of <see cref="FastRand"/>
		/// </summary>
		/// <param name="seed">The seed, which will return the same pseudo-random sequence each execution.</param>
		public FastRand(ulong seed)
			:base()
		{
			// Initialize the lock object
			this._lockObj = new LockObject();
			// Reseed
			this.Reseed(seed);
		}
		/// <summary>
		/// Intializes a new instance of <see cref="FastRand"/> with
		/// those specific a and b values.
		/// </summary>
		/// <param name="a">The a value.</param>
		/// <param name="b">The b value.</param>
		public FastRand(ulong a, ulong b)
		{
			// Initialize the lock object
			this._lockObj = new LockObject();
			// Set values
			this._a = a;
			this._b = b;
		}

		#endregion

		#region State

		/// <summary>
		/// Obtains the current state of the <see cref="FastRand"/> instance.
		/// </summary>
		/// <param name="a">An out parameter that will receieve the current A value of the random sequence.</param>
		/// <param name="b">An out parameter that will receieve the current B value of the random sequence.</param>
		public void GetState(out ulong a, out ulong b)
		{
			// Lock the lockObject
			lock (this._lockObj)
			{
				// Obtain values
				a = this._a;
				b = this._b;
			}
		}
		/// <summary>
		/// Sets the state of the <see cref="FastRand"/> instance
		/// in order to restore, clone, or modify an existing state.
		/// </summary>
		/// <param name="a">A parameter representing the new A value of the random sequence.</param>
		/// <param name="b">A parameter representing the new B value of the random sequence.</param>
		public void SetState(ulong a, ulong b)
		{
			// Lock the lockObject
			lock (this._lockObj)
			{
				// Set values
				this._a = a;
				this._b = b;
			}
		}

		#endregion

		#region Cloning

		/// <summary>
		/// Creates a duplicate of this random number generator of type
		/// <see cref="FastRand"/>. This new instance will generate the
		/// same exact pseudo-random sequence.
		/// </summary>
		/// <returns>
		/// A duplicate of this random number generator of type <see cref="FastRand"/>.
		/// </returns>
		object ICloneable.Clone()
		{
			// Return new duplicate
			return this.Clone();
		}
		/// <summary>
		/// Creates a duplicate of this random number generator of type
		/// <see cref="FastRand"/>. This new instance will generate the
		/// same exact pseudo-random sequence.
		/// </summary>
		/// <returns>
		/// A duplicate of this random number generator of type <see cref="FastRand"/>.
		/// </returns>
		public FastRand Clone()
		{
			// Obtain the current state
			ulong a, b;
			this.GetState(out a, out b);
			// Return a new FastRand with the exact same state
			return new FastRand(a, b);
		}
		#endregion

		#region Seeding

		/// <summary>
		/// Reseeds the pseudo-random generator with a new seed.
		/// </summary>
		/// <param name="seed">
		/// The new seed to base the new pseudo-random
		/// values from.
		/// </param>
		public void Reseed(ulong seed)
		{
			// Lock the lockObject
			lock (this._lockObj)
			{
				// The magic sauce *cackle*
				this._b = 1;
				this._a = 0x38ECAC5FB3251641UL ^ seed;
				this._a ^= this._a >> 17;
				this._b = 0xFFFFDA61 * (this._b & 0xFFFFFFFF) + (this._b >> 32);
				this._a ^= this._a << 31;
				this._a ^= this._a >> 8;
				this._b = this._a ^ this._b;
				this._a ^= this._a >> 17;
				this._b = 0xFFFFDA61 * (this._b & 0xFFFFFFFF) + (this._b >> 32);
				this._a ^= this._a << 31;
				this._a ^= this._a >> 8;
				this._a ^= this._b;
			}
		}

		#endregion

		#region Raw Generation

		/// <summary>
		/// Generates a raw random number.
		/// </summary>
		/// <returns>The generated number.</returns>
		public override ulong UInt64()
		{
			// Lock the lockObject
			lock (this._lockObj)
			{
				// Even more magic sauce, but gooder
				this._a ^= this._a >> 17;
				this._b = 0xFFFFDA61 * (this._b & 0xFFFFFFFF) + (this._b >> 32);
				this._a ^= this._a << 31;
				this._a ^= this._a >> 8;
				return this._a ^ this._b;
			}
		}

		#endregion
	}
}
