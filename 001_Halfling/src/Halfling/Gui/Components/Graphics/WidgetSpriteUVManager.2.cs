using System;
using Halfling.Gui.Components.Rects;
using Halfling.Geometry;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Graphics
{
	/// <summary>
	/// Provides a UV manager for widget sprites. Determines an appropriate UV
	/// rectangle in Spritesheet or shader space for the stored sprite, given the
	/// screen space origin and size of the sprite and the parent's sprite. The
	/// manager is given two rects along with their screen space dimensions. The
	/// given sprite rect has its own origin and dimensions indicating where the
	/// sprite is in screen space and how big the sprite is in screen units. The
	/// outer rect determines the bounds of the sprite in screen space and also
	/// its dimensions in screen space units. The manager then uses all of this
	/// information along with the user-provided display mode and description
	/// of how this UV rect is represented to determine an appropriate sprite
	/// display in the Spritehseet or in the shader. The sprite manager is
	/// guaranteed to update the sprite's UV rect whenever any parameter
	/// changes.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public class WidgetSpriteUVManager
	{
		/// <summary>
		/// Determines whether or not this manager considers screen space
		/// changes to the provided rect providers. If set to true, the manager
		/// will recalculate the UV rect of the sprite whenever any screen space
		/// properties of the sprite rect provider or the outer rect provider is
		/// changed. Can be used to improve performance when the rect providers
		/// are known to be constant. Default value is true.
		/// </summary>
		[Serialize(Optional = true)]
		public bool Enabled
		{
			get { return p_enabled; }
			set
			{
				if (value != p_enabled)
				{
					p_enabled = value;
					if (Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// References the rect providers describing the location and dimensions
		/// of the sprite to be displayed. The rect provider should be provided
		/// for this property upon the method's construction. If Enabled is true,
		/// then this object will perform some work in the constructor (including
		/// a call to RefreshUVs). If either the SpriteRect or OuterRect rect
		/// providers are changed for this WidgetSpriteUVManager, this action
		/// will cause it to recalculate the rect according to the most current
		/// configuration. The given IRectProvider cannot be null. By convention,
		/// the sprite rect provider is the one that styles provide to widgets to
		/// describe the position and dimensions of the sprite everywhere on its
		/// host. The outer rect provider is provided by the associated widget and
		/// describes the outer dimensions of the sprite, which the WidgetSpriteUV
		/// Manager will use to determine how much of the sprite to use given the
		/// lattermost.
		/// </summary>
		public IRectProvider SpriteRectProvider
		{
			get { return p_spriteRectProvider; }
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (!ReferenceEquals(value, p_spriteRectProvider))
				{
					if (p_spriteRectProvider != null)
					{
						p_spriteRectProvider.ScreenRectChanged -= _onSpriteRectChanged;
						_onSpriteRectChanged = null;
					}
					p_spriteRectProvider = value;
					if (p_spriteRectProvider != null)
					{
						_onSpriteRectChanged = WeakEventHandler<RectEventArgs>.Create(
							OnSpriteOrOuterRectChanged,
							e => p_spriteRectProvider.ScreenRectChanged -= e
						);
						p_spriteRectProvider.ScreenRectChanged += _onSpriteRectChanged;
					}
					if (Enabled && Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// References the rect providers describing the location and dimensions
		/// of the sprite to be displayed. The rect provider should be provided
		/// for this property upon the method's construction. If Enabled is true,
		/// then this object will perform some work in the constructor (including
		/// a call to RefreshUVs). If either the SpriteRect or OuterRect rect
		/// providers are changed for this WidgetSpriteUVManager, this action
		/// will cause it to recalculate the rect according to the most current
		/// configuration. The given IRectProvider cannot be null. By convention,
		/// the sprite rect provider is the one that styles provide to widgets to
		/// describe the position and dimensions of the sprite everywhere on its
		/// host. The outer rect provider is provided by the associated widget and
		/// describes the outer dimensions of the sprite, which the WidgetSpriteUV
		/// Manager will use to determine how much of the sprite to use given the
		/// lattermost.
		/// </summary>
		public IRectProvider OuterRectProvider
		{
			get { return p_outerRectProvider; }
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));
				if (!ReferenceEquals(value, p_outerRectProvider))
				{
					if (p_outerRectProvider != null)
					{
						p_outerRectProvider.ScreenRectChanged -= _onOuterRectChanged;
						_onOuterRectChanged = null;
					}
					p_outerRectProvider = value;
					if (p_outerRectProvider != null)
					{
						_onOuterRectChanged = WeakEventHandler<RectEventArgs>.Create(
							OnSpriteOrOuterRectChanged,
							e => p_outerRectProvider.ScreenRectChanged -= e
						);
						p_outerRectProvider.ScreenRectChanged += _onOuterRectChanged;
					}
					if (Enabled && Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// References the sprite being managed here. Its UVRect property is
		/// changed whenever another property here changes and the Enabled
		/// property is true along with Sprite not being null. Sprite can be set
		/// to null, but its UVRect property is only changed if Sprite is not
		/// null and the Enabled property is true.
		/// </summary>
		public IWidgetSprite Sprite
		{
			get { return p_sprite; }
			set
			{
				if (!ReferenceEquals(value, p_sprite))
				{
					p_sprite = value;
					if (Enabled && Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// Describes the UV rect for the sprite. By convention, the sprite
		/// for any manager contains this rect which describes a UV rect that
		/// presents the entire sprite in the spritesheet or shader. The UV
		/// rect that this manager provides is based on this rect only along
		/// the local X and Y axes. By default this property is set to
		/// (0.0f, 0.0f, 1.0f, 1.0f).
		/// </summary>
		[Serialize(Optional = true)]
		public Rect BaseUVRect
		{
			get { return p_baseUVRect; }
			set
			{
				if (!value.Equals(p_baseUVRect))
				{
					p_baseUVRect = value;
					if (Enabled && Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// Controls how this manager determines the bounds of the UV rect in the
		/// X axis. There are a few options. The property can be assigned a value
		/// of SpriteUVMode.Stretch which will simply bind the sprite to the
		/// current width of the outer rect. The property can be assigned a value
		/// of SpriteUVMode.Crop which will crop the sprite by X values if the
		/// outer rect is larger than the sprite, or it will simply use the UV rect
		/// of the sprite as-is if the rect providers are exactly the same. If the
		/// outer rect is larger than the sprite rect, cropping might cut off a
		/// portion of the sprite. Finally, the property can be assigned a value of
		/// SpriteUVMode.Repeat which will repeat the textureof the sprite for
		/// the outer rect's width along the X axis. The width of the sprite
		/// determines how the texture repeats compared to the outer rect's width.
		/// By default this property is set to SpriteUVMode.Stretch.
		/// </summary>
		[Serialize(Optional = true)]
		public SpriteUVMode UMode
		{
			get { return p_uMode; }
			set
			{
				if (value != p_uMode)
				{
					p_uMode = value;
					if (Enabled && Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// Controls how this manager determines the bounds of the UV rect in the
		/// Y axis. There are a few options. The property can be assigned a value
		/// of SpriteUVMode.Stretch which will simply bind the sprite to the
		/// current height of the outer rect. The property can be assigned a value
		/// of SpriteUVMode.Crop which will crop the sprite by Y values if the
		/// outer rect is larger than the sprite, or it will simply use the UV rect
		/// of the sprite as-is if the rect providers are exactly the same. If the
		/// outer rect is larger than the sprite rect, cropping might cut off a
		/// portion of the sprite. Finally, the property can be assigned a value of
		/// SpriteUVMode.Repeat which will repeat the textureof the sprite for
		/// the outer rect's height along the Y axis. The height of the sprite
		/// determines how the texture repeats compared to the outer rect's height.
		/// By default this property is set to SpriteUVMode.Stretch.
		/// </summary>
		[Serialize(Optional = true)]
		public SpriteUVMode VMode
		{
			get { return p_vMode; }
			set
			{
				if (value != p_vMode)
				{
					p_vMode = value;
					if (Enabled && Sprite != null)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// Controls how many pixels must occur in the outer rect's width before
		/// the sprite repeats. For example, a value of 32.0f in this property
		/// with a rendered width of 128 would repeat the texture of the sprite 4
		/// times. A value of 64.0f with a width of 128 yields only two repeats.
		/// This property must be set whenever the UMode is set to
		/// SpriteUVMode.Repeat. If the UMode is not in Repeat mode, this property
		/// has no effect. This property must not be set to 0. By default, this
		/// property is 32.0f. Setting this property fires RefreshUVs.
		/// </summary>
		[Serialize(Optional = true)]
		public float RepeatWidth
		{
			get { return p_repeatWidth; }
			set
			{
				if (!value.Equals(p_repeatWidth))
				{
					p_repeatWidth = value;
					if (Enabled && Sprite != null && UMode == SpriteUVMode.Repeat)
						RefreshUVs();
				}
			}
		}
		/// <summary>
		/// Controls how many pixels must occur in the outer rect's height before
		/// the sprite repeats. For example, a value of 32.0f in this property
		/// with a rendered height of 128 would repeat the texture of the sprite 4
		/// times. A value of 64.0f with a height of 128 yields only two repeats.
		/// This property must be set whenever the VMode is set to
		/// SpriteUVMode.Repeat. If the VMode is not in Repeat mode, this property
		/// has no effect. This property must not be set to 0. By default, this
		/// property is 32.0f.
		/// </summary>
		[Serialize(Optional = true)]
		public float RepeatHeight
		{
			get { return p_repeatHeight; }
			set
			{
				if (!value.Equals(p_repeatHeight))
				{
					p_repeatHeight = value;
					if (Enabled && Sprite != null && VMode == SpriteUVMode.Repeat)
						RefreshUVs();
				}
			}
		}

		public WidgetSpriteUVManager(IRectProvider spriteRectProvider, IRectProvider outerRectProvider, IWidgetSprite sprite, bool enabled = true)
		{
			if (spriteRectProvider == null) throw new ArgumentNullException(nameof(spriteRectProvider));
			if (outerRectProvider == null) throw new ArgumentNullException(nameof(outerRectProvider));
			SpriteRectProvider = spriteRectProvider;
			OuterRectProvider = outerRectProvider;
			Sprite = sprite;
			Enabled = enabled;
		}

		/// <summary>
		/// Copies parameters of the given WidgetSpriteUVManager to this manager. Provided
		/// manager cannot be null. Note that this manager's SpriteRectProvider and
		/// OuterRectProvider cannot be null, but may have constant rect values if necessary.
		/// </summary>
		public void CopySettingsFrom(WidgetSpriteUVManager other)
		{
			if (other == null) throw new ArgumentNullException(nameof(other));
			Enabled = other.Enabled;
			BaseUVRect = other.BaseUVRect;
			UMode = other.UMode;
			VMode = other.VMode;
			RepeatWidth = other.RepeatWidth;
			RepeatHeight = other.RepeatHeight;
		}

		/// <summary>
		/// Called whenever the sprite or outer rect changes, which calls RefreshUVs to update the UV rect of the sprite.
		/// </summary>
		private void OnSpriteOrOuterRectChanged(object sender, RectEventArgs e)
		{
			if (Enabled && Sprite != null)
				RefreshUVs();
		}
		/// <summary>
		/// Refreshes the Sprite's UVRect based on the contents of the SpriteRect, OuterRect, BaseUVRect, UMode, VMode, RepeatWidth,
		/// and RepeatHeight. This function is only called if Sprite is not null.
		/// </summary>
		private void RefreshUVs()
		{
			var sr = SpriteRectProvider.ScreenRect;
			var or = OuterRectProvider.ScreenRect;
			Rect uvRect;
			switch (UMode)
			{
				case SpriteUVMode.Stretch:
					uvRect.X = BaseUVRect.X;
					uvRect.Width = BaseUVRect.Width;
					break;
				case SpriteUVMode.Crop:
					{
						var p = (sr.X - or.X) / or.Width;
						uvRect.X = BaseUVRect.X + BaseUVRect.Width * p;
						p = sr.Width / or.Width;
						uvRect.Width = BaseUVRect.Width * p;
						break;
					}
				case SpriteUVMode.Repeat:
					{
						float f = or.Width / RepeatWidth;
						var p = (sr.X - or.X) / or.Width * f;
						uvRect.X = BaseUVRect.X + BaseUVRect.Width * p;
						p = sr.Width / or.Width * f;
						uvRect.Width = BaseUVRect.Width * p;
						break;
					}
				default:
					{
						throw new NotSupportedException($"Unknown {nameof(SpriteUVMode)} '{UMode}'.");
					}
			}
			switch (VMode)
			{
				case SpriteUVMode.Stretch:
					uvRect.Y = BaseUVRect.Y;
					uvRect.Height = BaseUVRect.Height;
					break;
				case SpriteUVMode.Crop:
					{
						var p = (sr.Y - or.Y) / or.Height;
						uvRect.Y = BaseUVRect.Y + BaseUVRect.Height * p;
						p = sr.Height / or.Height;
						uvRect.Height = BaseUVRect.Height * p;
						break;
					}
				case SpriteUVMode.Repeat:
					{
						float f = or.Height / RepeatHeight;
						var p = (sr.Y - or.Y) / or.Height * f;
						uvRect.Y = BaseUVRect.Y + BaseUVRect.Height * p;
						p = sr.Height / or.Height * f;
						uvRect.Height = BaseUVRect.Height * p;
						break;
					}
				default:
					{
						throw new NotSupportedException($"Unknown {nameof(SpriteUVMode)} '{UMode}'.");
					}
			}
			Sprite.UVRect = uvRect;
		}

		#region Variables
		/// <summary>
		/// Holds the value of Enabled.
		/// </summary>
		private bool p_enabled;
		/// <summary>
		/// Holds the value of SpriteRectProvider.
		/// </summary>
		private IRectProvider p_spriteRectProvider;
		/// <summary>
		/// Holds the value of OuterRectProvider.
		/// </summary>
		private IRectProvider p_outerRectProvider;
		/// <summary>
		/// Holds the value of Sprite.
		/// </summary>
		private IWidgetSprite p_sprite;
		/// <summary>
		/// Holds the value of BaseUVRect.
		/// </summary>
		private Rect p_baseUVRect = new Rect(0f, 0f, 1f, 1f);
		/// <summary>
		/// Holds the value of UMode.
		/// </summary>
		private SpriteUVMode p_uMode;
		/// <summary>
		/// Holds the value of VMode.
		/// </summary>
		private SpriteUVMode p_vMode;
		/// <summary>
		/// Holds the value of RepeatWidth.
		/// </summary>
		private float p_repeatWidth = 32f;
		/// <summary>
		/// Holds the value of RepeatHeight.
		/// </summary>
		private float p_repeatHeight = 32f;
		/// <summary>
		/// Holds a function that refreshes the UV of the Sprite when the SpriteRect changes.
		/// </summary>
		private EventHandler<RectEventArgs> _onSpriteRectChanged;
		/// <summary>
		/// Holds a function that refreshes the UV of the Sprite when the OuterRect changes.
		/// </summary>
		private EventHandler<RectEventArgs> _onOuterRectChanged;
		#endregion
	}
}
