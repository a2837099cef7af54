// Tests of the input bindings that the game's Inputs makes: kept in the app preferences (and so in the settings
// file), read back from them, put back to their defaults.
using System;
using Halfling.Application;
using Halfling.Input;
using Halfling.Input.Null;
using Xunit;

namespace Halfling.Tests.Input
{
	public class InputBindingTests
	{
		private static InputButtonBinding Bind(AppPreferences prefs, string name, Key[] keys, params MouseButtonType[] buttons)
		{
			var im = new NullInputManager();
			return new InputButtonBinding(prefs, name, keys, buttons, () => im);
		}

		[Fact]
		public void NewBindingKeepsItsDefaultsInThePreferences()
		{
			var prefs = new AppPreferences();
			var undo = Bind(prefs, "Undo", new[] { Keyboard.LeftControl, Keyboard.Z });

			Assert.Equal("ViControl ViZ|", prefs.Get<string>("Input.Undo"));
			Assert.True(undo.IsDefault);
			Assert.False(undo.IsDown);
		}

		[Fact]
		public void SavedBindingIsReadAndCanBePutBackToItsDefaults()
		{
			var prefs = new AppPreferences();
			prefs.Set("Input.PlaceShip", "ViSpace|RightButton");
			var place = Bind(prefs, "PlaceShip", new[] { Keyboard.Return }, MouseButtonType.LeftButton);

			Assert.False(place.IsDefault);
			Assert.Equal("ViSpace|RightButton", prefs.Get<string>("Input.PlaceShip"));

			place.IsDefault = true;
			Assert.True(place.IsDefault);
			Assert.Equal("ViEnter|LeftButton", prefs.Get<string>("Input.PlaceShip"));
		}

		[Fact]
		public void UnreadableSavedBindingGivesWayToTheDefaults()
		{
			var prefs = new AppPreferences();
			prefs.Set("Input.Escape", "NoSuchKey|");
			var escape = Bind(prefs, "Escape", new[] { Keyboard.Escape });

			Assert.True(escape.IsDefault);
			Assert.Equal("ViEscape|", prefs.Get<string>("Input.Escape"));

			// A key the input manager does not poll is no better than an unknown one.
			prefs.Set("Input.Pause", "Space|");
			Assert.True(Bind(prefs, "Pause", new[] { Keyboard.Space }).IsDefault);
			Assert.Equal("ViSpace|", prefs.Get<string>("Input.Pause"));
		}

		[Fact]
		public void BindingWithoutPersistenceLeavesThePreferences()
		{
			var prefs = new AppPreferences();
			prefs.Set("Input.TakeScreenshot", "ViF5|");
			var shot = Bind(prefs, "TakeScreenshot", new[] { Keyboard.F11 }).WithPersistence(false);

			Assert.False(prefs.ContainsKey("Input.TakeScreenshot"));
			Assert.True(shot.IsDefault);
		}

		[Fact]
		public void BindingNeedsPreferencesNameAndConditionAndScalesMustBeNumbers()
		{
			var prefs = new AppPreferences();
			Assert.Throws<ArgumentNullException>(() => Bind(null, "Escape", new[] { Keyboard.Escape }));
			Assert.Throws<ArgumentNullException>(() => Bind(prefs, "", new[] { Keyboard.Escape }));
			Assert.Throws<ArgumentNullException>(() => Bind(prefs, "Escape", new[] { Keyboard.Escape }).WithEnabledCondition(null));
			Assert.Throws<ArgumentOutOfRangeException>(() => InputScaling.SetScale(3, float.NaN));
			Assert.Equal(1f, InputScaling.GetScale(3));
		}
	}
}
