/*
 * Checks assorted foundation rules: MultiDictionary counting of repeated values, arcs that cross
 * the seam at plus or minus 180 degrees, tangent arcs from a point to a circle, random directions
 * within a seam-crossing range, XML escaping of text, and subscribing to events through
 * WeakEventHandler with method groups. Every test makes its own objects.
 */
using System;
using System.Linq;
using Halfling.Collections;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Random;
using Xunit;

namespace Halfling.Tests.Foundation
{
	public class FoundationLeftoverRuleTests
	{
		[Fact]
		public void MultiDictionaryCountsRepeatedValuesAndDropsEmptyKeys()
		{
			// The blueprint renderer adds the same primitive once per overlapping prohibition and
			// frees it only when the last one goes.
			var dict = new MultiDictionary<IntVector2D, string>(withHashSet: true);
			var cell = new IntVector2D(2, 3);
			dict.Add(cell, "mp");
			dict.Add(cell, "mp");

			// Removing through the key's collection drops one of the two copies, so the key and a
			// single "mp" remain.
			Assert.True(dict[cell].Remove("mp"));
			Assert.True(dict.ContainsKey(cell));
			Assert.Equal(new[] { "mp" }, dict[cell].ToArray());

			// The second removal empties the key and the key is dropped; the indexer then returns
			// an empty collection rather than throwing.
			Assert.True(dict.Remove(cell, "mp"));
			Assert.False(dict.ContainsKey(cell));
			Assert.Empty(dict[cell]);
			Assert.False(dict.Remove(cell, "mp"));
		}

		[Fact]
		public void ArcsAcrossTheSeamBoundAndIntersectTheShortWay()
		{
			// a runs from 170 to 190 degrees, that is past the seam to -170. Their bound runs from
			// 170 to -160, 30 degrees wide, and their overlap from -175 to -170, 5 degrees wide.
			var a = new Arc(Direction.FromDegrees(170f), Angle.FromDegrees(20f));   // 170d .. -170d
			var b = new Arc(Direction.FromDegrees(-175f), Angle.FromDegrees(15f));  // -175d .. -160d

			Arc bound = Arc.BoundArcs(a, b);
			Assert.Equal(170f, bound.NearEdge.ToDegrees(), 2);
			Assert.Equal((float)Angle.FromDegrees(30f), (float)bound.Width, 3);

			Arc? both = a.FindIntersection(b);
			Assert.True(both.HasValue);
			Assert.Equal(-175f, both.Value.NearEdge.ToDegrees(), 2);
			Assert.Equal((float)Angle.FromDegrees(5f), (float)both.Value.Width, 3);

			var apart = new Arc(Direction.FromDegrees(0f), Angle.FromDegrees(10f));
			// An arc from 0 to 10 degrees shares no direction with a, so there is no intersection.
			Assert.Null(a.FindIntersection(apart));
		}

		[Fact]
		public void TangentArcIsNullInsideTheCircle()
		{
			// Seen from the origin, the centre is 10 away and the radius is 5, so each tangent
			// lies asin(5/10) = 30 degrees off the line to the centre, giving a 60 degree arc
			// around direction 0.
			var circle = new Circle(new Vector2D(10f, 0f), 5f);
			Arc? seen = Arc.FromCircleTangents(Vector2D.Zero, circle);
			Assert.True(seen.HasValue);
			Assert.Equal((float)Angle.FromDegrees(60f), (float)seen.Value.Width, 3);
			Assert.True(seen.Value.Contains(Direction.Zero));

			// The point (8, 0) is 2 from the centre, inside the radius of 5, where no tangent
			// exists.
			Assert.Null(Arc.FromCircleTangents(new Vector2D(8f, 0f), circle));
		}

		[Fact]
		public void RandomDirectionInARangeAcrossTheSeamStaysInIt()
		{
			var rand = new FastRand(7);
			// The range goes from 170 through 180 to -170, so every result must have an absolute
			// value of at least 170; the fixed seed makes the run repeatable.
			var range = new Range<Direction>(Direction.FromDegrees(170f), Direction.FromDegrees(-170f));
			for (int i = 0; i < 200; i++)
			{
				float deg = rand.Direction(range).ToDegrees();
				Assert.True(Math.Abs(deg) >= 170f - 0.01f, "got " + deg);
			}
		}

		[Fact]
		public void EscapeForXmlKeepsPlayerTextOutOfTheMarkup()
		{
			// All five XML special characters are replaced, and a null string gives null.
			Assert.Equal("&lt;b&gt;Tom &amp; &quot;Jerry&apos;s&quot;&lt;/b&gt;", "<b>Tom & \"Jerry's\"</b>".EscapeForXml());
			Assert.Null(StringTools.EscapeForXml(null));
		}

		private class Source
		{
			public event EventHandler<ValueChangedEventArgs<int>> Changed;

			public void Raise(int v)
			{
				Changed?.Invoke(this, new ValueChangedEventArgs<int>(0, v));
			}
		}

		private class Listener
		{
			public int Last;

			public void OnChanged(object sender, ValueChangedEventArgs<int> e)
			{
				Last = e.NewValue;
			}
		}

		[Fact]
		public void WeakEventHandlerTakesAMethodGroup()
		{
			var source = new Source();
			var listener = new Listener();

			WeakEventHandler.Subscribe(source, nameof(Source.Changed), listener.OnChanged);
			source.Raise(4);
			Assert.Equal(4, listener.Last);

			// Unsubscribe gets a new delegate made from the same method group and still removes
			// the handler, so the match does not depend on passing the same delegate object.
			WeakEventHandler.Unsubscribe(source, nameof(Source.Changed), listener.OnChanged);
			source.Raise(9);
			Assert.Equal(4, listener.Last);

			// An event name the source does not have throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() =>
				WeakEventHandler.Subscribe(source, "NoSuchEvent", listener.OnChanged));
		}
	}
}
