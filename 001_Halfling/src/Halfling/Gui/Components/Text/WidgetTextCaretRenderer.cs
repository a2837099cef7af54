using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Components.Text
{
	/// <summary>
	/// Draws the edit caret of a <see cref="TextSelectionProvider"/>: a bar of <see cref="CaretWidth"/> pixels of
	/// <see cref="CaretColor"/> at the caret's place in the text renderer.
	/// </summary>
	public class WidgetTextCaretRenderer : WidgetComponent
	{
		#region Fields

		private readonly WidgetTextRenderer _textRenderer;
		private readonly TextSelectionProvider _selection;
		private Color p_caretColor;
		private float p_caretWidth;
		private bool p_clip;

		#endregion

		#region Constructor

		public WidgetTextCaretRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
		{
			_textRenderer = textRenderer ?? throw new ArgumentNullException(nameof(textRenderer));
			_selection = selection ?? throw new ArgumentNullException(nameof(selection));
			p_caretColor = Color.Black;
			p_caretWidth = 1;
		}

		#endregion

		#region Properties

		public Color CaretColor
		{
			get { return p_caretColor; }
			set
			{
				p_caretColor = value;
				Refresh();
			}
		}

		/// <summary>Width of the caret bar, in pixels.</summary>
		public float CaretWidth
		{
			get { return p_caretWidth; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(nameof(value));
				p_caretWidth = value;
				Refresh();
			}
		}

		/// <summary>If true, the caret is clipped to the widget's rect.</summary>
		public bool Clip
		{
			get { return p_clip; }
			set
			{
				p_clip = value;
				Refresh();
			}
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetTextCaretRenderer other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			CaretColor = other.CaretColor;
			CaretWidth = other.CaretWidth;
			Clip = other.Clip;
		}

		protected override void OnComponentActivated()
		{
			_selection.SelectionChanged += OnChanged;
			_textRenderer.TextGeometryChanged += OnChanged;
			Refresh();
		}

		protected override void OnComponentDeactivated()
		{
			_selection.SelectionChanged -= OnChanged;
			_textRenderer.TextGeometryChanged -= OnChanged;
			_renderNode.Clear();
		}

		private void OnChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			_renderNode.Clear();
			if (!IsActive || !_textRenderer.IsActive || _textRenderer.XmlFormatting)
				return;

			Rect caretRect;
			if (_selection.Text.Length > 0)
			{
				caretRect = _textRenderer.GetCaretRect(_selection.SelectionEnd);
			}
			else
			{
				// empty text: the caret stands at the top left of the padded rect, one font size high
				Rect rect = _textRenderer.Padding.ShrinkRect(_textRenderer.RectProvider.ScreenRect);
				caretRect = new Rect(rect.Left, rect.Top, 0, _textRenderer.FontSize);
			}

			caretRect = new Rect(caretRect.X - CaretWidth / 2, caretRect.Y, CaretWidth, caretRect.Height);

			if (Clip)
				_renderNode.Clipper = Widget.ScreenRect;

			var quads = new QuadListNode();
			quads.Add(new Quad(caretRect, CaretColor));
			_renderNode.Add(quads);
		}

		#endregion
	}
}
