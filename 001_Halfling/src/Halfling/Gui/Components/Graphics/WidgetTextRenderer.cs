using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Values;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Graphics.RenderTrees;
using Halfling.Events;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Pooling;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// Draws text and provides means for you to inspect and manipulate the text geometry.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetTextRenderer : WidgetComponent
	{
		#region Events

		/// <summary>
		/// Fires after the text has changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<string>> TextChanged;

		/// <summary>
		/// Fires after the text geometry has changed (but not the text itself).
		/// </summary>
		public event EventHandler<EventArgs> TextGeometryChanged;

		/// <summary>
		/// Fires after the bounds changed.
		/// </summary>
		public event EventHandler<RectEventArgs> BoundsChanged;

		#endregion


		#region Fields

		/// <summary>
		/// The rect provider that gives the rect we should occupy.
		/// </summary>
		public IRectProvider RectProvider
		{
			get { return p_rectProvider; }
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (value != p_rectProvider)
				{
					Rect? oldRect = null;
					if (p_rectProvider != null && IsActive)
					{
						WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
						oldRect = p_rectProvider.ScreenRect;
					}
					p_rectProvider = value;
					if (IsActive)
					{
						WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
						Rect newRect = p_rectProvider.ScreenRect;
						if (!Extensions.Equals(oldRect, newRect))
							OnScreenRectOrOffsetOrUIScaleChanged(null, null);
					}
				}
			}
		}

		/// <summary>
		/// An optional value provider the offsets the text by an amount.
		/// </summary>
		public IValueProvider<Vector2D> OffsetProvider
		{
			get { return p_offsetProvider; }
			set
			{
				if (value != p_offsetProvider)
				{
					Vector2D? oldOffset = null;
					if (p_offsetProvider != null && IsActive)
					{
						WeakEventHandler.Unsubscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(p_offsetProvider, nameof(IValueProvider<Vector2D>.ValueChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
						oldOffset = p_offsetProvider.Value;
					}
					p_offsetProvider = value;
					if (IsActive)
					{
						Vector2D newOffset = Vector2D.Zero;
						if (p_offsetProvider != null)
						{
							WeakEventHandler.Subscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(p_offsetProvider, nameof(IValueProvider<Vector2D>.ValueChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
							newOffset = p_offsetProvider.Value;
						}
						if (!Extensions.Equals(oldOffset, newOffset))
							OnScreenRectOrOffsetOrUIScaleChanged(null, null);
					}
				}
			}
		}

		/// <summary>
		/// The text to be drawn.
		/// </summary>
		[Serialize(Optional = true)]
		public string Text
		{
			get { return _textBuilder.Text; }
			set
			{
				if (value != _textBuilder.Text)
				{
					string oldValue = _textBuilder.Text;
					_textBuilder.Text = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
					TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldValue, Text));
				}
			}
		}

		/// <summary>
		/// An optional directive that can be used to set the Text child.
		/// </summary>
		[Serialize(Optional = true)]
		public ITextProvider TextProvider
		{
			get { return p_textProvider; }
			set
			{
				if (value != p_textProvider)
				{
					if (p_textProvider != null)
						WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, nameof(ITextProvider.TextChanged), OnProvidedTextChanged, false);
					p_textProvider = value;
					if (p_textProvider != null)
					{
						WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, nameof(ITextProvider.TextChanged), OnProvidedTextChanged, false);
						Text = p_textProvider.Text;
					}
				}
			}
		}

		/// <summary>
		/// If true, the contents of the text will be rendered as XML.
		/// </summary>
		[Serialize(Optional = true)]
		public bool XmlFormatting
		{
			get { return _textBuilder.XmlFormatting; }
			set
			{
				if (value != _textBuilder.XmlFormatting)
				{
					_textBuilder.XmlFormatting = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// The font used to draw your text.
		/// Defaults to null.
		/// </summary>
		[Serialize(Optional = true)]
		public DynamicFont Font
		{
			get { return _textBuilder.Font; }
			set
			{
				if (value != _textBuilder.Font)
				{
					_textBuilder.Font = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// The color used to draw your text.
		/// Defaults to Color.White.
		/// </summary>
		[Serialize(Optional = true)]
		public Color Color
		{
			get { return _textBuilder.Color; }
			set
			{
				if (!value.Equals(_textBuilder.Color))
				{
					_textBuilder.Color = value;
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The color used to draw the glyph background.
		/// Defaults to Color.Transparent.
		/// </summary>
		[Serialize(Optional = true)]
		public Color BackgroundColor
		{
			get { return _textBuilder.BackgroundColor; }
			set
			{
				if (!value.Equals(_textBuilder.BackgroundColor))
				{
					_textBuilder.BackgroundColor = value;
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The shader used to draw the box. Nullable.
		/// Defaults to the null.
		/// </summary>
		[Serialize(Optional = true)]
		public Shader Shader
		{
			get { return p_shader; }
			set
			{
				if (value != p_shader)
				{
					p_shader = value;
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The constants that the shader will use, if any.
		/// </summary>
		public ShaderConstantCollection ShaderConstants
		{
			get { return p_shaderConstants; }
			set
			{
				if (value != p_shaderConstants)
				{
					p_shaderConstants = value;
					SetNeedsRefresh();
				}
			}
		}

		/// <summary>
		/// The size of the font, in pixels.
		/// Defaults to 16.
		/// </summary>
		[Serialize(Optional = true)]
		public int FontSize
		{
			get { return p_fontSize; }
			set
			{
				if (value != p_fontSize)
				{
					p_fontSize = value;
					_textBuilder.FontSize = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// The style applied to the font.
		/// </summary>
		[Serialize(Optional = true)]
		public FontStyle FontStyle
		{
			get { return _textBuilder.FontStyle; }
			set
			{
				if (value != _textBuilder.FontStyle)
				{
					_textBuilder.FontStyle = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// Determines horizontal alignment of the text inside bounds.
		/// Defaults to HAlignment.Left.
		/// </summary>
		[Serialize(Optional = true)]
		public HAlignment HAlignment
		{
			get { return _textBuilder.HAlignment; }
			set
			{
				if (value != _textBuilder.HAlignment)
				{
					_textBuilder.HAlignment = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// Determines vertical alignment of the text inside bounds.
		/// Defaults to VAlignment.Top.
		/// </summary>
		[Serialize(Optional = true)]
		public VAlignment VAlignment
		{
			get { return _textBuilder.VAlignment; }
			set
			{
				if (value != _textBuilder.VAlignment)
				{
					_textBuilder.VAlignment = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// Determines what the text builder will do when the text is larger than the provided bounds.
		/// Defaults to OversizeMode.None.
		/// </summary>
		[Serialize(Optional = true)]
		public OversizeMode OversizeMode
		{
			get { return _textBuilder.OversizeMode; }
			set
			{
				if (value != _textBuilder.OversizeMode)
				{
					_textBuilder.OversizeMode = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// A callback used to filter out unprintable characters.
		/// </summary>
		[Serialize(Optional = true)]
		public CharacterMask CharacterMask
		{
			get { return _textBuilder.CharacterMask; }
			set
			{
				if (value != _textBuilder.CharacterMask)
				{
					_textBuilder.CharacterMask = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
				}
			}
		}

		/// <summary>
		/// The empty border to leave around the text renderer, as if it didn't exist.
		/// </summary>
		[Serialize(Optional = true)]
		public Borders Padding
		{
			get { return p_padding; }
			set
			{
				if (!value.Equals(p_padding))
				{
					p_padding = value;
					if (IsActive)
						OnScreenRectOrOffsetOrUIScaleChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Whether the text is clipped by the screen boundaries the moment it goes outside of them.
		/// </summary>
		[Serialize(Optional = true)]
		public bool Clip
		{
			get { return p_clip; }
			set
			{
				if (value != p_clip)
				{
					p_clip = value;
					if (p_clip)
						_renderNode.Clipper = RectProvider.ScreenRect;
					else
						_renderNode.Clipper = null;
				}
			}
		}

		#endregion


		#region Properties


		/// <summary>
		/// The size and location of the text.
		/// </summary>
		public Rect Bounds
		{
			get
			{
				if (!IsActive)
					throw new InvalidOperationException("Cannot retrieve the bounds of a WidgetTextRenderer that is not active.");
				OnRefresh();
				return _bounds;
			}
		}
		#endregion


		#region Constructors

		/// <summary>
		/// Makes a new WidgetTextRenderer.
		/// </summary>
		public WidgetTextRenderer(IRectProvider rectProvider)
		{
			_textBuilder = new TextBuilder("", IntRect.Zero);
			_charRects = new List<Rect>();
			_needsRefreshDesiredSize = true;
			_needsRefreshContentsBounds = true;
			p_fontSize = 16;

			if (rectProvider == null)
				throw new ArgumentNullException(nameof(rectProvider));
			RectProvider = rectProvider;
		}

		/// <summary>
		/// Copies the settings from the given renderer into the new one.
		/// </summary>
		public void CopySettingsFrom(WidgetTextRenderer other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);

			Text = other.Text;
			TextProvider = other.TextProvider;
			XmlFormatting = other.XmlFormatting;
			Font = other.Font;
			Color = other.Color;
			BackgroundColor = other.BackgroundColor;
			Shader = other.Shader;
			FontSize = other.FontSize;
			FontStyle = other.FontStyle;
			HAlignment = other.HAlignment;
			VAlignment = other.VAlignment;
			OversizeMode = other.OversizeMode;
			CharacterMask = other.CharacterMask;
			Padding = other.Padding;
			Clip = other.Clip;
		}

		#endregion


		#region Methods

		/// <summary>
		/// Gets the location of the character with the given index.
		/// </summary>
		public Rect GetCharRect(int index)
		{
			if (XmlFormatting)
				throw new InvalidOperationException("Cannot get a character rect when XmlFormatting is true.");
			if (!IsActive)
				throw new InvalidOperationException("Cannot retrieve a character rect when the WidgetTextRenderer that is not active.");
			OnRefresh();
			return _charRects[index];
		}

		/// <summary>
		/// Gets the location that the cursor is currently touching.
		/// </summary>
		public CaretLocation? GetBestCaretLocation(Vector2D cursorLoc)
		{
			if (XmlFormatting)
				throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true.");
			if (!IsActive)
				throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
			OnRefresh();

			// Find best option.
			float bestYDist = float.MaxValue;
			float bestXDist = float.MaxValue;
			CaretLocation? bestLoc = null;
			for (int i=0; i<_charRects.Count; i++)
			{
				var charRect = _charRects[i];
				
				// Better to the left of this character?
				float yDist = GetYDist(charRect, cursorLoc);
				float xDist = Mathx.Abs(charRect.Left - cursorLoc.X);
				if (yDist < bestYDist || (yDist.Equals(bestYDist) && xDist < bestXDist))
				{
					bestYDist = yDist;
					bestXDist = xDist;
					bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
				}

				// Better to the right of this character?
				float x2Dist = Mathx.Abs(charRect.Right - cursorLoc.X);
				if (yDist < bestYDist || (yDist.Equals(bestYDist) && x2Dist < bestXDist))
				{
					bestYDist = yDist;
					bestXDist = x2Dist;
					bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
				}
			}
			return bestLoc;
		}

		/// <summary>
		/// Gets the best way of moving the caret upward.
		/// </summary>
		public CaretLocation? GetBestCaretLocationAbove(CaretLocation caretLoc)
		{
			if (XmlFormatting)
				throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true.");
			if (!IsActive)
				throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
			OnRefresh();

			Rect caretRect = GetCaretRect(caretLoc);

			float best = float.MaxValue;
			float xDist = float.MaxValue;
			CaretLocation? bestLoc = null;
			for (int i = 0; i < _charRects.Count; i++)
			{
				var charRect = _charRects[i];
				float y = (caretRect.Top - charRect.Bottom);
				if (y < 0)
					continue;
				float x = Mathx.Abs(charRect.Left - caretRect.X);
				if (y < best || (y.Equals(best) && x < xDist))
				{
					best = y;
					xDist = x;
					bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
				}
				float x2 = Mathx.Abs(charRect.Right - caretRect.X);
				if (y < best || (y.Equals(best) && x2 < xDist))
				{
					best = y;
					xDist = x2;
					bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
				}
			}
			return bestLoc;
		}

		/// <summary>
		/// Gets the best way of moving the caret downward.
		/// </summary>
		public CaretLocation? GetBestCaretLocationBelow(CaretLocation caretLoc)
		{
			if (XmlFormatting)
				throw new InvalidOperationException("Cannot get a caret location when XmlFormatting is true.");
			if (!IsActive)
				throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");
			OnRefresh();

			Rect caretRect = GetCaretRect(caretLoc);

			float best = float.MaxValue;
			float xDist = float.MaxValue;
			CaretLocation? bestLoc = null;
			for (int i = 0; i < _charRects.Count; i++)
			{
				var charRect = _charRects[i];
				float y = (charRect.Top - caretRect.Bottom);
				if (y < 0)
					continue;
				float x = Mathx.Abs(charRect.Left - caretRect.X);
				if (y < best || (y.Equals(best) && x < xDist))
				{
					best = y;
					xDist = x;
					bestLoc = new CaretLocation(i, CaretLocation.CharSide.Left);
				}
				float x2 = Mathx.Abs(charRect.Right - caretRect.X);
				if (y < best || (y.Equals(best) && x2 < xDist))
				{
					best = y;
					xDist = x2;
					bestLoc = new CaretLocation(i, CaretLocation.CharSide.Right);
				}
			}
			return bestLoc;
		}

		/// <summary>
		/// Gets the rect of where the caret is.
		/// </summary>
		public Rect GetCaretRect(CaretLocation caretLoc)
		{
			if (XmlFormatting)
				throw new InvalidOperationException("Cannot get a caret rect when XmlFormatting is true.");
			if (!IsActive)
				throw new InvalidOperationException("Cannot retrieve a caret location when the WidgetTextRenderer that is not active.");

			Rect rect = GetCharRect(caretLoc.Index);
			switch (caretLoc.Side)
			{
				case CaretLocation.CharSide.Left:
					rect.Width = 0;
					return rect;
				case CaretLocation.CharSide.Right:
					rect.Left = rect.Right;
					return rect;
				default:
					throw new NotSupportedException($"Unknown {nameof(CaretLocation.CharSide)} '{caretLoc.Side}'.");
			}
		}

		#endregion


		#region Explicit Implementations

		// IBaseSerializable<ObjectTextSerializer, IOTNode>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode dest, ProgressTracker progressTracker)
		{
			s.ReflectiveWrite(dest, this, progressTracker);

			// Write active shader constants.
			if (Shader != null && ShaderConstants != null)
			{
				foreach (((var constantID, var constantType), var constantValue) in ShaderConstants)
				{
					if (Shader.DefinesConstant(constantID, constantType))
						s.WriteToPath(dest, constantID.GetConstantName(constantType), constantValue);
				}
			}
		}

		// IBaseContentDeserializable<ObjectTextSerializer, IOTNode>
		void IBaseContentDeserializable<ObjectTextSerializer, IOTNode>.ReadContentFrom(ObjectTextSerializer s, IOTNode source, ProgressTracker progressTracker)
		{
			s.ReflectiveRead(source, this, false, progressTracker);

			// Read IShader constants if they exist.
			if (Shader != null)
			{
				foreach (ShaderConstant constantInfo in Shader.Constants)
				{
					if (source.ExistsAtPath(constantInfo.Name))
					{
						object constantValue = s.ReadFromPath(source, constantInfo.Name, constantInfo.SystemType);
						if (ShaderConstants == null)
							ShaderConstants = new ShaderConstantCollection();
						ShaderConstants.Add(constantInfo.ID, constantInfo.Type, constantValue);
					}
				}
			}
		}

		// IDesiredSizeProvider
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
		{
			add { e_desiredScreenWidthPotentiallyChanged += value; }
			remove { e_desiredScreenWidthPotentiallyChanged -= value; }
		}
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
		{
			add { e_desiredScreenHeightPotentiallyChanged += value; }
			remove { e_desiredScreenHeightPotentiallyChanged -= value; }
		}
		float IDesiredSizeProvider.DesiredScreenWidth
		{
			get
			{
				RefreshDesiredSizes();
				return _desiredSize.X;
			}
		}
		float IDesiredSizeProvider.DesiredScreenHeight
		{
			get
			{
				RefreshDesiredSizes();
				return _desiredSize.Y;
			}
		}

		// IContentsBoundsProvider
		event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged
		{
			add { e_contentsBoundsPotentiallyChanged += value; }
			remove { e_contentsBoundsPotentiallyChanged -= value; }
		}
		Rect IContentsBoundsProvider.ContentsBounds
		{
			get
			{
				RefreshContentsBounds();
				return _contentsBounds;
			}
		}

		#endregion


		#region Overrides

		protected override void OnComponentActivated()
		{
			WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(RectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
			if (OffsetProvider != null)
				WeakEventHandler.Subscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(OffsetProvider, nameof(IValueProvider<Vector2D>.ValueChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
			OnScreenRectOrOffsetOrUIScaleChanged(null, null);
		}

		protected override void OnComponentDeactivated()
		{
			if (OffsetProvider != null)
				WeakEventHandler.Unsubscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>(OffsetProvider, nameof(IValueProvider<Vector2D>.ValueChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
			WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(RectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectOrOffsetOrUIScaleChanged, false);
		}

		protected internal override void OnUIScaleChanged(float newScale)
		{
			if (IsActive)
				OnScreenRectOrOffsetOrUIScaleChanged(null, null);
		}

		#endregion


		#region Privates

		private static float GetYDist(Rect rect, Vector2D loc)
		{
			if (loc.Y < rect.Top)
				return rect.Top - loc.Y;
			else if (loc.Y > rect.Bottom)
				return loc.Y - rect.Bottom;
			else
				return 0;
		}

		private void OnScreenRectOrOffsetOrUIScaleChanged(object sender, EventArgs e)
		{
			// Update our clipper, if any.
			Rect screenRect = RectProvider.ScreenRect;
			if (Clip)
				_renderNode.Clipper = (Rect)(IntRect)screenRect;

			// Determine our screen rect.
			screenRect = Padding.ShrinkRect(screenRect);
			if (OffsetProvider != null)
				screenRect.Location += OffsetProvider.Value;

			// Determine our pixel rect.
			Rect pixelRect = Root.TransformToPixels(screenRect);
			IntRect newRect = new IntRect((int)Mathx.Round(pixelRect.X), (int)Mathx.Round(pixelRect.Y), (int)Mathx.Round(pixelRect.Width), (int)Mathx.Round(pixelRect.Height));

			// If the pixel rect or the scale have changed, update the text builder.
			if (newRect != _textBuilder.Rect || !Root.UIScale.Equals(_textBuilder.FontScale))
			{
				bool sizeChanged = newRect.Size != _textBuilder.Rect.Size;
				_textBuilder.Rect = newRect;
				_textBuilder.FontScale = Root.UIScale;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds(sizeChanged);
			}
		}

		/// <summary>
		/// Tells us that internal state has changed, and refreshment is needed before drawing.
		/// </summary>
		private void SetNeedsRefresh()
		{
			if (!_needsRefresh)
			{
				_needsRefresh = true;
				AddOneTimePreGuiDrawCallback(OnRefresh, true, 600);
			}
		}

		/// <summary>
		/// Tells us that the desired sizes or the contents bounds may have changed.
		/// </summary>
		private void InvalidateDesiredSizesAndContentsBounds(bool sizeChanged = true)
		{
			_needsRefreshContentsBounds = true;
			if (sizeChanged)
			{
				_needsRefreshDesiredSize = true;
				e_desiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
				e_desiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
			}
			e_contentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Refreshes the desired width and height immediately if we haven't,
		/// but do not invoke the properties changed event. This is necessary
		/// because the desired width and height are lazily calculated.
		/// </summary>
		private void RefreshDesiredSizes()
		{
			// Don't refresh if we don't have to.
			if (!_needsRefreshDesiredSize)
				return;

			// Deactivated widgets have no size.
			if (!IsActive)
			{
				_desiredSize = Vector2D.Zero;
				return;
			}

			// Determine screen width.
			var textBuilderRect = _textBuilder.Rect;
			if (Widget.AutoSize.AutoWidthMode != AutoWidthMode.None)
			{
				// Change the text builder's pixel width to our max width. We can do this
				// because we're about to change it back and the refresh is immediate anyway.
				var newTextBuilderRect = textBuilderRect;
				newTextBuilderRect.Width = (int)Mathx.Round(Root.TransformToPixels(Widget.AutoSize.MaxWidth - Padding.Left - Padding.Right));
				_textBuilder.Rect = newTextBuilderRect;
			}

			// Combine up all of the text geometry rects.
			Rect textRect = Rect.Zero;
			foreach (var geom in _textBuilder.BuildTextGeometry())
			{
				if (textRect == Rect.Zero)
					textRect = geom.Position;
				else
					textRect = Rect.BoundRects(textRect, geom.Position);
			}

			// Transform the text rect into screen space.
			textRect = Root.TransformToUI(textRect);

			// Return the text builder back to what it was, immediately. Reduce aggregated garbage.
			_textBuilder.Rect = textBuilderRect;

			// Save as desired size.
			_desiredSize.X = textRect.Width + Padding.Left + Padding.Right;
			_desiredSize.Y = textRect.Height + Padding.Top + Padding.Bottom;
			_needsRefreshDesiredSize = false;
		}

		/// <summary>
		/// Refreshes the contents bounds, but doesn't invoke the bounds changed event.
		/// </summary>
		private void RefreshContentsBounds()
		{
			// Don't refresh if we don't have to.
			if (!_needsRefreshContentsBounds)
				return;

			// Deactivated widgets have no size.
			if (!IsActive)
			{
				_contentsBounds = Rect.Zero;
				return;
			}
			
			// Determine current text rect.
			// Change the text builder's X and Y width to zero. We can do this
			// because we're about to change it back and the refresh is immediate anyway.
			var textBuilderRect = _textBuilder.Rect;
			var newTextBuilderRect = textBuilderRect;
			newTextBuilderRect.X = 0;
			newTextBuilderRect.Y = 0;
			_textBuilder.Rect = newTextBuilderRect;

			// Combine up all of the text geometry rects.
			Rect textRect = Rect.Zero;
			foreach (var geom in _textBuilder.BuildTextGeometry())
			{
				if (textRect == Rect.Zero)
					textRect = geom.Position;
				else
					textRect = Rect.BoundRects(textRect, geom.Position);
			}

			// Transform rect.
			textRect = Root.TransformToUI(textRect);

			// Return back immediately.
			_textBuilder.Rect = textBuilderRect;

			// Apply padding.
			if (textRect != Rect.Zero)
			{
				textRect.Width += Padding.Left + Padding.Right;
				textRect.Height += Padding.Top + Padding.Bottom;
			}

			// Save.
			_contentsBounds = textRect;
			_needsRefreshContentsBounds = false;
		}

		private void OnRefresh()
		{
			// Sanity check.
			if (!_needsRefresh)
				return;

			// Refresh our render node.
			_renderNode.Clear();

			// Clear our character rects.
			_charRects.Clear();

			// Clear our bounds.
			Rect oldBounds = _bounds;
			_bounds = Rect.Zero;

			// I'm being paranoid.
			using (var drawCalls = TempList<DrawCall>.Alloc())
			{
				// Build our geometry.
				foreach (var geom in _textBuilder.BuildTextGeometry())
				{
					var geomRef = geom;

					// Add the quad to the render node.
					if (geomRef.Quad != null)
					{
						Quad quad = Root.TransformToUI(geomRef.Quad.Value);
						AddQuadWithMaterial(quad, geomRef.Material, drawCalls, _renderNode);
					}

					// Upon the first pass...
					if (geomRef.Pass == 0)
					{
						// If we're not in XML format, record the character rect.
						Rect glyphRect = Root.TransformToUI(geomRef.Position);
						if (!XmlFormatting)
							_charRects.Add(glyphRect);

						// Determine overall bounds in screen space.
						if (_bounds == Rect.Zero)
							_bounds = glyphRect;
						else
							_bounds = Rect.BoundRects(_bounds, glyphRect);
					}
				}
			}

			// Update flag.
			_needsRefresh = false;

			// Invoke geometry changed.
			TextGeometryChanged?.Invoke(this, EventArgs.Empty);

			// Invoke bounds changed, if needed.
			if (!oldBounds.Equals(_bounds))
				BoundsChanged?.Invoke(this, new RectEventArgs(_bounds, oldBounds));
		}

		private struct DrawCall
		{
			public DrawCall(IMaterial mat, QuadListNode node)
			{
				Material = mat;
				Node = node;
			}
			public IMaterial Material;
			public QuadListNode Node;
		}

		private void AddQuadWithMaterial(Quad quad, IMaterial material, List<DrawCall> drawCalls, InternalNode renderNode)
		{
			bool addNewDrawCall = (drawCalls.Count == 0 || drawCalls[drawCalls.Count - 1].Material != material);
			if (addNewDrawCall)
			{
				var node = new QuadListNode(material);
				node.Shader = Shader;
				node.ShaderConstants = ShaderConstants;
				renderNode.Add(node);
				DrawCall drawCall = new DrawCall(material, node);
				drawCalls.Add(drawCall);
			}
			DrawCall latestCall = drawCalls[drawCalls.Count - 1];
			latestCall.Node.Add(quad);
		}

		private void OnProvidedTextChanged(object sender, ValueChangedEventArgs<string> e)
		{
			Text = e.NewValue;
		}

		#endregion
	}
}
