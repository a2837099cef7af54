using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Halfling.Application;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Graphics.Null;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Selection;
using Halfling.Input;
using Halfling.Input.Null;
using Halfling.Platforms;
using Halfling.Timing;
using Halfling.Windows;
using Xunit;
using ZennoVik.Tests;

namespace Halfling.Tests.Gui
{
	/// <summary>
	/// A form of the engine's own widgets in a GuiRoot run by the Director on the headless platform: Null window,
	/// Null input devices and the Null graphics manager.
	/// </summary>
	public class GuiFormTests : IDisposable
	{
		// One input manager and default font for all, as in an app: the widget defaults keep the keyboard buttons and
		// the font they were made with.
		private static readonly TestMouse _input = new TestMouse();
		private static NullInputManager _inputManager;
		private static DynamicFont _font;
		private readonly NullGraphicsManager _graphics;
		private readonly Director _director;
		private readonly IEnumerator<ApplicationMainIterationResult> _frames;
		private readonly DynamicFont _oldDefaultFont;

		private readonly GuiRoot _gui;
		private readonly SimpleBox _form;
		private readonly Label _title;
		private readonly TextEditField _nameField;
		private readonly ListBox _list;
		private readonly ListItem[] _items;
		private readonly Button _okButton;

		public GuiFormTests()
		{
			Halfling.Platforms.Platform platform = Halfling.Platforms.Platform.Create(OSPlatform.Linux);
			App.Platform = platform;
			App.Window = platform.CreateWindow(WindowMode.ResizableWindow, IntVector2D.Zero, new IntVector2D(800, 600));
			_graphics = (NullGraphicsManager)platform.CreateGraphicsManager(App.Window);
			App.Graphics = _graphics;
			if (_inputManager == null)
				_inputManager = (NullInputManager)platform.CreateInputManager(App.Window);
			_inputManager.InputFilter = _input;
			_input.Set(0, 0, false);
			_input.Set(0, 0, false);
			App.Input = _inputManager;
			App.Audio = null;
			App.Clock = new HighResClock();
			// the default font, as GenericApp creates it at start-up
			_oldDefaultFont = DynamicFont.Default;
			if (_font == null)
				_font = new DynamicFont(System.Drawing.FontFamily.GenericSansSerif, false, _graphics);
			DynamicFont.Default = _font;
			_director = new Director();
			App.Director = _director;

			_gui = new GuiRoot();
			_form = new SimpleBox { LocalRect = new Rect(50, 40, 400, 380) };
			_gui.AddChild(_form);

			_title = new Label { LocalRect = new Rect(10, 10, 380, 24), Text = "Your name" };
			_nameField = new TextEditField(TextEditField.Style.SingleLine) { LocalRect = new Rect(10, 40, 300, 28) };
			_list = new ListBox { LocalRect = new Rect(10, 80, 300, 200) };
			_items = new ListItem[3];
			string[] names = { "alpha", "beta", "gamma" };
			for (int i = 0; i < names.Length; i++)
			{
				// ListItem.Default's height of 28 is not carried by Widget.CopySettingsFrom (it copies no rect)
				_items[i] = new ListItem { Text = names[i], Height = 28 };
				_list.AddChild(_items[i]);
			}
			_okButton = new Button { LocalRect = new Rect(10, 300, 100, 30), Text = "OK" };
			_form.AddChild(_title);
			_form.AddChild(_nameField);
			_form.AddChild(_list);
			_form.AddChild(_okButton);

			_frames = _director.GetRunIterator(_gui).GetEnumerator();
		}

		public void Dispose()
		{
			_director.Exit();
			while (_frames.MoveNext()) { }
			_frames.Dispose();
			DynamicFont.Default = _oldDefaultFont;
			App.Clock?.Dispose();
			App.Clock = null;
			App.Director = null;
			App.Input = null;
			App.Graphics = null;
			App.Window = null;
			App.Platform = null;
		}

		/// <summary>One Director frame (input, update, draw) with the mouse and keys in the given state.</summary>
		private void Frame(int x, int y, bool leftDown, params InputButtonID[] keysDown)
		{
			_input.Set(x, y, leftDown, keysDown);
			Assert.True(_frames.MoveNext());
		}

		private void Click(Vector2D at)
		{
			Frame((int)at.X, (int)at.Y, false);
			Frame((int)at.X, (int)at.Y, true);
			Frame((int)at.X, (int)at.Y, false);
		}

		private void Type(string chars)
		{
			_inputManager.TypeChars(chars);
			Frame(0, 0, false);
		}

