// Tests of the input bindings that the game's Inputs makes: kept in the app preferences (and so in the settings
// file), read back from them, put back to their defaults.
using System;
using System.Collections.Generic;
using Halfling.Application;
using Halfling.Input;
using Halfling.Input.Null;
using Xunit;

namespace Halfling.Tests.Input
{
	public class InputBindingTests
	{
		/// <summary>
		/// Gives the binding a NullInputManager that is never polled, so these bindings only
		/// exercise preferences and always read as up.
		/// </summary>
		private static InputButtonBinding Bind(AppPreferences prefs, string name, Key[] keys, params MouseButtonType[] buttons)
		{
			var im = new NullInputManager();
			return new InputButtonBinding(prefs, name, keys, buttons, () => im);
		}

		/// <summary>An input manager whose buttons the test presses.</summary>
		private class PressableInputManager : NullInputManager
		{
			/// <summary>
			/// Every button the manager has created, keyed by ID, so Poll can set each one. Buttons
			/// never created are absent and cannot be pressed.
			/// </summary>
			private readonly Dictionary<InputButtonID, SimpleInputButton> _buttons = new Dictionary<InputButtonID, SimpleInputButton>();

			protected override InputButton CreateButton(InputButtonID id)
			{
				var button = new SimpleInputButton(this);
				_buttons[id] = button;
				return button;
			}

			/// <summary>Makes exactly these keys (and the mouse buttons) down (the ones down before become "was down").</summary>
			public void Poll(params Key[] down) => Poll(new InputButtonID[0], down);

			public void Poll(InputButtonID[] mouse, params Key[] down)
			{
				// Each key the tests use is read through the Keyboard indexer, and Left and Right
				// through the Mouse indexer below, so their buttons are made through CreateButton
				// and land in _buttons before the update loop.
				foreach (Key key in new[] { Key.ViShift, Key.ViControl, Key.ViAlt, Key.ViY, Key.ViZ, Key.ViEnter })
				{
					InputButton unused = Keyboard[key];
				}
				InputButton l = Mouse[MouseButton.Left], r = Mouse[MouseButton.Right];
				// The down set is the given mouse IDs plus each key's ID. Every tracked button not
				// in the set is updated as up, which is what makes exactly these buttons down.
				var ids = new HashSet<InputButtonID>(mouse);
				foreach (Key key in down) ids.Add(key.ToInputButtonID());
				foreach (var pair in _buttons) pair.Value.Update(ids.Contains(pair.Key));
			}
		}

		[Fact]
		public void KeysAreReadAsHotkeysWithExclusiveModifiers()
		{
			var prefs = new AppPreferences();
			var im = new PressableInputManager();
			var undo = new InputButtonBinding(prefs, "Undo", new[] { Keyboard.LeftControl, Keyboard.Z }, null, () => im);
			var redo = new InputButtonBinding(prefs, "Redo", new[] { Keyboard.LeftControl, Keyboard.Y, Keyboard.LeftControl, Keyboard.Z, Keyboard.LeftControl, Keyboard.LeftShift, Keyboard.Z }, null, () => im);
			var grab = new InputButtonBinding(prefs, "GrabPart", new[] { Keyboard.LeftShift }, null, () => im);

			// With Ctrl+Shift+Z held, redo goes down. Undo stays up because Shift is held and undo
			// does not list Shift. Grab, which lists only Shift, is down.
			im.Poll(Key.ViControl, Key.ViShift, Key.ViZ);
			Assert.True(redo.WasPressed);
			Assert.False(undo.IsDown);
			Assert.True(grab.IsDown);

			// Once Shift is dropped, undo matches Ctrl+Z. Redo stays down because its keys also
			// include Ctrl and Z, and grab reports the release.
			im.Poll(Key.ViControl, Key.ViZ);
			Assert.True(undo.WasPressed);
			Assert.True(redo.IsDown);
			Assert.False(grab.IsDown);
			Assert.True(grab.WasReleased);

			// Z alone matches neither binding, since both need Ctrl.
			im.Poll(Key.ViZ);
			Assert.False(undo.IsDown);
			Assert.False(redo.IsDown);
		}

		[Fact]
		public void ModifiersGivenWithAMouseButtonAreHeldWithItAndOtherKeysAreAlternatives()
		{
			var prefs = new AppPreferences();
			var im = new PressableInputManager();
			var suppress = new InputButtonBinding(prefs, "SuppressSelfDestructConfirmation", new[] { Keyboard.LeftShift }, new[] { MouseButtonType.LeftButton }, () => im);
			var place = new InputButtonBinding(prefs, "PlaceShip", new[] { Keyboard.Return }, new[] { MouseButtonType.LeftButton }, () => im);
			InputButtonID[] left = { InputButtonID.MouseLeft };

			// The left button alone presses place, but not suppress, because suppress also needs
			// Shift held with the button.
			im.Poll(left);
			Assert.False(suppress.IsDown);
			Assert.True(place.WasPressed);
			im.Poll(Key.ViShift);
			Assert.False(suppress.IsDown);
			im.Poll(left, Key.ViShift);
			Assert.True(suppress.WasPressed);
			// Return by itself is enough for place, with no mouse button.
			im.Poll(Key.ViEnter);
			Assert.True(place.IsDown);
		}

