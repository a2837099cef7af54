/*
 * Picks stored items at random with probability proportional to each item's weight. A running
 * total weight is kept beside the list. Add skips items whose weight is not positive, and each
 * removal subtracts that item's weight from the total. PickRandom and RemoveRandom both get their
 * index from FindRandomIndex, which draws a point in [0, total] and walks the list to the item
 * whose share contains it.
 */
using Halfling.Collections;
using System;
using System.Collections.Generic;

namespace Halfling.Random
{
    public partial class RouletteWheel<T> : CollectionBase<WeightedObject<T>>
    {
        public override int Count { get { return _objects.Count; } }

        public RouletteWheel()
        {
            _objects = new List<WeightedObject<T>>();
        }

        public RouletteWheel(IEnumerable<WeightedObject<T>> objects)
        {
            if (objects == null) throw new ArgumentNullException("objects");
            _objects = new List<WeightedObject<T>>(objects);
        }

        public WeightedObject<T> PickRandom(Rand rand)
        {
            return _objects[FindRandomIndex(rand)];
        }

        public WeightedObject<T> RemoveRandom(Rand rand)
        {
            int index = FindRandomIndex(rand);
            WeightedObject<T> obj = _objects[index];

            _objects.RemoveAt(index);
            // Keeps the total in step with the list, so later draws land only on the remaining
            // items.
            _totalWeight -= obj.Weight;

            return obj;
        }

        public override IEnumerator<WeightedObject<T>> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        #region Add
        public override void Add(WeightedObject<T> obj)
        {
            // Items with zero or negative weight are silently dropped, so they never count toward
            // the total.
            if (obj.Weight > 0)
            {
                _totalWeight += obj.Weight;
                _objects.Add(obj);
            }
        }

        public void Add(T obj, float weight)
        { Add(new WeightedObject<T>(obj, weight)); }
        #endregion

        #region Clear
        public override void Clear()
        {
            _objects.Clear();
            _totalWeight = 0;
        }
        #endregion

        #region Contains
        public bool Contains(T obj, float weight)
        { return Contains(new WeightedObject<T>(obj, weight)); }
        #endregion

        #region Remove
        public override bool Remove(WeightedObject<T> obj)
        {
            if (_objects.Remove(obj))
            {
                _totalWeight -= obj.Weight;
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool Remove(T obj, float weight)
        { return Remove(new WeightedObject<T>(obj, weight)); }
        #endregion

        private int FindRandomIndex(Rand rand)
        {
            if (rand == null) throw new ArgumentNullException("rand");
            if ((_objects.Count == 0)) throw new InvalidOperationException("The specified RouletteWheel is empty.");
            float randRange = rand.Single(0, _totalWeight);


            // With weights 2, 3, 5 (total 10), a draw of 4.5 passes item 0 (4.5 > 2, leaving 2.5)
            // and stops at item 1, since 2.5 <= 3.
            for (int i = 0; i < _objects.Count; i++)
            {
                if (randRange <= _objects[i].Weight)
                    return i;
                randRange -= _objects[i].Weight;
            }

            // Reached only if the draw is still larger after subtracting every weight; the last
            // item is returned instead of failing.
            return _objects.Count - 1;
        }
    }
}