		[Fact]
		public void FormLaysOutTakesMouseAndKeyboardAndDrawsHeadless()
		{
			Frame(0, 0, false);

			// layout: the nested widgets sit inside the form's 1-pixel border, the list stacks its items from its top
			Assert.Equal(new Rect(61, 81, 300, 28), _nameField.ScreenRect);
			Assert.Equal(new Rect(62, 82, 298, 26), _nameField.InternalTextField.ScreenRect);
			Assert.Equal(new Rect(62, 122, 298, 28), _items[0].ScreenRect);
			Assert.Equal(new Rect(62, 150, 298, 28), _items[1].ScreenRect);
			Assert.Equal(new Rect(62, 178, 298, 28), _items[2].ScreenRect);

			// mouse: clicking the text field focuses it, then typed characters go in through the Null keyboard
			Click(_nameField.ScreenRect.Center);
			Assert.True(_nameField.FocusController.IsFocused);
			Type("Bilbo");
			Assert.Equal("Bilbo", _nameField.Text);

			// keyboard keys through the Null devices: Home moves the caret, then typing inserts at the start
			Frame(0, 0, false, InputButtonID.ViKeyHome);
			Frame(0, 0, false);
			Type("Mr ");
			Assert.Equal("Mr Bilbo", _nameField.Text);

			// a list item is selected by a click
			Click(_items[1].ScreenRect.Center);
			Assert.Same(_items[1], _list.SelectedWidget);

			int clicks = 0;
			_okButton.Clicked += (s, e) => clicks++;
			Click(_okButton.ScreenRect.Center);
			Assert.Equal(1, clicks);

			// each frame was drawn through the Null graphics manager
			Assert.Equal(_director.FrameCount, _graphics.FrameCount);
			Assert.True(_graphics.DrawCallCount > 0);
		}
	
		[Fact]
		public void TextFieldEditsOnlyWhileFocusedAndListKeepsOneSelection()
		{
			Frame(0, 0, false);
			Click(_nameField.ScreenRect.Center);

			// Backspace deletes before the caret; the single-line field drops Enter
			Type("Sam\b\bmx\n");
			Assert.Equal("Smx", _nameField.Text);

			// Ctrl+A through the Null keyboard selects all; typing replaces the selection
			Frame(0, 0, false, InputButtonID.ViKeyControl);
			Frame(0, 0, false, InputButtonID.ViKeyControl, InputButtonID.ViKeyA);
			Frame(0, 0, false);
			Type("Frodo");
			Assert.Equal("Frodo", _nameField.Text);

			// a click outside takes the focus away, and typing no longer reaches the field
			Click(_title.ScreenRect.Center);
			Assert.False(_nameField.FocusController.IsFocused);
			Type("zzz");
			Assert.Equal("Frodo", _nameField.Text);
			// nor do those characters arrive when the field is focused again (clicked right of the text: caret at its end)
			Click(_nameField.ScreenRect.Center);
			Type("!");
			Assert.Equal("Frodo!", _nameField.Text);

			// selecting another item deselects the one before; clicking the selected item keeps it selected
			var changes = new List<string>();
			foreach (ListItem item in _items)
				item.SelectionChanged += (s, e) => changes.Add(item.Text + (item.IsSelected ? "+" : "-"));
			Click(_items[1].ScreenRect.Center);
			Click(_items[2].ScreenRect.Center);
			Click(_items[2].ScreenRect.Center);
			Assert.Same(_items[2], _list.SelectedWidget);
			Assert.False(_items[1].IsSelected);
			Assert.Equal(new[] { "beta+", "beta-", "gamma+" }, changes);
		}

		/// <summary>
		/// Tool buttons sharing a selection manager set up as the ship GUI's toolbox buttons (none or one selected, the
		/// oldest deselected, a click on the selected one deselects it): clicking one tool, then another, leaves only the
		/// second selected.
		/// </summary>
		[Fact]
		public void ToolButtonsKeepOneSelectedDeselectingTheOldest()
		{
			var tools = new SelectionManager { MinSelected = 0, MaxSelected = 1, MaxSelectedMode = MaxSelectedMode.DeselectOldest };
			var buttons = new ListItem[2];
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i] = new ListItem { LocalRect = new Rect(320, 10 + i * 40, 60, 30), Text = "tool " + i };
				buttons[i].SelectionController.EnableDeselect = true;
				buttons[i].SelectionController.SelectionManager = tools;
				_form.AddChild(buttons[i]);
			}
			Frame(0, 0, false);

			Click(buttons[0].ScreenRect.Center);
			Click(buttons[1].ScreenRect.Center);
			Assert.Equal(new Widget[] { buttons[1] }, tools);
			Assert.False(buttons[0].IsSelected);