		[Fact]
		public void DisabledOrZeroScaledBindingIsUp()
		{
			var prefs = new AppPreferences();
			var im = new PressableInputManager();
			bool enabled = false;
			var place = new InputButtonBinding(prefs, "PlaceShip", new[] { Keyboard.Return }, null, () => im)
				.WithEnabledCondition(() => enabled).AddInputScaling(5);

			// Enter is down, but the enabled condition is false. Flipping enabled without a new
			// Poll changes IsDown, so the condition is read on each query.
			im.Poll(Key.ViEnter);
			Assert.False(place.IsDown);
			enabled = true;
			Assert.True(place.IsDown);
			// InputScaling is static state shared across tests. The finally block puts slot 5 back
			// to 1, the value an untouched slot reports (see GetScale(3) below).
			InputScaling.SetScale(5, 0f);
			try
			{
				Assert.False(place.IsDown);
			}
			finally
			{
				InputScaling.SetScale(5, 1f);
			}
			Assert.True(place.IsDown);
		}

		[Fact]
		public void NewBindingKeepsItsDefaultsInThePreferences()
		{
			var prefs = new AppPreferences();
			var undo = Bind(prefs, "Undo", new[] { Keyboard.LeftControl, Keyboard.Z });

			// Keys are stored space-separated under their Vi names, followed by "|" and then the
			// mouse buttons; here there are none.
			Assert.Equal("ViControl ViZ|", prefs.Get<string>("Input.Undo"));
			Assert.True(undo.IsDefault);
			Assert.False(undo.IsDown);
		}

		[Fact]
		public void SavedBindingIsReadAndCanBePutBackToItsDefaults()
		{
			var prefs = new AppPreferences();
			// A saved value that differs from the defaults is kept as it is, and IsDefault reads
			// false.
			prefs.Set("Input.PlaceShip", "ViSpace|RightButton");
			var place = Bind(prefs, "PlaceShip", new[] { Keyboard.Return }, MouseButtonType.LeftButton);

			Assert.False(place.IsDefault);
			Assert.Equal("ViSpace|RightButton", prefs.Get<string>("Input.PlaceShip"));

			// Setting IsDefault to true writes the defaults back: Return is stored as ViEnter and
			// LeftButton goes after the bar.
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
			// "Space" is not a Vi name, so it is replaced by the defaults just like NoSuchKey.
			Assert.True(Bind(prefs, "Pause", new[] { Keyboard.Space }).IsDefault);
			Assert.Equal("ViSpace|", prefs.Get<string>("Input.Pause"));
		}

		[Fact]
		public void BindingWithoutPersistenceLeavesThePreferences()
		{
			var prefs = new AppPreferences();
			prefs.Set("Input.TakeScreenshot", "ViF5|");
			// WithPersistence(false) removes the key from the preferences even though it was set
			// beforehand.
			var shot = Bind(prefs, "TakeScreenshot", new[] { Keyboard.F11 }).WithPersistence(false);

			Assert.False(prefs.ContainsKey("Input.TakeScreenshot"));
			Assert.True(shot.IsDefault);
		}

		[Fact]
		public void BindingNeedsPreferencesNameAndConditionAndScalesMustBeNumbers()
		{
			var prefs = new AppPreferences();
			Assert.Throws<ArgumentNullException>(() => Bind(null, "Escape", new[] { Keyboard.Escape }));
			// An empty name is rejected with ArgumentNullException, the same exception as a null
			// one.
			Assert.Throws<ArgumentNullException>(() => Bind(prefs, "", new[] { Keyboard.Escape }));
			Assert.Throws<ArgumentNullException>(() => Bind(prefs, "Escape", new[] { Keyboard.Escape }).WithEnabledCondition(null));
			Assert.Throws<ArgumentOutOfRangeException>(() => InputScaling.SetScale(3, float.NaN));
			Assert.Equal(1f, InputScaling.GetScale(3));
		}

		/// <summary>
		/// The asserts show that the second and third constructor arguments set each input's Value
		/// and PrevValue. Values 0.5, -1 and 0.25 give 0.5; previous values 0, -1 and 0.25 give -1;
		/// for the int axes, 1, 2, 3 give 1 and 0, 0, 3 give 3.
		/// </summary>
		[Fact]
		public void FirstNonZeroAxisKeepsTheFirstInputThatIsNotZero()
		{
			var im = new NullInputManager();
			var axis = new MultiInputAxis(im, AxisCombineMode.FirstNonZero,
				new SimpleInputAxis(im, 0.5f, 0f), new SimpleInputAxis(im, -1f, -1f), new SimpleInputAxis(im, 0.25f, 0.25f));
			var intAxis = new MultiInputIntAxis(im, AxisCombineMode.FirstNonZero,
				new SimpleInputIntAxis(im, 1, 0), new SimpleInputIntAxis(im, 2, 0), new SimpleInputIntAxis(im, 3, 3));

			Assert.Equal(0.5f, axis.Value);
			Assert.Equal(-1f, axis.PrevValue);
			Assert.Equal(1, intAxis.Value);
			Assert.Equal(3, intAxis.PrevValue);
		}
	}
}
