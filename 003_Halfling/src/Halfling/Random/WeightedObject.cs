/*
 * An immutable pairing of an object with a float weight. The constructor rejects negative weights
 * but allows zero.
 */
using System;

namespace Halfling.Random {
    public struct WeightedObject<T> {
        public readonly T Object;
        public readonly float Weight;

        public WeightedObject(T obj, float weight) {
            if(weight < 0) throw new ArgumentException("The weight of a WeightedObject may not be negative.");

            this.Object = obj;
            this.Weight = weight;
        }
    }
}