			Click(buttons[1].ScreenRect.Center);
			Assert.Empty(tools);
		}

		/// <summary>
		/// Images sized as the build toolbox's buttons (50 x 50): Center draws a sprite at its own size in the middle,
		/// ScaleDown draws a small one at its own size and shrinks a large one to fit, keeping its aspect.
		/// </summary>
		[Fact]
		public void CenteredAndScaledDownSpritesDrawInTheirImages()
		{
			var sprites = new[]
			{
				new Halfling.Graphics.Sprite(null, Halfling.Graphics.Color.White, new Vector2D(20, 10), new Rect(0, 0, 1, 1)),
				new Halfling.Graphics.Sprite(null, Halfling.Graphics.Color.White, new Vector2D(100, 50), new Rect(0, 0, 1, 1)),
			};
			var images = new[] { new Image(sprites[0]), new Image(sprites[0]), new Image(sprites[1]) };
			images[0].Sprite.ScaleMode = SpriteScaleMode.Center;
			images[1].Sprite.ScaleMode = SpriteScaleMode.ScaleDown;
			images[2].Sprite.ScaleMode = SpriteScaleMode.ScaleDown;
			for (int i = 0; i < images.Length; i++)
			{
				images[i].LocalRect = new Rect(320, 10 + i * 60, 50, 50);
				_form.AddChild(images[i]);
			}
			Frame(0, 0, false);

			Assert.Equal(new Rect(386, 71, 20, 10), images[0].Sprite.RenderedRect);
			Assert.Equal(new Rect(386, 131, 20, 10), images[1].Sprite.RenderedRect);
			Assert.Equal(new Rect(371, 183.5f, 50, 25), images[2].Sprite.RenderedRect);
		}

		/// <summary>
		/// The rect DrawText returns runs from where the string starts to the right edge of its last glyph.
		/// </summary>
		[Fact]
		public void DrawnTextBoundsEndAtTheLastGlyph()
		{
			_font.GetCharacterInfo(0, 'i', out _, out IntVector2D i, out _, out _);
			_font.GetCharacterInfo(0, 'W', out _, out IntVector2D w, out _, out _);
			int kerning = _font.GetKerningValue(0, 'i', 'W');

			Rect bounds = _font.DrawText(_graphics, "iW", new Vector2D(10, 20), Halfling.Graphics.Color.White);

			Assert.Equal(new Rect(10, 20, i.X + kerning + w.X, _font.GetLineHeight()), bounds);
		}

		/// <summary>
		/// A menu category opens and closes its menu when its focused widget manager gives it the focus and takes it away.
		/// </summary>
		[Fact]
		public void MenuCategoryOpensThroughItsFocusedWidgetManager()
		{
			var category = new MenuCategory { LocalRect = new Rect(320, 10, 60, 24), Text = "File" };
			category.AddItem("Open");
			_form.AddChild(category);
			Frame(0, 0, false);

			category.FocusedWidgetManager.RequestFocus(category);
			Assert.True(category.FocusController.IsFocused);
			category.FocusedWidgetManager.RelinquishFocus();
			Assert.False(category.FocusController.IsFocused);
		}

		public enum Cargo { Ore, Ice, Fuel }

		public class Crate
		{
			public int Count = 3;
			public Cargo Load = Cargo.Ore;
		}

		[Fact]
		public void DeveloperEditorWindowEditsAnIntAndAnEnumField()
		{
			var crate = new Crate();
			var window = new EditorFactory().CreateEditorWindow(crate);
			window.Location = new Vector2D(470, 40);
			_gui.AddChild(window);
			Frame(0, 0, false);

			// the Int32 editor's field takes typed digits and sets the field once Enter gives up the focus (the editor
			// rows have no text height headless, so the widgets are focused and clicked through their own controllers)
			TextEditField countField = GameWidgets.Find<TextEditField>(window).Single(f => f.Text == "3");
			Assert.True(countField.FocusController.RequestFocus());
			Frame(0, 0, false, InputButtonID.ViKeyControl, InputButtonID.ViKeyA);
			Type("42");
			Frame(0, 0, false, InputButtonID.ViKeyEnter);
			Frame(0, 0, false);
			Assert.False(countField.FocusController.IsFocused);
			Assert.Equal(42, crate.Count);

			// the enum editor's drop list, with the default arrow texture, lists the names and sets the one clicked
			// (the items get the height that CopySettingsFrom does not carry, as the list items above)
			DropList loadList = GameWidgets.Find<DropList>(window).Single();
			Assert.NotNull(loadList.ListHiddenNineSlice.CenterSprite.Texture);
			loadList.ClickController.InvokeClicked();
			Frame(0, 0, false);
			foreach (SelectableButton item in loadList.ListBox.Children)
				item.Height = 28;
			Frame(0, 0, false);
			var fuel = loadList.ListBox.Children.Cast<SelectableButton>().Single(b => b.Text == "Fuel");
			Click(fuel.ScreenRect.Center);
			Frame(0, 0, false);
			Assert.Equal(Cargo.Fuel, crate.Load);
		}
	}
}
