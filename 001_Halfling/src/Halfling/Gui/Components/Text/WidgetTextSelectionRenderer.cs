using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Components.Text
{
	/// <summary>
	/// Draws a rectangle of <see cref="HighlightColor"/> behind each selected character of a text renderer.
	/// </summary>
	public class WidgetTextSelectionRenderer : WidgetComponent
	{
		#region Fields

		private readonly WidgetTextRenderer _textRenderer;
		private readonly TextSelectionProvider _selection;
		private Color p_highlightColor;
		private bool p_clip;

		#endregion

		#region Constructor

		public WidgetTextSelectionRenderer(WidgetTextRenderer textRenderer, TextSelectionProvider selection)
		{
			_textRenderer = textRenderer ?? throw new ArgumentNullException(nameof(textRenderer));
			_selection = selection ?? throw new ArgumentNullException(nameof(selection));
			p_highlightColor = Color.Gray;
		}

		#endregion

		#region Properties

		public Color HighlightColor
		{
			get { return p_highlightColor; }
			set
			{
				p_highlightColor = value;
				Refresh();
			}
		}

		/// <summary>If true, the highlight is clipped to the widget's rect.</summary>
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

		public void CopySettingsFrom(WidgetTextSelectionRenderer other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			HighlightColor = other.HighlightColor;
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
			if (!IsActive || !_selection.HasSelection || !_textRenderer.IsActive || _textRenderer.XmlFormatting)
				return;

			if (Clip)
				_renderNode.Clipper = Widget.ScreenRect;

			var quads = new QuadListNode();
			int max = Math.Min(_selection.SelectionMax, _selection.Text.Length);
			for (int i = _selection.SelectionMin; i < max; i++)
				quads.Add(new Quad(_textRenderer.GetCharRect(i), HighlightColor));
			_renderNode.Add(quads);
		}

		#endregion
	}
}
