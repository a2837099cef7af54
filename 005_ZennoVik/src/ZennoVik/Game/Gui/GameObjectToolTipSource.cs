/*
 * Acts as the tooltip source for whatever game object is hovered, feeding ToolTipLabelRight. Each
 * UpdateGameObject call treats an invalid object as none. When the object changes, it refreshes
 * the text and active status and re-registers with the label. While an object is set, its world
 * rect is mapped to screen and then UI coordinates on every call, so the tooltip follows the
 * object.
 */
using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.ToolTips;

namespace ZennoVik.Game.Gui
{
	class GameObjectToolTipSource : IToolTipSource
	{
		readonly SimpleTextProvider _textProvider =
				new SimpleTextProvider("", null);
		readonly SimpleRectProvider _rectProvider =
			new SimpleRectProvider(Rect.Zero, null);
		readonly SimpleWidgetStatus _status =
			new SimpleWidgetStatus(false, true, null);

		readonly GameGui _gui;

		IGameObjectToolTip _gameObject;

		ITextProvider IToolTipSource.TextProvider => _textProvider;

		IRectProvider IToolTipSource.RectProvider => _rectProvider;

		IWidgetStatus IToolTipSource.Status => _status;

		public GameObjectToolTipSource(GameGui gui)
		{
			if (gui == null)
				throw new ArgumentNullException(nameof(gui));
			_gui = gui;
		}

		public void UpdateGameObject(IGameObjectToolTip gameObject)
		{
			if (gameObject != null && !gameObject.IsValid)
				gameObject = null;

			// The source is removed from the label on every change and set again only when an
			// object remains.
			if (gameObject != _gameObject)
			{
				_gameObject = gameObject;
				_textProvider.Text =
					_gameObject?.ToolTipText ?? "";
				_status.IsActive =
					_gameObject != null;
				_gui.ToolTipLabelRight.ClearToolTipSource(this);
				if (_gameObject != null)
					_gui.ToolTipLabelRight.SetToolTipSource(this);
			}

			if (_gameObject != null)
			{
				var gameRct = _gameObject.WorldRect;
				// The world rect is mapped to screen space and truncated to whole pixels before
				// conversion to UI space. With no object, the rect is zeroed.
				var worldIntRct =
					(IntRect)_gui.Game.Viewport.TransformScreenShapeFromWorld(gameRct);
				_rectProvider.ScreenRect = _gui.TransformToUI(worldIntRct);
			}
			else
			{
				_rectProvider.ScreenRect = Rect.Zero;
			}
		}

		void IToolTipSource.OnAboutToBeDisplayed()
		{
		}
	}
}
