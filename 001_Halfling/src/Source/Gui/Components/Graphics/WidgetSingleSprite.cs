/*
 * Draws one GuiSprite centered in a container rect taken from an IRectProvider, sized from
 * DesiredSize according to a SpriteScaleMode and optionally clipped to the container. A change to
 * the container rect, desired size, scale mode or clipping only marks the layout dirty.
 * SetNeedsRefresh then queues a single pre-draw callback, and OnRefresh writes the computed rect
 * into a private SimpleRectProvider that the GuiSprite draws from. The component also exposes that
 * computed rect as its own IRectProvider and its desired size as an IDesiredSizeProvider, so other
 * components can lay out against the drawn sprite.
 */
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// A component that shows a single GUI sprite whose screen rectangle is determined by the IRectProvider.
	/// The actual size of the sprite is determined by the SpriteScaleMode.
	/// This class also implements ISprite.
	/// </summary>
	/// <remarks>
	/// If <see cref="Clipped"/> is true, the render node is clipped to the screen rect of the <see cref="RectProvider"/>.
	/// </remarks>
	[SerializeContent(Explicit = true)]
	public partial class WidgetSingleSprite : WidgetComponent, ISprite, IGenericContentDeserializable, IRectProvider, IDesiredSizeProvider
	{
		public IRectProvider RectProvider
		{
			get => p_rectProvider;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (value != p_rectProvider)
				{
					Rect? oldRect = null;
					// The subscription is made whether or not the component is active; the old
					// provider's handler is removed before the switch.
					if (p_rectProvider != null)
					{
						p_rectProvider.ScreenRectChanged -= _onScreenRectChanged;
						_onScreenRectChanged = null;
						oldRect = p_rectProvider.ScreenRect;
					}
					p_rectProvider = value;
					// Keeping the wrapper in a field lets the next provider swap remove this exact
					// delegate; the lambda lets WeakEventHandler detach it on its own.
					_onScreenRectChanged = WeakEventHandler<RectEventArgs>.Create(OnScreenRectChanged,
						e => p_rectProvider.ScreenRectChanged -= e);
					p_rectProvider.ScreenRectChanged += _onScreenRectChanged;
					Rect newRect = p_rectProvider.ScreenRect;
					// A new provider with the same rect causes no refresh; in the constructor
					// oldRect is null, so the comparison is true and the first provider triggers
					// one.
					if (oldRect != newRect)
						this.OnScreenRectChanged(p_rectProvider, new RectEventArgs(newRect, oldRect));
				}
			}
		}

		/// <summary>
		/// ISprite's size is the desired size, not the scaled on-screen size; RenderedRect gives
		/// the latter.
		/// </summary>
		Vector2D ISprite.Size => this.DesiredSize;

		[Serialize(Optional = true)]
		public Vector2D DesiredSize
		{
			get
			{
				return new Vector2D(_desiredSize.DesiredScreenWidth, _desiredSize.DesiredScreenHeight);
			}
			set
			{
				// float.Equals is used, so a NaN that matches a stored NaN counts as unchanged and
				// queues no refresh.
				if (!value.X.Equals(_desiredSize.DesiredScreenWidth) || !value.Y.Equals(_desiredSize.DesiredScreenHeight))
				{
					_desiredSize.DesiredScreenWidth = value.X;
					_desiredSize.DesiredScreenHeight = value.Y;
					this.SetNeedsRefresh();
				}
			}
		}

		[Serialize(Optional = true)]
		public SpriteScaleMode ScaleMode
		{
			get => p_scaleMode;
			set
			{
				if (value != p_scaleMode)
				{
					p_scaleMode = value;
					this.SetNeedsRefresh();
				}
			}
		}

		[Serialize(Optional = true)]
		public bool Clipped
		{
			get => p_clipped;
			set
			{
				if (value != p_clipped)
				{
					p_clipped = value;
					this.SetNeedsRefresh();
				}
			}
		}

		public Shader Shader
		{
			get => _sprite.Shader;
			set => _sprite.Shader = value;
		}

		public ShaderConstantCollection ShaderConstants
		{
			get => _sprite.ShaderConstants;
			set => _sprite.ShaderConstants = value;
		}

		public Texture Texture
		{
			get => _sprite.Texture;
			set => _sprite.Texture = value;
		}

		public Color Color
		{
			get => _sprite.Color;
			set => _sprite.Color = value;
		}

		public TargetBlendMode TargetBlendMode
		{
			get => _sprite.TargetBlendMode;
			set => _sprite.TargetBlendMode = value;
		}

		public Color VertexColor
		{
			get => _sprite.VertexColor;
			set => _sprite.VertexColor = value;
		}

		public Rect UVRect
		{
			get => _sprite.UVRect;
			set => _sprite.UVRect = value;
		}

		/// <summary>
		/// Returns the on-screen rectangle determined by <see cref="RectProvider"/> and <see cref="DesiredSize"/>,
		/// taking into account the <see cref="ScaleMode"/>.
		/// </summary>
		public Rect RenderedRect
		{
			get
			{
				// Forces a pending refresh now so the rect is current even before the pre-draw
				// pass; the queued callback later finds the flag cleared and does nothing.
				this.OnRefresh();
				return _spriteRectProvider.ScreenRect;
			}
		}

		/// <summary>
		/// Creates a WidgetSingleSprite.
		/// </summary>
		public WidgetSingleSprite(IRectProvider rectProvider)
		{
			// The default mode here is StretchNoAspect, whereas AttachNew defaults to None.
			p_scaleMode = SpriteScaleMode.StretchNoAspect;
			if (rectProvider == null)
				throw new ArgumentNullException(nameof(rectProvider));
			// The sprite draws from this private provider, which holds Rect.Zero until the first
			// refresh.
			_spriteRectProvider = new SimpleRectProvider(screenRect: Rect.Zero, changedEventsSendTo: this);
			_desiredSize = new SimpleDesiredSizeProvider(0f, 0f, this);
			_sprite = new GuiSprite(_spriteRectProvider);
			_renderNode.Add(_sprite.LeafNode);
			// RectProvider is assigned only after the sprite and size providers exist, because its
			// setter can call SetNeedsRefresh immediately.
			this.RectProvider = rectProvider;
			// Makes sure a refresh is queued even if the setter skipped it; the flag stops a
			// second callback from being queued.
			this.SetNeedsRefresh();
		}

		/// <summary>
		/// Creates a WidgetSingleSprite and copies over settings from the specified ISprite.
		/// </summary>
		public WidgetSingleSprite(IRectProvider rectProvider, ISprite sprite)
			: this(rectProvider)
		{
			this.CopySpriteFrom(sprite);
		}

		private void OnScreenRectChanged(object sender, RectEventArgs e)
		{
			this.SetNeedsRefresh();
		}

		private void SetNeedsRefresh()
		{
			// The flag merges any number of changes between draws into one queued OnRefresh.
			if (!_needsRefreshRect)
			{
				_needsRefreshRect = true;
				this.AddOneTimePreGuiDrawCallback(OnRefresh, true, 600);
			}
		}

		private void OnRefresh()
		{
			if (!_needsRefreshRect)
				return;
			Rect containerRect = this.RectProvider.ScreenRect;
			Vector2D actualSize = GetActualSize(this.DesiredSize, containerRect.Size, this.ScaleMode);
			// Example: a container at (0,0) of size 100×100 with an actual size of 50×50 places
			// the sprite from (25,25) to (75,75).
			_spriteRectProvider.ScreenRect = Rect.CenteredOn(containerRect.Center, actualSize);
			// Clipping to the container cuts off the overflow that None or FillMaintainAspect can
			// produce.
			_renderNode.Clipper = (this.Clipped ? containerRect : (Rect?)null);
			_needsRefreshRect = false;
		}

		/// <summary>
		/// Applies all settings from the specified WidgetSingleSprite into this one.
		/// </summary>
		public void CopySettingsFrom(WidgetSingleSprite other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			base.CopySettingsFrom(other);
			// The cast selects the ISprite overload, which also copies the other's DesiredSize
			// through ISprite.Size.
			this.CopySpriteFrom((ISprite)other);
			this.ScaleMode = other.ScaleMode;
			this.Clipped = other.Clipped;
		}

		/// <summary>
		/// Copies the material properties of the specified object onto the sprite.
		/// </summary>
		public void CopySpriteFrom(IMaterial material)
		{
			_sprite.CopyFrom(material);
		}

		/// <summary>
		/// Copies the properties of the specified sprite onto the sprite, and sets the DesiredSize to the size of the sprite.
		/// </summary>
		public void CopySpriteFrom(ISprite sprite)
		{
			_sprite.CopyFrom(sprite);
			// A null sprite resets DesiredSize to zero.
			this.DesiredSize = (sprite == null ? Vector2D.Zero : sprite.Size);
		}

		void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
		{
			// Serialized properties are read first, so a DesiredSize stored in the content wins
			// over the texture-derived value below.
			reader.ReflectiveRead(this, includeNonPrimary: false, progressTracker: null);
			// With no stored DesiredSize, the size becomes the texture's actual size times the UV
			// rect size; for example, a 256×128 texture with a 1×1 UV size gives 256×128.
			if (this.Texture != null && !reader.HasValueAt(nameof(DesiredSize)))
				this.DesiredSize = (Vector2D)this.Texture.ActualSize * this.UVRect.Size;
		}

		/// <summary>
		/// Creates a new WidgetSingleSprite with the specified settings and attaches it to the specified Widget.
		/// </summary>
		public static WidgetSingleSprite AttachNew(Widget attachTo, ISprite copySpriteFrom, SpriteScaleMode scaleMode = SpriteScaleMode.None, bool clipped = false, IRectProvider rectProvider = null)
		{
			// A null rectProvider makes the target widget itself the container. The initializer
			// and CopySpriteFrom run after the constructor, and each change only re-marks the
			// refresh that is already pending.
			var component = new WidgetSingleSprite(rectProvider ?? attachTo)
			{
				ScaleMode = scaleMode,
				Clipped = clipped
			};
			component.CopySpriteFrom(copySpriteFrom);
			attachTo.Components.Add(component);
			return component;
		}

		/// <summary>
		/// Inherited from IRectProvider.
		/// </summary>
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectChanged
		{
			// These forward to the internal sprite rect provider, so listeners see the computed
			// sprite rect rather than the container rect.
			add { _spriteRectProvider.ScreenRectChanged += value; }
			remove { _spriteRectProvider.ScreenRectChanged -= value; }
		}
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectLocationChanged
		{
			add { _spriteRectProvider.ScreenRectLocationChanged += value; }
			remove { _spriteRectProvider.ScreenRectLocationChanged -= value; }
		}
		event EventHandler<RectEventArgs> IRectProvider.ScreenRectSizeChanged
		{
			add { _spriteRectProvider.ScreenRectSizeChanged += value; }
			remove { _spriteRectProvider.ScreenRectSizeChanged -= value; }
		}
		Rect IRectProvider.ScreenRect => _spriteRectProvider.ScreenRect;

		/// <summary>
		/// Inherited from IDesiredSizeProvider.
		/// </summary>
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenWidthPotentiallyChanged
		{
			// Desired-size notifications come from the SimpleDesiredSizeProvider that the
			// DesiredSize setter writes into.
			add { _desiredSize.DesiredScreenWidthPotentiallyChanged += value; }
			remove { _desiredSize.DesiredScreenWidthPotentiallyChanged -= value; }
		}
		event EventHandler<EventArgs> IDesiredSizeProvider.DesiredScreenHeightPotentiallyChanged
		{
			add { _desiredSize.DesiredScreenHeightPotentiallyChanged += value; }
			remove { _desiredSize.DesiredScreenHeightPotentiallyChanged -= value; }
		}
		float IDesiredSizeProvider.DesiredScreenWidth => _desiredSize.DesiredScreenWidth;
		float IDesiredSizeProvider.DesiredScreenHeight => _desiredSize.DesiredScreenHeight;

		private static Vector2D GetActualSize(Vector2D desiredSize, Vector2D containerSize, SpriteScaleMode scaleMode)
		{
			// None keeps the desired size even if it overflows the container, while
			// StretchNoAspect ignores the desired size and matches the container exactly.
			switch (scaleMode)
			{
				case SpriteScaleMode.None:
					return desiredSize;
				case SpriteScaleMode.StretchNoAspect:
					return containerSize;
				case SpriteScaleMode.FitMaintainAspect:
					// Example: desired 200×100 (aspect 2) in a 100×100 container (aspect 1); since
					// 2 > 1 the width is the limit, giving 100×50, which fits inside.
					float desiredAspect = (desiredSize.X / desiredSize.Y);
					float containerAspect = (containerSize.X / containerSize.Y);
					if (desiredAspect > containerAspect)
						return new Vector2D(containerSize.X, (containerSize.X / desiredAspect));
					else
						return new Vector2D((containerSize.Y * desiredAspect), containerSize.Y);
				case SpriteScaleMode.FillMaintainAspect:
					// The same input here gives 200×100: the height is matched, so the sprite
					// covers the container and overflows it horizontally.
					desiredAspect = (desiredSize.X / desiredSize.Y);
					containerAspect = (containerSize.X / containerSize.Y);
					if (desiredAspect > containerAspect)
						return new Vector2D((containerSize.Y * desiredAspect), containerSize.Y);
					else
						return new Vector2D(containerSize.X, (containerSize.X / desiredAspect));
				default:
					// Any other enum value throws when the refresh runs.
					throw new InvalidOperationException(string.Format("SpriteScaleMode '{0}' is not supported.", scaleMode));
			}
		}
	}
}
