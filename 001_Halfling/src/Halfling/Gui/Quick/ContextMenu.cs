using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Hierarchy;

namespace Halfling.Gui.Quick
{
	/// <summary>
	/// A pop-up box of menu items: shown next to a rect or the mouse cursor on top of everything in a GUI root, and hidden
	/// again when a mouse button is pressed outside it.
	/// </summary>
	public class ContextMenu : LayoutBox
	{
		#region Fields

		private static ContextMenu p_default;
		private IGuiRoot _shownOn;

		#endregion

		#region Properties

		/// <summary>
		/// The menu new context menus copy their settings from.
		/// </summary>
		public static new ContextMenu Default
		{
			get
			{
				if (p_default == null)
				{
					p_default = new ContextMenu(null);
					p_default.CopySettingsFrom(LayoutBox.Default);
					p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
					p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					p_default.SelfActive = false;
				}
				return p_default;
			}
			set => p_default = value;
		}

		/// <summary>
		/// Whether the menu is shown on a root.
		/// </summary>
		public bool IsShown => _shownOn != null && SelfActive;

		#endregion

		#region Ctors

		public ContextMenu(ContextMenu copySettingsFrom) : base(null)
		{
			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
		}

		public ContextMenu() : this(Default)
		{
		}

		#endregion

		#region Showing

		public void CopySettingsFrom(ContextMenu other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
		}

		/// <summary>
		/// Shows the menu with its <paramref name="menuCorner"/> on the <paramref name="rectCorner"/> of a rect (in UI units of
		/// the root), moved inside the root when it would stick out.
		/// </summary>
		public void ShowNear(IGuiRoot root, Rect rect, Corner rectCorner = Corner.BottomLeft, Corner menuCorner = Corner.TopLeft)
		{
			if (root == null)
				throw new ArgumentNullException(nameof(root));

			AttachTo(root);
			SelfActive = true;
			RaiseToFront();

			var size = ScreenRect.Size;
			var anchor = new Vector2D(IsRight(rectCorner) ? rect.X + rect.Width : rect.X, IsBottom(rectCorner) ? rect.Y + rect.Height : rect.Y);
			var loc = anchor - new Vector2D(IsRight(menuCorner) ? size.X : 0, IsBottom(menuCorner) ? size.Y : 0);
			if (root.RootWidget is Widget rootWidget)
			{
				var bounds = rootWidget.ScreenRect;
				loc.X = Math.Max(bounds.X, Math.Min(loc.X, bounds.X + bounds.Width - size.X));
				loc.Y = Math.Max(bounds.Y, Math.Min(loc.Y, bounds.Y + bounds.Height - size.Y));
			}
			ScreenRect = new Rect(loc, size);
		}

		/// <summary>
		/// Shows the menu with its top left corner at the mouse cursor.
		/// </summary>
		public void ShowNearCursor(IGuiRoot root)
		{
			if (root == null)
				throw new ArgumentNullException(nameof(root));

			ShowNear(root, new Rect(root.UIMouseLocation, Vector2D.Zero), Corner.TopLeft, Corner.TopLeft);
		}

		/// <summary>
		/// Hides the menu.
		/// </summary>
		public void Hide()
		{
			SelfActive = false;
		}

		/// <summary>
		/// Adds a menu item; clicking it runs the handler and hides the menu.
		/// </summary>
		/// <param name="name">The item text.</param>
		/// <param name="icon">The item icon, or null for none.</param>
		/// <param name="onClicked">The click handler, or null for none.</param>
		public MenuItem AddItem(string name, Graphics.ISprite icon = null, EventHandler<EventArgs> onClicked = null)
		{
			var item = new MenuItem();
			item.Text = name;

			if (icon != null)
			{
				item.IconSprite.SelfActive = true;
				item.IconSprite.CopySpriteFrom(icon);
			}

			if (onClicked != null)
				item.Clicked += onClicked;
			item.Clicked += OnItemClicked;

			AddChild(item);
			return item;
		}

		/// <summary>
		/// Adds a separator between items.
		/// </summary>
		public MenuSeparator AddSeparator()
		{
			var separator = new MenuSeparator();
			AddChild(separator);
			return separator;
		}

		private void OnItemClicked(object sender, EventArgs e)
		{
			Hide();
		}

		private void AttachTo(IGuiRoot root)
		{
			if (_shownOn == root && Parent != null)
				return;

			if (root.RootWidget is SimpleBox box)
			{
				if (Parent != null && Parent != box.Children)
					throw new InvalidOperationException("The context menu already has another parent.");
				if (Parent == null)
					box.Children.Add(this);
			}
			if (_shownOn == null)
				BeforeFrameInput += OnBeforeFrameInput;
			_shownOn = root;
		}

		private void OnBeforeFrameInput(object sender, EventArgs e)
		{
			if (!SelfActive || _shownOn == null)
				return;

			bool pressed = (App.Mouse.LeftButton.IsDown && !App.Mouse.LeftButton.WasDown)
				|| (App.Mouse.RightButton.IsDown && !App.Mouse.RightButton.WasDown);
			if (pressed && !ScreenRect.Contains(_shownOn.UIMouseLocation))
				Hide();
		}

		private static bool IsRight(Corner c) => c == Corner.TopRight || c == Corner.BottomRight;
		private static bool IsBottom(Corner c) => c == Corner.BottomLeft || c == Corner.BottomRight;

		#endregion
	}
}
