/*
 * Keeps weighted items in a list with a running total of their weights, and picks one at random
 * with odds proportional to its weight. Add, Remove, Clear and the enumerable constructor each
 * update the total along with the list. PickRandom depends on that total matching the sum of the
 * stored weights.
 */
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;

#pragma warning disable 1591

namespace Halfling.Random
{
    /// <summary>
    /// Collection of weighted objects.
    /// </summary>
    /// <remarks>
    /// Objects can be efficiently chosen at random; the probability of picking a given object is directly proportional to its weight.
    /// </remarks>
    public class RouletteWheel<T> : CollectionBase<WeightedObject<T>>
    {
        private readonly List<WeightedObject<T>> _objects;
        /// <summary>
        /// Running sum of the stored weights. PickRandom scales its draw by this value, so every
        /// change to _objects must adjust it as well.
        /// </summary>
        private float _totalWeight;

        public override int Count { get { return _objects.Count; } }

        /// <summary>
        /// Initializes an empty RouletteWheel object.
        /// </summary>
        public RouletteWheel()
        {
            _objects = new List<WeightedObject<T>>();
        }

        /// <summary>
        /// Initializes a RouletteWheel object containing copies of the specified objects.
        /// </summary>
        public RouletteWheel(IEnumerable<WeightedObject<T>> objects)
        {
            if (objects == null)
            {
                throw new ArgumentNullException("objects");
            }

            // The list constructor copies the items, so later changes to the caller's sequence
            // leave the wheel untouched.
            _objects = new List<WeightedObject<T>>(objects);

            foreach (var obj in _objects)
            {
                _totalWeight += obj.Weight;
            }
        }

        /// <summary>
        /// Returns a random object from this collection.
        /// </summary>
        public WeightedObject<T> PickRandom(Rand rand)
        {
            if (rand == null)
            {
                throw new ArgumentNullException("rand");
            }

            if (_objects.Count == 0)
            {
                throw new InvalidOperationException("The specified RouletteWheel is empty.");
            }

            // The draw lies from 0 up to, but not including, the total. A total of 0 yields 0
            // every time.
            float chance = rand.Single(0, _totalWeight);

            // The loop walks the items, subtracting each weight in turn. For example, with weights
            // 2, 3 and 5 and a draw of 4.2: 4.2 > 2 leaves 2.2, which is <= 3, so the second item
            // is returned.
            for (int i = 0; i < _objects.Count; i++)
            {
                if (chance <= _objects[i].Weight)
                {
                    return _objects[i];
                }

                chance -= _objects[i].Weight;
            }

            // This is reached only when float rounding leaves the draw above every remaining
            // weight. In that case the last item is returned.
            return _objects[_objects.Count - 1];
        }

        public override IEnumerator<WeightedObject<T>> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public override void Add(WeightedObject<T> obj)
        {
            // Items whose weight is zero or negative are dropped without an error, so every weight
            // added here is positive.
            if(obj.Weight > 0)
            {
                _totalWeight += obj.Weight;
                _objects.Add(obj);
            }
        }

        public void Add(T obj, float weight)
        {
            Add(new WeightedObject<T>(obj, weight));
        }

        public override void Clear()
        {
            _objects.Clear();
            _totalWeight = 0f;
        }

        public bool Contains(T obj, float weight)
        {
            return Contains(new WeightedObject<T>(obj, weight));
        }

        public override bool Remove(WeightedObject<T> obj)
        {
            // The weight is subtracted only when an equal entry was actually removed, so a Remove
            // that finds nothing leaves the total unchanged.
            if(_objects.Remove(obj))
            {
                _totalWeight -= obj.Weight;
                return true;
            }

            return false;
        }

        public bool Remove(T obj, float weight)
        {
            return Remove(new WeightedObject<T>(obj, weight));
        }
    }
}
