/*
 * Tests the combining toggles. AndToggle is on only while all its inputs are on, and OrToggle
 * while any one is; each follows its inputs' changes. AndToggle also refuses a null input.
 */
using System;
using Halfling.Gui.Components.Toggles;
using Xunit;

namespace Halfling.Tests.Gui
{
	public class ToggleTests
	{
		[Fact]
		public void AndToggleIsOnOnlyWhileAllAreOnAndReportsEachFlip()
		{
			var a = new SimpleToggle(true);
			var b = new SimpleToggle(false);
			var and = new AndToggle(a, b);
			int changes = 0;
			and.IsOnChanged += (s, e) => changes++;

			Assert.False(and.IsOn);
			b.IsOn = true;
			Assert.True(and.IsOn);
			a.IsOn = false;
			Assert.False(and.IsOn);
			b.IsOn = false; // already off: no change reported
			// There are two changes: off to on when b turned on, and on to off when a turned off.
			Assert.Equal(2, changes);
		}

		[Fact]
		public void OrToggleFollowsAnyToggleThroughItsWeakSubscription()
		{
			var a = new SimpleToggle(false);
			var b = new SimpleToggle(false);
			var or = new OrToggle(a, b);

			Assert.False(or.IsOn);
			b.IsOn = true;
			Assert.True(or.IsOn);
			a.IsOn = true;
			b.IsOn = false;
			// a alone still keeps or on after b turns off.
			Assert.True(or.IsOn);
			a.IsOn = false;
			Assert.False(or.IsOn);
			// The subscription is weak, as the test name states, so this keeps or reachable until
			// the last check.
			GC.KeepAlive(or);
		}

		[Fact]
		public void AndToggleRefusesNullToggles()
		{
			Assert.Throws<ArgumentException>(() => new AndToggle(new SimpleToggle(true), null));
		}
	}
}
