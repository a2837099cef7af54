using System;
using Halfling.Graphics;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Windows;
using Halfling.Serialization;
using Halfling.Windows;

namespace Halfling.Gui
{
	/// <summary>
	/// A generic window box (non-templated, so can be used out of the box), a window is a scroll box of some content, 
	/// with a title bar containing the titlebar text and a close button
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class WindowBox : WindowBox<Widget>
	{
		/// <summary>
		/// Get or set the default window box (TWidget == plain Widget), new window boxes will copy defaults from this one
		/// </summary>
		public new static WindowBox Default
		{
			get
			{
				// if our current default is null, try to create the built-in basic theme default
				if (p_default == null)
				{
					p_default = new WindowBox(null);
					p_default.CopySettingsFrom(ScrollBox.Default);
					p_default.NineSlice.Borders = new Borders(6);
					p_default.TitleBox.CopySettingsFrom(LayoutBox.Default);
					p_default.TitleBox.Name = "TitleBox";
					p_default.TitleBox.DockMode = DockMode.Top;
					p_default.TitleBox.Height = 32.0f;
					p_default.TitleBox.NineSlice.Flags = NineSliceFlags.Center;
					p_default.TitleBox.NineSlice.CenterSprite.VertexColor = new Color(0.0f, 0.0f, 0.0f, 0.4f);
					p_default.TitleLabel.CopySettingsFrom(Label.Default);
					p_default.TitleLabel.Name = "TitleLabel";
					p_default.TitleLabel.AnchorRect = AnchorPresets.Fill;
					p_default.TitleLabel.Text = "Window Box Title";
					p_default.TitleLabel.TextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
					p_default.CloseButton.CopySettingsFrom(Button.Default);
					p_default.CloseButton.Name = "CloseButton";
					p_default.CloseButton.DockMode = DockMode.Right;
					p_default.CloseButton.Width = 32.0f;
					p_default.CloseButton.Text = "X";
					p_default.CloseButton.StateNormalTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
					p_default.CloseButton.StateHighlightedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
					p_default.CloseButton.StatePressedTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
					p_default.CloseButton.StateDisabledTextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
					p_default.CloseButton.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					p_default.CloseButton.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					p_default.CloseButton.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					p_default.CloseButton.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
					Cursor cursorSizeWE = App.Window.Cursors.GetOSCursor(OSCursor.SizeWE);
					Cursor cursorSizeNS = App.Window.Cursors.GetOSCursor(OSCursor.SizeNS);
					Cursor cursorSizeNWSE = App.Window.Cursors.GetOSCursor(OSCursor.SizeNWSE);
					Cursor cursorSizeNESW = App.Window.Cursors.GetOSCursor(OSCursor.SizeNESW);
					p_default.ResizeController.ResizeLeftCursor = cursorSizeWE;
					p_default.ResizeController.ResizeRightCursor = cursorSizeWE;
					p_default.ResizeController.ResizeTopCursor = cursorSizeNS;
					p_default.ResizeController.ResizeBottomCursor = cursorSizeNS;
					p_default.ResizeController.ResizeTopLeftCursor = cursorSizeNWSE;
					p_default.ResizeController.ResizeBottomRightCursor = cursorSizeNWSE;
					p_default.ResizeController.ResizeTopRightCursor = cursorSizeNESW;
					p_default.ResizeController.ResizeBottomLeftCursor = cursorSizeNESW;
					p_default.ResizeController.MinSize = new Geometry.Vector2D(100, 100);
					p_default.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
					p_default.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
					p_default.HorizontalScrollBar.SelfActive = false;
					p_default.VerticalScrollBar.SelfActive = false;
					p_default.AutoClose = true;
				}
				return p_default;
			}
			set => p_default = value;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="copySettingsFrom"></param>
		public WindowBox(WindowBox copySettingsFrom) : base(copySettingsFrom)
		{
		}

		/// <summary>
		/// Ctor, plain
		/// </summary>
		public WindowBox() : base(WindowBox.Default)
		{
		}
	}

	/// <summary>
	/// A generic window box class (templated), a window is a scroll box of some content, 
	/// with a title bar containing the titlebar text and a close button
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class WindowBox<TChild> : ScrollBox<TChild> where TChild : Widget
	{
		/// <summary>
		/// Get or set the window title text shown in the title label 
		/// </summary>
		[Serialize(Optional = true)]
		public string TitleText
		{
			get => this.TitleLabel.Text;
			set => this.TitleLabel.Text = value;
		}

		/// <summary>
		/// Get or set the window title text provider used in the title label 
		/// </summary>
		[Serialize(Optional = true)]
		public Components.Text.ITextProvider TitleTextProvider
		{
			get => this.TitleLabel.TextProvider;
			set => this.TitleLabel.TextProvider = value;
		}

		/// <summary>
		/// Set the bounds rect provider used for in both the drag and resize controllers for this window box
		/// </summary>
		public IRectProvider BoundsProvider
		{
			set
			{
				this.DragController.BoundsProvider = value;
				this.ResizeController.BoundsProvider = value;
			}
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="copySettingsFrom"></param>
		public WindowBox(WindowBox<TChild> copySettingsFrom) : base((ScrollBox<TChild>)null)
		{
			// setup an internal title box, and add it to our docked rects
			this.TitleBox = new LayoutBox(null);
			this.DockedChildren.Insert(0, this.TitleBox);

			// add a simple label for the title text
			this.TitleLabel = new Label(null);
			this.TitleBox.AddChild(this.TitleLabel);

			// add the close button
			this.CloseButton = new Button(null);
			this.CloseButton.Clicked += OnCloseClicked;
			this.TitleBox.DockedChildren.Add(this.CloseButton);

			// add the drag controller to the title bar, so we can use it to drag the window around the screen
			this.DragController = new WidgetDragController(this);
			this.TitleLabel.Components.Add(this.DragController);

			// add the resize controller to ourself, and attach it to our nine slice
			this.ResizeController = new WidgetResizeController(this, this.NineSlice, this);
			this.Components.Add(this.ResizeController);

			// add the raise controller, this wires onto our mouse input, and raises ourself when clicked
			this.RaiseController = new WidgetRaiseController();
			this.Components.Add(this.RaiseController);

			// if we have a window box to copy settings from, then perform the copy
			if (copySettingsFrom != null)
			{
				this.CopySettingsFrom(copySettingsFrom);
			}
		}

		/// <summary>
		/// Ctor copying settings from a non-templated window box; calls the custom ctor
		/// </summary>
		/// <param name="copySettingsFrom"></param>
		public WindowBox(WindowBox copySettingsFrom) : this((WindowBox<TChild>)null)
		{
			if (copySettingsFrom != null)
			{
				this.CopySettingsFrom(copySettingsFrom);
			}
		}

		/// <summary>
		/// Plain ctor, handles default style setup; calls the custom ctor
		/// </summary>
		public WindowBox() : this(WindowBox.Default)
		{
		}

		/// <summary>
		/// Copy properties of another widget instance to this one; the two widgets will then be equal in settings/features
		/// </summary>
		/// <param name="other">The other widget instance to copy settings from</param>
		/// <exception cref="ArgumentNullException">Argument exception, if the 'other' instance is null</exception>
		public void CopySettingsFrom<T>(WindowBox<T> other) where T : Widget
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// copy base widget settings
			DoCopySettingsFrom(base.CopySettingsFrom, other,
							   () =>
							   {
								   // lightweight component copies
								   this.TitleBox.CopySettingsFrom(other.TitleBox);
								   this.TitleLabel.CopySettingsFrom(other.TitleLabel);
								   this.CloseButton.CopySettingsFrom(other.CloseButton);
								   this.DragController.CopySettingsFrom(other.DragController);
								   this.ResizeController.CopySettingsFrom(other.ResizeController);
								   this.RaiseController.CopySettingsFrom(other.RaiseController);
								   this.AutoClose = other.AutoClose;
							   });
		}

		/// <summary>
		/// Close event received from close button, will turn ourself inactive if autoclose is turned on
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnCloseClicked(object sender, EventArgs args)
		{
			// if the window is set to auto-close on the close button being clicked, we inactivate ourself
			if (this.AutoClose)
			{
				this.SelfActive = false;
			}
		}
	}
}
