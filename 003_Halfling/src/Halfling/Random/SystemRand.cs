/*
 * Adapts a System.Random to Rand by overriding Int32, Int64 and UInt64 to draw from it, each under
 * a lock on that Random instance. Int64 fills eight random bytes and converts them to one value.
 */
using System;

namespace Halfling.Random {
    public class SystemRand : Rand {
        public SystemRand(System.Random random) {
            if(random == null) throw new ArgumentNullException("random");

            this._random = random;
        }

        public override Int32 Int32() {
            lock(this._random) {
                return this._random.Next();
            }
        }

        public override Int64 Int64() {
            var buffer = new byte[8];
            lock(this._random) {
                this._random.NextBytes(buffer);
            }
            return BitConverter.ToInt64(buffer, 0);
        }

        public override UInt64 UInt64() {
            return unchecked((UInt64)this.Int64());
        }
        
        private readonly System.Random _random;
    }
}
