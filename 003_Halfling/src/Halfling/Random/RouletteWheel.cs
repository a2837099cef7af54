/*
 * Holds objects with float weights and picks one at random, with a chance proportional to its
 * weight. Add, Remove and Clear keep a running total of the weights in step with the list.
 * PickRandom draws a number in the range from 0 to that total, then walks the list subtracting
 * weights until the number fits. Add skips entries whose weight is not positive, but the sequence
 * constructor copies every entry.
 */
using System;
using System.Collections.Generic;

using Halfling.Collections;

namespace Halfling.Random {
    public class RouletteWheel<T> : CollectionBase<WeightedObject<T>> {
        public override int Count { get { return this._objects.Count; } }

        public RouletteWheel() {
            this._objects = new List<WeightedObject<T>>();
        }
        public RouletteWheel(IEnumerable<WeightedObject<T>> objects) {
            if(objects == null) throw new ArgumentNullException("objects");

            this._objects = new List<WeightedObject<T>>(objects);
            foreach(var obj in this._objects) {
                this._totalWeight += obj.Weight;
            }
        }

        public WeightedObject<T> PickRandom(IRand rand) {
            if(rand == null) throw new ArgumentNullException("rand");
            if(this._objects.Count == 0) throw new InvalidOperationException("The specified RouletteWheel is empty.");

            // For example, with weights 2, 3 and 5 the total is 10. A draw of 4 passes the first
            // entry (4 > 2, leaving 2) and stops at the second (2 <= 3).
            float chance = rand.Single(0.0f, this._totalWeight);

            for(int i = 0; i < this._objects.Count; ++i) {
                if(chance <= this._objects[i].Weight) {
                    return this._objects[i];
                }
                else {
                    chance -= this._objects[i].Weight;
                }
            }
            
            throw new Exception("Internal error: chance not found.");
        }

        public override IEnumerator<WeightedObject<T>> GetEnumerator() {
            return this._objects.GetEnumerator();
        }

        public override void Add(WeightedObject<T> obj) {
            if(obj.Weight > 0) {
                this._totalWeight += obj.Weight;
                this._objects.Add(obj);
            }
        }
        public void Add(T obj, float weight) {
            this.Add(new WeightedObject<T>(obj, weight));
        }
        public override void Clear() {
            this._objects.Clear();
            this._totalWeight = 0;
        }
        public bool Contains(T obj, float weight) {
            return this.Contains(new WeightedObject<T>(obj, weight));
        }
        /// <summary>
        /// List.Remove uses the struct's default equality, so both the object and the weight must
        /// match for the total to be reduced.
        /// </summary>
        public override bool Remove(WeightedObject<T> obj) {
            if(this._objects.Remove(obj)) {
                this._totalWeight -= obj.Weight;
                return true;
            }
            return false;
        }
        public bool Remove(T obj, float weight) {
            return this.Remove(new WeightedObject<T>(obj, weight));
        }

        private readonly List<WeightedObject<T>> _objects;

        private float _totalWeight;
    }
}
