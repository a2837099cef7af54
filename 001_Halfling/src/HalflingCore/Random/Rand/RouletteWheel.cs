/*
 * Keeps a list of weighted items and a running total of their weights, and picks an item with
 * probability proportional to its weight. PickRandom and RemoveRandom both go through
 * FindRandomIndex, which draws a value between zero and that total. Add, Remove, RemoveRandom and
 * Clear each adjust the total along with the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;

namespace Halfling.Random
{
    public class RouletteWheel<T> : CollectionBase<WeightedObject<T>>
    {
		#region Fields

		List<WeightedObject<T>> _objects;
		/// <summary>
		/// Sum of the weights in the list. Every insertion and removal must update it, or draws
		/// overshoot or fall short of the real total.
		/// </summary>
		float _totalWeight;

		#endregion

		#region Properties

		public override int Count
        {
            get
            {
                return this._objects.Count;
            }
        }

		#endregion

		#region Creation

		public RouletteWheel()
        {
            this._objects = new List<WeightedObject<T>>();
        }

        public RouletteWheel(IEnumerable<WeightedObject<T>> objects)
        {
            if (objects == null)
			{
				throw new ArgumentNullException("objects");
			}
            this._objects = new List<WeightedObject<T>>(objects);
			// Weights from the sequence are summed as given; unlike Add, this path keeps items
			// whose weight is zero or less.
			foreach (var obj in this._objects)
			{
				this._totalWeight += obj.Weight;
			}
        }

		#endregion

		#region Selection

		public WeightedObject<T> PickRandom(Rand rand)
		{
			return this._objects[this.FindRandomIndex(rand)];
		}

		public WeightedObject<T> RemoveRandom(Rand rand)
		{
			int index = this.FindRandomIndex(rand);
			WeightedObject<T> obj = this._objects[index];
			this._objects.RemoveAt(index);
			this._totalWeight -= obj.Weight;
			return obj;
		}

		#endregion

        #region Iteration

        public override IEnumerator<WeightedObject<T>> GetEnumerator()
        {
			return this._objects.GetEnumerator();
        }

		#endregion

		#region Modification

		public override void Add(WeightedObject<T> obj)
		{
			// Items with zero or negative weight are dropped silently, so they never enter the
			// list or the total.
			if (obj.Weight > 0)
			{
				this._totalWeight += obj.Weight;
				this._objects.Add(obj);
			}
		}

		public void Add(T obj, float weight)
		{
			this.Add(new WeightedObject<T>(obj, weight));
		}

		public override void Clear()
		{
			this._objects.Clear();
			this._totalWeight = 0;
		}

		public bool Contains(T obj, float weight)
		{
			return this.Contains(new WeightedObject<T>(obj, weight));
		}

		public override bool Remove(WeightedObject<T> obj)
		{
			if (this._objects.Remove(obj))
			{
				this._totalWeight -= obj.Weight;
				return true;
			}
			else return false;
		}

		public bool Remove(T obj, float weight)
		{
			return this.Remove(new WeightedObject<T>(obj, weight));
		}

		#endregion

		#region Helper Methods

		private int FindRandomIndex(Rand rand)
		{
			if (rand == null)
			{
				throw new ArgumentNullException("rand");
			}
			if (this._objects.Count == 0)
			{
				throw new InvalidOperationException("The specified RouletteWheel is empty.");
			}
			// Generate index
			float randomVal = rand.Single(0, this._totalWeight);
			// Walks the items, subtracting each weight until the draw falls within one. With
			// weights 2, 3 and 5 and a draw of 4.5, item 0 leaves 2.5, which is at most 3, so
			// index 1 is returned; if the loop runs out, the last index is used.
			for (int i = 0; i < this._objects.Count; i++)
			{
				if (randomVal <= this._objects[i].Weight)
				{
					return i;
				}
				randomVal -= this._objects[i].Weight;
			}
			// Return the last index
			return this._objects.Count - 1;
		}

		#endregion
	}
}
