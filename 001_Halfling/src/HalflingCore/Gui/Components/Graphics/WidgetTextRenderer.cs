/*
 * Lays out a text string inside a widget's screen rectangle and turns it into render quads,
 * per-character rectangles and bounds that caret navigation and auto-sizing use. Text and style
 * setters pass their values to the shared `_textBuilder`. They then mark the geometry stale
 * through `SetNeedsRefresh`, which queues a one-time pre-draw call to `OnRefresh`, and, where
 * layout can change, raise the desired-size and contents-bounds events. While active, the
 * component listens to its rect and offset providers, and `OnScreenRectOrOffsetOrUIScaleChanged`
 * turns the padded, offset UI rect into a rounded pixel rect for the builder. `Bounds`,
 * `GetCharRect` and the caret queries call `OnRefresh` first, so they never read stale geometry.
 * Desired sizes and contents bounds are computed lazily: the builder rect is changed for the
 * duration of a build and then restored.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Halfling.Events;
using Halfling.Gui.Components.Rects;
using Halfling.Pooling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.RenderTrees;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Text;
using Halfling.Gui.Components.Values;

namespace Halfling.Gui.Components.Graphics
{
	[Serialization.ReflectiveSerialization( Explicit = true )]
	public partial class WidgetTextRenderer : WidgetComponent,
		Gui.Components.AutoSizing.IDesiredSizeProvider,
		IContentsBoundsProvider,
		Serialization.Base.IBaseSerializable<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>,
		Serialization.Base.IBaseContentDeserializable<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>
	{
		/// <summary>
		/// Raised by the `Text` setter with the old and new value, only when the text actually
		/// differs; text pushed by `TextProvider` goes through the same path.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<string>> TextChanged;
		/// <summary>
		/// Raised at the end of every `OnRefresh` that rebuilt the geometry, whether or not the
		/// bounds moved.
		/// </summary>
		public event EventHandler<EventArgs> TextGeometryChanged;
		/// <summary>
		/// Raised by `OnRefresh` only when the union of the pass-0 character rects differs from the
		/// union before the rebuild.
		/// </summary>
		public event EventHandler<RectEventArgs> BoundsChanged;

		/// <summary>
		/// Supplies the screen rect the text is laid out in and may never be null. Its
		/// "ScreenRectChanged" event is only followed while the component is active; otherwise
		/// `OnComponentActivated` subscribes later.
		/// </summary>
		public IRectProvider RectProvider
		{
			get { return p_rectProvider; }
			set
			{
				if( value == null ) throw new ArgumentNullException( "value" );
				if( value == p_rectProvider ) return;
				// `oldRect` stays null when there was no previous provider or the component is
				// inactive. Only a differing comparison below triggers a layout update after the
				// swap.
				Rect? oldRect = null;
				if( p_rectProvider != null && IsActive )
				{
					WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>( RectProvider, "ScreenRectChanged",
						new EventHandler<RectEventArgs>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
					oldRect = p_rectProvider.ScreenRect;
				}
				p_rectProvider = value;
				// While inactive, only the field changes; activation subscribes to whichever
				// provider is current then.
				if( IsActive )
				{
					WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>( RectProvider, "ScreenRectChanged",
						new EventHandler<RectEventArgs>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
					var newRect = p_rectProvider.ScreenRect;
					if( !Extensions.Equals( oldRect, newRect ) )
						OnScreenRectOrOffsetOrUIScaleChanged( null, null );
				}
			}
		}
		/// <summary>
		/// Optional offset, added to the padded rect in UI units before the pixel transform; null
		/// means no offset.
		/// </summary>
		public IValueProvider<Vector2D> OffsetProvider
		{
			get { return p_offsetProvider; }
			set
			{
				if( value == p_offsetProvider ) return;
				Vector2D? oldValue = null;
				if( p_offsetProvider != null && IsActive )
				{
					WeakEventHandler.Unsubscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>( OffsetProvider, "ValueChanged",
						new EventHandler<ValueChangedEventArgs<Vector2D>>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
					oldValue = p_offsetProvider.Value;
				}
				p_offsetProvider = value;
				// When the provider is set to null while active, the `else` branch still
				// recomputes the layout if an old offset existed, because that offset no longer
				// applies.
				if( p_offsetProvider != null && IsActive )
				{
					WeakEventHandler.Subscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>( OffsetProvider, "ValueChanged",
						new EventHandler<ValueChangedEventArgs<Vector2D>>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
					var newValue = p_offsetProvider.Value;
					if( !Extensions.Equals( oldValue, newValue ) )
						OnScreenRectOrOffsetOrUIScaleChanged( null, null );
				}
				else if( IsActive && oldValue != null )
					OnScreenRectOrOffsetOrUIScaleChanged( null, null );
			}
		}

		/// <summary>
		/// Text lives only inside `_textBuilder`. A change rebuilds geometry and invalidates both
		/// the desired sizes and the contents bounds, with `sizeChanged` left at its default of
		/// true.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public string Text
		{
			get { return _textBuilder.Text; }
			set
			{
				if( value != _textBuilder.Text )
				{
					var old = _textBuilder.Text;
					_textBuilder.Text = value;
					SetNeedsRefresh();
					InvalidateDesiredSizesAndContentsBounds();
					if( TextChanged != null )
						TextChanged( this, new ValueChangedEventArgs<string>( old, Text ) );
				}
			}
		}
		/// <summary>
		/// Setting a provider copies its current text into `Text` at once and then follows its
		/// "TextChanged" event through `OnProvidedTextChanged`. Setting null detaches but keeps the
		/// current text. Unlike the rect and offset providers, this subscription does not depend on
		/// `IsActive`.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public ITextProvider TextProvider
		{
			get { return p_textProvider; }
			set
			{
				if( value == p_textProvider ) return;
				if( p_textProvider != null )
					WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>( p_textProvider, "TextChanged",
						new EventHandler<ValueChangedEventArgs<string>>( OnProvidedTextChanged ), false );
				p_textProvider = value;
				if( p_textProvider != null )
				{
					WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>( p_textProvider, "TextChanged",
						new EventHandler<ValueChangedEventArgs<string>>( OnProvidedTextChanged ), false );
					Text = p_textProvider.Text;
				}
			}
		}
		/// <summary>
		/// When true, `OnRefresh` records no character rects, and every char and caret query below
		/// throws.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public bool XmlFormatting
		{
			get { return _textBuilder.XmlFormatting; }
			set
			{
				if( value == _textBuilder.XmlFormatting ) return;
				_textBuilder.XmlFormatting = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public DynamicFont Font
		{
			get { return _textBuilder.Font; }
			set
			{
				if( value == _textBuilder.Font ) return;
				_textBuilder.Font = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		/// <summary>
		/// Color changes only call `SetNeedsRefresh`; desired sizes and contents bounds are not
		/// invalidated. The same holds for `BackgroundColor` below.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public Color Color
		{
			get { return _textBuilder.Color; }
			set
			{
				if( value.Equals( _textBuilder.Color ) ) return;
				_textBuilder.Color = value;
				SetNeedsRefresh();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public Color BackgroundColor
		{
			get { return _textBuilder.BackgroundColor; }
			set
			{
				if( value.Equals( _textBuilder.BackgroundColor ) ) return;
				_textBuilder.BackgroundColor = value;
				SetNeedsRefresh();
			}
		}
		/// <summary>
		/// `Shader` and `ShaderConstants` are copied onto each `QuadListNode` that
		/// `AddQuadWithMaterial` creates, so changing either needs a full rebuild of the render
		/// node.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public Shader Shader
		{
			get { return p_shader; }
			set
			{
				if( value == p_shader ) return;
				p_shader = value;
				SetNeedsRefresh();
			}
		}
		public ShaderConstantCollection ShaderConstants
		{
			get { return p_shaderConstants; }
			set
			{
				if( value == p_shaderConstants ) return;
				p_shaderConstants = value;
				SetNeedsRefresh();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public int FontSize
		{
			get { return p_fontSize; }
			set
			{
				if( value == p_fontSize ) return;
				p_fontSize = value;
				_textBuilder.FontSize = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public FontStyle FontStyle
		{
			get { return _textBuilder.FontStyle; }
			set
			{
				if( value == _textBuilder.FontStyle ) return;
				_textBuilder.FontStyle = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public HAlignment HAlignment
		{
			get { return _textBuilder.HAlignment; }
			set
			{
				if( value == _textBuilder.HAlignment ) return;
				_textBuilder.HAlignment = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public VAlignment VAlignment
		{
			get { return _textBuilder.VAlignment; }
			set
			{
				if( value == _textBuilder.VAlignment ) return;
				_textBuilder.VAlignment = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public OversizeMode OversizeMode
		{
			get { return _textBuilder.OversizeMode; }
			set
			{
				if( value == _textBuilder.OversizeMode ) return;
				_textBuilder.OversizeMode = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		[Serialization.Serialize( Optional = true )]
		public CharacterMask CharacterMask
		{
			get { return _textBuilder.CharacterMask; }
			set
			{
				if( value == _textBuilder.CharacterMask ) return;
				_textBuilder.CharacterMask = value;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds();
			}
		}
		/// <summary>
		/// Padding is not passed to the builder directly. It is applied in
		/// `OnScreenRectOrOffsetOrUIScaleChanged`, which runs here only while active; when
		/// inactive, activation picks it up.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public Borders Padding
		{
			get { return p_padding; }
			set
			{
				if( value.Equals( p_padding ) ) return;
				p_padding = value;
				if( IsActive )
					OnScreenRectOrOffsetOrUIScaleChanged( null, null );
			}
		}
		/// <summary>
		/// When on, the render node is clipped to the provider's unpadded screen rect, which later
		/// rect changes overwrite with a rounded copy; when off, the clipper is removed.
		/// </summary>
		[Serialization.Serialize( Optional = true )]
		public bool Clip
		{
			get { return p_clip; }
			set
			{
				if( value == p_clip ) return;
				p_clip = value;
				if( p_clip ) _renderNode.Clipper = RectProvider.ScreenRect;
				else _renderNode.Clipper = null;
			}
		}

		/// <summary>
		/// Union, in UI units, of the pass-0 character rects from the latest build; `Rect.Zero`
		/// when there were none. Reading it forces a pending refresh and throws when inactive.
		/// </summary>
		public Rect Bounds
		{
			get
			{
				if( !IsActive )
					throw new InvalidOperationException( "Cannot retrieve the bounds of a WidgetTextRenderer that is not active." );
				OnRefresh();
				return _bounds;
			}
		}

		/// <summary>
		/// The builder starts with empty text and a zero rect, and both lazy caches are flagged
		/// stale so that the first query computes them.
		/// </summary>
		public WidgetTextRenderer( IRectProvider rectProvider )
		{
			_textBuilder = new TextBuilder( "", IntRect.Zero );
			_charRects = new List<Rect>();
			_needsRefreshDesiredSize = true;
			_needsRefreshContentsBounds = true;

			p_fontSize = 16;

			// The `RectProvider` setter would also reject null; checking here names the
			// constructor parameter in the exception.
			if( rectProvider == null ) throw new ArgumentNullException( "rectProvider" );
			RectProvider = rectProvider;
		}

		/// <summary>
		/// Every assignment goes through its property setter, so only values that differ trigger
		/// refreshes and events. The rect and offset providers of this instance are left as they
		/// are.
		/// </summary>
		public void CopySettingsFrom( WidgetTextRenderer other )
		{
			if( other == null ) throw new ArgumentNullException( "other" );
			base.CopySettingsFrom( other );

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

		/// <summary>
		/// Indexes the list rebuilt by the last refresh, whose count is `Text.Length` or
		/// `Text.Length + 1`; an index outside it makes the `List` indexer throw.
		/// </summary>
		public Rect GetCharRect( int index )
		{
			if( XmlFormatting )
				throw new InvalidOperationException( "Cannot get a character rect when XmlFormatting is true." );
			if( !IsActive )
				throw new InvalidOperationException( "Cannot retrieve a character rect when the WidgetTextRenderer that is not active." );
			OnRefresh();
			return _charRects[index];
		}
		/// <summary>
		/// Considers both edges of every character rect. Vertical distance decides first (0 when
		/// the cursor Y lies within the rect), then horizontal distance to that edge. Strict `&lt;`
		/// keeps the earlier candidate on ties. Example: cursor (12,5), char 0 spans X 0..10 and Y
		/// 0..20, char 1 spans X 10..20; char 0 left gives 12 and right gives 2; char 1 left gives
		/// 2, which is not smaller, so the result is char 0 Right. Returns null when there are no
		/// character rects.
		/// </summary>
		public CaretLocation? GetBestCaretLocation( Vector2D cursorLoc )
		{
			if( XmlFormatting )
				throw new InvalidOperationException( "Cannot get a caret location when XmlFormatting is true." );
			if( !IsActive )
				throw new InvalidOperationException( "Cannot retrieve a caret location when the WidgetTextRenderer that is not active." );
			OnRefresh();
			// Locate the closest position relative to the cursor.
			float minYDist = float.MaxValue;
			float minXDist = float.MaxValue;
			CaretLocation? ret = null;
			for( int i = 0; i < _charRects.Count; i++ )
			{
				var rect = _charRects[i];
				var yDist = GetYDist( rect, cursorLoc );

				// Check left position.
				var xDist1 = Mathx.Abs( rect.Left - cursorLoc.X );
				// The right edge is tested after the left with the same strict rule, so when both
				// edges of one character are equally close, the left edge wins.
				if( yDist < minYDist ||
				    ( yDist.Equals( minYDist ) && xDist1 < minXDist ) )
				{
					minYDist = yDist;
					minXDist = xDist1;
					ret = new CaretLocation( i, CaretLocation.CharSide.Left );
				}

				// Check right position.
				var xDist2 = Mathx.Abs( rect.Right - cursorLoc.X );
				if( yDist < minYDist ||
				    ( yDist.Equals( minYDist ) && xDist2 < minXDist ) )
				{
					minYDist = yDist;
					minXDist = xDist2;
					ret = new CaretLocation( i, CaretLocation.CharSide.Right );
				}
			}

			return ret;
		}
		/// <summary>
		/// Only characters whose bottom is at or above the caret's top qualify. The nearest such
		/// line wins, then the edge nearest the caret's X. Returns null when the caret is already
		/// on the top line.
		/// </summary>
		public CaretLocation? GetBestCaretLocationAbove( CaretLocation caretLoc )
		{
			if( XmlFormatting )
				throw new InvalidOperationException( "Cannot get a caret location when XmlFormatting is true." );
			if( !IsActive )
				throw new InvalidOperationException( "Cannot retrieve a caret location when the WidgetTextRenderer that is not active." );
			OnRefresh();
			var caretRect = GetCaretRect( caretLoc );

			// See which character is closest 1 line up. Break ties with left-right distance.
			var minYDist = float.MaxValue;
			var minXDist = float.MaxValue;
			CaretLocation? ret = null;
			for( int i = 0; i < _charRects.Count; i++ )
			{
				var rect = _charRects[i];
				// Characters on the caret's own line have a bottom below its top, so they give a
				// negative value and are skipped. Example: caret top 20 and a rect bottom 18 give
				// 2.
				var yDist = caretRect.Top - rect.Bottom;
				if( yDist < 0f )
					continue;

				// Check left position.
				var xDist1 = Mathx.Abs( rect.Left - caretRect.X );
				if( yDist < minYDist || ( yDist.Equals( minYDist ) && xDist1 < minXDist ) )
				{
					minYDist = yDist;
					minXDist = xDist1;
					ret = new CaretLocation( i, CaretLocation.CharSide.Left );
				}

				// Check right position.
				var xDist2 = Mathx.Abs( rect.Right - caretRect.X );
				if( yDist < minYDist || ( yDist.Equals( minYDist ) && xDist2 < minXDist ) )
				{
					minYDist = yDist;
					minXDist = xDist2;
					ret = new CaretLocation( i, CaretLocation.CharSide.Right );
				}
			}

			return ret;
		}
		/// <summary>
		/// Mirror of `GetBestCaretLocationAbove`: only characters whose top is at or below the
		/// caret's bottom qualify, and the result is null on the last line.
		/// </summary>
		public CaretLocation? GetBestCaretLocationBelow( CaretLocation caretLoc )
		{
			if( XmlFormatting )
				throw new InvalidOperationException( "Cannot get a caret location when XmlFormatting is true." );
			if( !IsActive )
				throw new InvalidOperationException( "Cannot retrieve a caret location when the WidgetTextRenderer that is not active." );
			OnRefresh();
			var caretRect = GetCaretRect( caretLoc );

			// See which character is closest 1 line down. Break ties with left-right distance.
			var minYDist = float.MaxValue;
			var minXDist = float.MaxValue;
			CaretLocation? ret = null;
			for( int i = 0; i < _charRects.Count; i++ )
			{
				var rect = _charRects[i];
				// Example: caret bottom 20 and a rect top 22 give 2; a rect on the same line has a
				// top above 20 and is skipped.
				var yDist = rect.Top - caretRect.Bottom;
				if( yDist < 0f )
					continue;

				// Check left position.
				var xDist1 = Mathx.Abs( rect.Left - caretRect.X );
				if( yDist < minYDist || ( yDist.Equals( minYDist ) && xDist1 < minXDist ) )
				{
					minYDist = yDist;
					minXDist = xDist1;
					ret = new CaretLocation( i, CaretLocation.CharSide.Left );
				}

				// Check right position.
				var xDist2 = Mathx.Abs( rect.Right - caretRect.X );
				if( yDist < minYDist || ( yDist.Equals( minYDist ) && xDist2 < minXDist ) )
				{
					minYDist = yDist;
					minXDist = xDist2;
					ret = new CaretLocation( i, CaretLocation.CharSide.Right );
				}
			}

			return ret;
		}
		/// <summary>
		/// Turns a caret location into a zero-width rect on one edge of its character, so the caret
		/// rect's X equals that edge. `GetCharRect` performs the pending refresh and the index
		/// check.
		/// </summary>
		public Rect GetCaretRect( CaretLocation caretLoc )
		{
			if( XmlFormatting )
				throw new InvalidOperationException( "Cannot get a caret rect when XmlFormatting is true." );
			if( !IsActive )
				throw new InvalidOperationException( "Cannot retrieve a caret location when the WidgetTextRenderer that is not active." );

			var charRect = GetCharRect( caretLoc.Index );
			// Left keeps the char rect's Left and zeroes its width; Right moves Left onto the char
			// rect's Right edge.
			switch( caretLoc.Side )
			{
				case CaretLocation.CharSide.Left:
					charRect.Width = 0f;
					break;
				case CaretLocation.CharSide.Right:
					charRect.Left = charRect.Right;
					break;
				// `CaretLocation.CharSide` values other than Left and Right are rejected.
				default: throw new NotSupportedException(
					String.Format( "Unknown CharSide '{0}'.", caretLoc.Side ) );
			}
			return charRect;
		}

		/// <summary>
		/// Writes the reflectively serialized properties, then each shader constant whose id and
		/// type the current `Shader` defines, under the name `GetConstantName` gives. Constants the
		/// shader does not define are not written, and nothing extra is written without both a
		/// shader and constants.
		/// </summary>
		void Serialization.Base.IBaseSerializable<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>.
			WriteTo( Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode dest, Serialization.ProgressTracker progressTracker )
		{
			s.ReflectiveWrite( dest, this, progressTracker );
			if( Shader != null && ShaderConstants != null )
			{
				foreach( var kvp in ShaderConstants )
				{
					var (id, type) = kvp.Key;
					var val = kvp.Value;
					if( Shader.DefinesConstant( id, type ) )
						s.WriteToPath( dest, id.GetConstantName( type ), val );
				}
			}
		}
		/// <summary>
		/// The reflective read runs first so that `Shader` is already set when its constant list is
		/// walked. Each constant present in the source is read as its system type and added to
		/// `ShaderConstants`.
		/// </summary>
		void Serialization.Base.IBaseContentDeserializable<Serialization.ObjectText.ObjectTextSerializer, ObjectText.IOTNode>.
			ReadContentFrom( Serialization.ObjectText.ObjectTextSerializer s, ObjectText.IOTNode source, Serialization.ProgressTracker progressTracker )
		{
			s.ReflectiveRead( source, this, false, progressTracker );

			if( Shader != null )
			{
				// Read shader constants.
				foreach( var constInfo in Shader.Constants )
				{
					if( source.ExistsAtPath( constInfo.Name, true ) )
					{
						var val = s.ReadFromPath( source, constInfo.Name, constInfo.SystemType );
						// The collection is created through the property setter, which also queues
						// a refresh.
						if( ShaderConstants == null )
							ShaderConstants = new ShaderConstantCollection();
						ShaderConstants.Add( constInfo.ID, constInfo.Type, val );
					}
				}
			}
		}

		/// <summary>
		/// The interface events are backed by private delegate fields that
		/// `InvalidateDesiredSizesAndContentsBounds` raises.
		/// </summary>
		event EventHandler<EventArgs> Gui.Components.AutoSizing.IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
		{
			add { this.e_desiredScreenWidthPotentiallyChanged += value; }
			remove { this.e_desiredScreenWidthPotentiallyChanged -= value; }
		}
		event EventHandler<EventArgs> Gui.Components.AutoSizing.IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
		{
			add { this.e_desiredScreenHeightPotentiallyChanged += value; }
			remove { this.e_desiredScreenHeightPotentiallyChanged -= value; }
		}
		/// <summary>
		/// Both dimensions come from one lazy computation in `RefreshDesiredSizes`; while inactive
		/// they read 0.
		/// </summary>
		float Gui.Components.AutoSizing.IDesiredSizeProvider.DesiredScreenWidth
		{
			get
			{
				RefreshDesiredSizes();
				return _desiredSize.X;
			}
		}
		float Gui.Components.AutoSizing.IDesiredSizeProvider.DesiredScreenHeight
		{
			get
			{
				RefreshDesiredSizes();
				return _desiredSize.Y;
			}
		}

		event EventHandler<EventArgs> IContentsBoundsProvider.ContentsBoundsPotentiallyChanged
		{
			add { this.e_contentsBoundsPotentiallyChanged += value; }
			remove { this.e_contentsBoundsPotentiallyChanged -= value; }
		}
		/// <summary>
		/// Computed lazily by `RefreshContentsBounds`; `Rect.Zero` while inactive or when no text
		/// geometry exists.
		/// </summary>
		Rect IContentsBoundsProvider.ContentsBounds
		{
			get
			{
				RefreshContentsBounds();
				return _contentsBounds;
			}
		}

		/// <summary>
		/// Subscribes to the rect provider and, if present, the offset provider.
		/// </summary>
		protected override void OnComponentActivated()
		{
			WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>( RectProvider, "ScreenRectChanged",
				new EventHandler<RectEventArgs>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
			if( OffsetProvider != null )
				WeakEventHandler.Subscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>( OffsetProvider, "ValueChanged",
					new EventHandler<ValueChangedEventArgs<Vector2D>>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
			// Changes made while inactive were not observed, so the layout rect and scale are
			// pushed to the builder once here.
			OnScreenRectOrOffsetOrUIScaleChanged( null, null );
		}

		/// <summary>
		/// Drops both subscriptions; the builder keeps its last rect until the next activation
		/// recomputes it.
		/// </summary>
		protected override void OnComponentDeactivated()
		{
			if( OffsetProvider != null )
				WeakEventHandler.Unsubscribe<IValueProvider<Vector2D>, ValueChangedEventArgs<Vector2D>>( OffsetProvider, "ValueChanged",
					new EventHandler<ValueChangedEventArgs<Vector2D>>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
			WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>( RectProvider, "ScreenRectChanged",
				new EventHandler<RectEventArgs>( OnScreenRectOrOffsetOrUIScaleChanged ), false );
		}

		/// <summary>
		/// The handler compares `Root.UIScale` with the builder's `FontScale`, so a scale change
		/// alone is enough to rebuild.
		/// </summary>
		protected internal override void OnUIScaleChanged( float newScale )
		{
			if( IsActive )
				OnScreenRectOrOffsetOrUIScaleChanged( null, null );
		}

		/// <summary>
		/// Returns 0 when `loc.Y` lies within the rect's vertical span, otherwise the distance to
		/// the nearer edge. Example: Top 10, Bottom 30; Y 5 gives 5, Y 40 gives 10, Y 20 gives 0.
		/// </summary>
		private static float GetYDist( Rect rect, Vector2D loc )
		{
			if( loc.Y < rect.Top ) return rect.Top - loc.Y;
			else if( loc.Y > rect.Bottom ) return loc.Y - rect.Bottom;
			else return 0f;
		}

		/// <summary>
		/// Shared handler for rect, offset, scale and padding changes; the `sender` and event args
		/// are ignored, so passing nulls is allowed.
		/// </summary>
		private void OnScreenRectOrOffsetOrUIScaleChanged( object sender, EventArgs e )
		{
			// This should be called after the widget's UIScale has updated.
			Debug.Assert( IsActive );

			// Update the text builder's bounds.
			var rect = RectProvider.ScreenRect;
			// The clipper uses the unpadded rect, rounded through `IntRect`, so padding never
			// clips the text.
			if( Clip )
				_renderNode.Clipper = (Rect)(IntRect)rect;
			rect = Padding.ShrinkRect( rect );
			// The offset is applied after padding and in UI units, before the pixel transform.
			if( OffsetProvider != null )
				rect.Location += OffsetProvider.Value;
			var pixelsRect = Root.TransformToPixels( rect );
			// Each component is rounded separately. Example: pixel X 10.4, Y 3.6, W 99.7, H 20.2
			// becomes 10, 4, 100, 20.
			var newIntRect = new IntRect(
				(int)Mathx.Round( pixelsRect.X ),
				(int)Mathx.Round( pixelsRect.Y ),
				(int)Mathx.Round( pixelsRect.Width ),
				(int)Mathx.Round( pixelsRect.Height ) );

			// Update text if bounds or scale has changed.
			if( newIntRect != _textBuilder.Rect || !Root.UIScale.Equals( _textBuilder.FontScale ) )
			{
				// Captured before the builder rect is overwritten. A pure move, or a scale change
				// at the same pixel size, invalidates only the contents bounds and keeps the
				// cached desired size.
				var sizeChanged = newIntRect.Size != _textBuilder.Rect.Size;
				_textBuilder.Rect = newIntRect;
				_textBuilder.FontScale = Root.UIScale;
				SetNeedsRefresh();
				InvalidateDesiredSizesAndContentsBounds(sizeChanged);
			}
		}

		/// <summary>
		/// The flag makes sure only one pre-draw callback is queued per dirty period; `OnRefresh`
		/// clears it.
		/// </summary>
		private void SetNeedsRefresh()
		{
			if( !_needsRefresh )
			{
				_needsRefresh = true;
				AddOneTimePreGuiDrawCallback( OnRefresh, true, 600 );
			}
		}
		/// <summary>
		/// Contents bounds are always invalidated. Desired sizes and their two events only change
		/// when `sizeChanged` is true. All listeners are called synchronously, before this method
		/// returns.
		/// </summary>
		private void InvalidateDesiredSizesAndContentsBounds( bool sizeChanged = true )
		{
			_needsRefreshContentsBounds = true;
			if( sizeChanged )
			{
				_needsRefreshDesiredSize = true;
				if( e_desiredScreenWidthPotentiallyChanged != null )
					e_desiredScreenWidthPotentiallyChanged( this, EventArgs.Empty );
				if( e_desiredScreenHeightPotentiallyChanged != null )
					e_desiredScreenHeightPotentiallyChanged( this, EventArgs.Empty );
			}
			if( e_contentsBoundsPotentiallyChanged != null )
				e_contentsBoundsPotentiallyChanged( this, EventArgs.Empty );
		}
		/// <summary>
		/// While inactive, the size is set to zero but the stale flag is kept, so the first query
		/// after activation computes the real value.
		/// </summary>
		private void RefreshDesiredSizes()
		{
			if( !_needsRefreshDesiredSize )
				return;
			if( !IsActive )
			{
				_desiredSize = Vector2D.Zero;
				return;
			}

			// If wrapping, use the max width rather than the content width.
			var currentBuilderRect = _textBuilder.Rect;
			// For any mode other than `FitContent`, the builder width is temporarily set to the
			// widget's maximum auto width minus horizontal padding, in pixels. Wrapped text is
			// therefore measured at the widest allowed width, not the current one.
			if( Widget.AutoSize.AutoWidthMode != Gui.Components.AutoSizing.AutoSizeMode.FitContent )
			{
				var newRect = currentBuilderRect;
				newRect.Width = (int)Mathx.Round( Root.TransformToPixels(
					Widget.AutoSize.MaxWidth - Padding.Left - Padding.Right ) );
				_textBuilder.Rect = newRect;
			}

			// Build text and compute a union of all character rects.
			var charOverallRect = Rect.Zero;
			var textGeometry = _textBuilder.BuildTextGeometry();
			foreach( var geom in textGeometry )
			{
				if( charOverallRect == Rect.Zero )
					charOverallRect = geom.Position;
				else
					charOverallRect = Rect.BoundRects( charOverallRect, geom.Position );
			}
			charOverallRect = Root.TransformToUI( charOverallRect );

			// Restore builder rect since it may have been mutated for the text building.
			_textBuilder.Rect = currentBuilderRect;

			// Take the maximum character rect dimensions to be the desired size.
			_desiredSize.X = charOverallRect.Width + Padding.Left + Padding.Right;
			// The union's size is converted to UI units and padding is added on both axes.
			// Example: 80x20 glyph union with padding 4 on every side gives 88x28.
			_desiredSize.Y = charOverallRect.Height + Padding.Top + Padding.Bottom;

			_needsRefreshDesiredSize = false;
		}
		/// <summary>
		/// Builds at the origin so the result is relative to the layout rect's top-left, not to its
		/// screen position. Example: a builder rect at (200,50) of size 100x20 is built at (0,0)
		/// with the same size.
		/// </summary>
		private void RefreshContentsBounds()
		{
			// As with desired sizes, an inactive component reports zero but stays flagged stale.
			if( !_needsRefreshContentsBounds )
				return;
			if( !IsActive )
			{
				_contentsBounds = Rect.Zero;
				return;
			}

			// Shift builder rect to top-left.
			var oldBuilderRect = _textBuilder.Rect;
			var newBuilderRect = oldBuilderRect;
			newBuilderRect.X = 0;
			newBuilderRect.Y = 0;
			_textBuilder.Rect = newBuilderRect;

			// Build text and compute a union of all char rects.
			var charOverallRect = Rect.Zero;
			var textGeometry = _textBuilder.BuildTextGeometry();
			foreach( var geom in textGeometry )
			{
				if( charOverallRect == Rect.Zero )
					charOverallRect = geom.Position;
				else
					charOverallRect = Rect.BoundRects( charOverallRect, geom.Position );
			}
			charOverallRect = Root.TransformToUI( charOverallRect );

			// Restore builder rect since it was mutated for the text building.
			_textBuilder.Rect = oldBuilderRect;

			// Include padding in content bounds.
			if( charOverallRect != Rect.Zero )
			{
				// Padding is added only when there is content, so empty text reports `Rect.Zero`;
				// it widens the size without shifting the location.
				charOverallRect.Width += Padding.Left + Padding.Right;
				charOverallRect.Height += Padding.Top + Padding.Bottom;
			}

			_contentsBounds = charOverallRect;
			_needsRefreshContentsBounds = false;
		}

		/// <summary>
		/// Does nothing unless `SetNeedsRefresh` flagged it. Otherwise it rebuilds the render node,
		/// the character rects and the bounds from a fresh build, whether it runs from the queued
		/// callback or from a query.
		/// </summary>
		private void OnRefresh()
		{
			if( !_needsRefresh ) return;

			_renderNode.Clear();
			_charRects.Clear();

			var oldBounds = _bounds;
			_bounds = Rect.Zero;

			// Pooled scratch list, released by `using`; it tracks the draw calls of this rebuild
			// only, so batching never spans two refreshes.
			using( var drawCalls = TempList<DrawCall>.Alloc() )
			{
				foreach( var geom in _textBuilder.BuildTextGeometry() )
				{
					var geom2 = geom; // Can't edit enumerator objects (foreach vars can be considered readonly, basically).

					// Add quad to render node.
					if( geom2.Quad != null )
					{
						// Geometry without a quad draws nothing but can still count as a character
						// below.
						var quad = Root.TransformToUI( geom2.Quad.Value );
						AddQuadWithMaterial( quad, geom2.Material, drawCalls, _renderNode );
					}

					// Add char rectangle and update bounds if necessary.
					if( geom2.Pass == 0 )
					{
						// Only pass-0 entries count as characters, so each one adds a single rect
						// and bounds entry however many quads it draws. Rects are recorded in
						// build order, which gives caret indices their meaning.
						var rect = Root.TransformToUI( geom2.Position );
						if( !XmlFormatting )
							_charRects.Add( rect );

						if( _bounds == Rect.Zero )
							_bounds = rect;
						else
							_bounds = Rect.BoundRects( _bounds, rect );
					}
				}

				// See new char rects. Should equal the number of chars normally, but I think it may
				// be off by one character when the last char is a line-wrapping space or a space preceded by a line-wrapping space.
				// It also can be off by one when the text doesn't end with a space and there are one or more newlines before the end.
				// I'm pretty sure those are the only cases that cause off-by-one-ness.
				if( !XmlFormatting )
					Debug.Assert( _charRects.Count == Text.Length ||
					              ( _charRects.Count == Text.Length + 1 &&
					                ( Text == "" || Text.EndsWith( "\n" ) || Text.EndsWith( " " ) ) ) );
			}

			// Cleared before the events are raised, so handlers that read `Bounds` or char rects
			// do not rebuild again.
			_needsRefresh = false;

			if( TextGeometryChanged != null )
				TextGeometryChanged( this, EventArgs.Empty );
			if( !oldBounds.Equals( _bounds ) && BoundsChanged != null )
				BoundsChanged( this, new RectEventArgs( _bounds, oldBounds ) );
		}
		/// <summary>
		/// Consecutive quads with the same material are batched into the last `QuadListNode`; a
		/// different material starts a new node even if an earlier node used it. Example: materials
		/// A, A, B, A give three nodes.
		/// </summary>
		private void AddQuadWithMaterial( Quad quad, IMaterial material, List<DrawCall> drawCalls,
			InternalNode renderNode )
		{
			// Get the current draw call, or make a new one if the material is new.
			DrawCall drawCall = default( DrawCall );
			bool makeNewDrawCall;
			// With no draw call yet, the first quad always starts a node.
			if( drawCalls.Count == 0 )
				makeNewDrawCall = true;
			else
			{
				drawCall = drawCalls[drawCalls.Count - 1];
				makeNewDrawCall = ( drawCall.Material != material );
			}
			if( makeNewDrawCall )
			{
				var quadListNode = new QuadListNode( material );
				quadListNode.Shader = Shader;
				quadListNode.ShaderConstants = ShaderConstants;
				renderNode.Add( quadListNode );
				drawCall = new DrawCall( material, quadListNode );
				drawCalls.Add( drawCall );
			}

			// Add quad to quad list.
			drawCall.Node.Add( quad );
		}
		/// <summary>
		/// Goes through the `Text` setter, so a value equal to the current text is ignored and no
		/// `TextChanged` is raised.
		/// </summary>
		private void OnProvidedTextChanged( object sender, ValueChangedEventArgs<string> e )
		{
			Text = e.NewValue;
		}

		private partial struct DrawCall
		{
			/// <summary>
			/// Pairs a material with the node that collects its quads during one `OnRefresh`.
			/// </summary>
			public DrawCall( IMaterial mat, QuadListNode node )
			{
				this.Material = mat;
				this.Node = node;
			}
		}
	}
}
