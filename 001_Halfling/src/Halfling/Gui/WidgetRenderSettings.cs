using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;

namespace Halfling.Gui
{
	/// <summary>
	/// How a widget is drawn on top of its rect: an offset, a scale and a rotation around <see cref="TransformAnchor"/>,
	/// a color multiplier, and the render tree performance mode of its node.
	/// </summary>
	public class WidgetRenderSettings
	{
		#region Fields

		private readonly Widget _widget;
		private Color p_colorScale = Color.White;
		private Vector2D p_locationOffset = Vector2D.Zero;
		private Vector2D p_scaleFactor = new Vector2D(1, 1);
		private float p_rotation;
		private Vector2D p_transformAnchor = new Vector2D(0.5f, 0.5f);
		private RenderPerformanceMode p_performanceMode = RenderPerformanceMode.Dynamic;

		#endregion

		#region Constructor

		public WidgetRenderSettings(Widget widget)
		{
			if (widget == null) throw new ArgumentNullException("widget");
			_widget = widget;
		}

		#endregion

		#region Properties

		/// <summary>Multiplies the colors of everything the widget draws.</summary>
		public Color ColorScale
		{
			get { return p_colorScale; }
			set { p_colorScale = value; Changed(); }
		}

		/// <summary>Moves the drawing (not the rect) by this many UI units.</summary>
		public Vector2D LocationOffset
		{
			get { return p_locationOffset; }
			set { p_locationOffset = value; Changed(); }
		}

		/// <summary>Scales the drawing around <see cref="TransformAnchor"/>.</summary>
		public Vector2D ScaleFactor
		{
			get { return p_scaleFactor; }
			set { p_scaleFactor = value; Changed(); }
		}

		/// <summary>Rotates the drawing around <see cref="TransformAnchor"/>, in radians.</summary>
		public float Rotation
		{
			get { return p_rotation; }
			set { p_rotation = value; Changed(); }
		}

		/// <summary>The point scaling and rotation are around, as a fraction of the widget's rect.</summary>
		public Vector2D TransformAnchor
		{
			get { return p_transformAnchor; }
			set { p_transformAnchor = value; Changed(); }
		}

		/// <summary>Whether the widget's render node is batched once (static) or rebuilt every draw (dynamic).</summary>
		public RenderPerformanceMode PerformanceMode
		{
			get { return p_performanceMode; }
			set { p_performanceMode = value; Changed(); }
		}

		/// <summary>True if the settings don't move, scale or rotate the drawing.</summary>
		public bool IsIdentity
		{
			get
			{
				return p_locationOffset.X == 0 && p_locationOffset.Y == 0 && p_scaleFactor.X == 1 && p_scaleFactor.Y == 1 && p_rotation == 0;
			}
		}

		#endregion

		#region Methods

		/// <summary>The transform these settings give for a widget with the given screen rect.</summary>
		public Matrix GetTransform(Rect screenRect)
		{
			if (IsIdentity) return Matrix.Identity;

			Vector2D anchor = new Vector2D(screenRect.X + screenRect.Width * p_transformAnchor.X, screenRect.Y + screenRect.Height * p_transformAnchor.Y);
			return Matrix.Translation(anchor.X + p_locationOffset.X, anchor.Y + p_locationOffset.Y)
				* Matrix.RotationZ(p_rotation)
				* Matrix.Scaling(p_scaleFactor.X, p_scaleFactor.Y)
				* Matrix.Translation(-anchor.X, -anchor.Y);
		}

		/// <summary>Sets transform, color and performance mode of a render node.</summary>
		public void ApplyTo(InternalNode node, Rect screenRect)
		{
			if (node == null) throw new ArgumentNullException("node");
			node.Transform = GetTransform(screenRect);
			node.ColorScale = p_colorScale;
			node.PerformanceMode = p_performanceMode;
		}

		public void CopySettingsFrom(WidgetRenderSettings other)
		{
			if (other == null) throw new ArgumentNullException("other");
			p_colorScale = other.p_colorScale;
			p_locationOffset = other.p_locationOffset;
			p_scaleFactor = other.p_scaleFactor;
			p_rotation = other.p_rotation;
			p_transformAnchor = other.p_transformAnchor;
			p_performanceMode = other.p_performanceMode;
			Changed();
		}

		private void Changed()
		{
			_widget.OnRenderSettingsChanged();
		}

		#endregion
	}
}
