/*
 * A 64-bit pseudo-random generator whose whole state is two ulongs, serialized explicitly under
 * the aliases A and B. Each step advances A by xorshifts of 17, 31 and 8, and advances B by
 * multiply-with-carry: the low 32 bits times 4294957665, plus the high 32 bits. The step returns A
 * XOR B. Every read or write of the state is done under one private lock object.
 */
using System;

using Halfling.Serialization;

namespace Halfling.Random {
    [ReflectiveSerializable(Explicit = true)]
    public class Rand : BaseRand, ICloneable<Rand>, ICloneable {
        /// <summary>
        /// Seeds from a single Int64 drawn from CryptoRand.Instance.
        /// </summary>
        public Rand() {
            this.Reseed((ulong)CryptoRand.Instance.Int64());
        }
        public Rand(ulong seed) {
            this.Reseed(seed);
        }
        /// <summary>
        /// Takes the raw state without mixing it, so passing the values from GetState resumes the
        /// exact same sequence; Clone depends on this.
        /// </summary>
        public Rand(ulong a, ulong b) {
            this._a = a;
            this._b = b;
        }
        public void GetState(out ulong a, out ulong b) {
            lock (this._lockObj) {
                a = this._a;
                b = this._b;
            }
        }
        public void SetState(ulong a, ulong b) {
            lock (this._lockObj) {
                this._a = a;
                this._b = b;
            }
        }
        object ICloneable.Clone() { return this.Clone(); }
        public Rand Clone() {
            ulong a, b;
            this.GetState(out a, out b);
            return new Rand(a, b);
        }
        /// <summary>
        /// B restarts at 1 and the seed is XORed into A with a constant, then two generator steps
        /// run before B is folded into A, so the seed is spread across both words.
        /// </summary>
        public void Reseed(ulong seed) {
            lock (this._lockObj) {
                this._b = 1;
                this._a = 4101842887655102017 ^ seed;
                this._a ^= this._a >> 17;
                this._b = 4294957665 * (this._b & 0xffffffff) + (this._b >> 32);
                this._a ^= this._a << 31;
                this._a ^= this._a >> 8;
                this._b = this._a ^ this._b;
                this._a ^= this._a >> 17;
                this._b = 4294957665 * (this._b & 0xffffffff) + (this._b >> 32);
                this._a ^= this._a << 31;
                this._a ^= this._a >> 8;
                this._a = this._a ^ this._b;
            }
        }
        public override Int64 Int64() {
            ulong value;
            lock (this._lockObj) {
                this._a ^= this._a >> 17;
                this._b = 4294957665 * (this._b & 0xffffffff) + (this._b >> 32);
                this._a ^= this._a << 31;
                this._a ^= this._a >> 8;
                value = this._a ^ this._b;
            }

            // The unchecked cast keeps all 64 bits, so values with the top bit set come out
            // negative.
            return unchecked((Int64)value);
        }

        [Serial(Alias = "A")] private ulong _a;
        [Serial(Alias = "B")] private ulong _b;
        
        private readonly LockObject _lockObj = new LockObject();
    }
}
