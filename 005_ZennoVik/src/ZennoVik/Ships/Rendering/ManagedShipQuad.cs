using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;

namespace ZennoVik.Ships.Rendering
{
	/// <summary>
	/// One sprite on a ship, kept as an <see cref="AtlasQuad"/> in a primitive manager (a ship render layer). Changing
	/// the sprite, location or rotation rebuilds the quad; a null sprite removes it from the layer.
	/// </summary>
	internal class ManagedShipQuad
	{
		#region Fields

		private readonly PrimitiveManager<AtlasQuad> _manager;
		private readonly int _randomUVRotation;
		private ManagedPrimitive<AtlasQuad> _primitive;
		private AtlasSprite _sprite;
		private Vector2D _location;
		private Vector2D _offset;
		private Direction _rotation;
		private float _animationStartTime;

		#endregion

		#region Constructors

		/// <summary>
		/// Makes a ship quad.
		/// </summary>
		/// <param name="manager">The layer the quad is drawn in.</param>
		/// <param name="sprite">The sprite, or null for none yet.</param>
		/// <param name="randomUVRotation">Whether the sprite's texture is turned by a random number of quarter turns.</param>
		/// <param name="location">Center of the sprite in ship space.</param>
		/// <param name="offset">Offset of the sprite from the location, turned with the rotation.</param>
		/// <param name="rotation">Rotation of the sprite.</param>
		/// <param name="clock">Clock whose time starts the sprite's animation, or null.</param>
		public ManagedShipQuad(PrimitiveManager<AtlasQuad> manager, AtlasSprite sprite, bool randomUVRotation,
			Vector2D location, Vector2D offset, Direction rotation, Clock clock)
		{
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			_manager = manager;
			_randomUVRotation = randomUVRotation ? App.Rand.Int32(0, 3) : 0;
			_location = location;
			_offset = offset;
			_rotation = rotation;
			SetSprite(sprite, clock);
		}

		/// <summary>
		/// Makes a ship quad with no offset and an animation that starts at time 0.
		/// </summary>
		public ManagedShipQuad(PrimitiveManager<AtlasQuad> manager, AtlasSprite sprite, Vector2D location,
			Direction rotation)
			: this(manager, sprite, false, location, Vector2D.Zero, rotation, null)
		{
		}

		#endregion

		#region Properties

		/// <summary>The sprite shown; null hides the quad.</summary>
		public AtlasSprite Sprite
		{
			get { return _sprite; }
			set
			{
				if (value != _sprite)
				{
					_sprite = value;
					Refresh();
				}
			}
		}

		public Vector2D Location
		{
			get { return _location; }
			set
			{
				_location = value;
				Refresh();
			}
		}

		public Direction Rotation
		{
			get { return _rotation; }
			set
			{
				_rotation = value;
				Refresh();
			}
		}

		/// <summary>Time the sprite's animation started.</summary>
		public float AnimationStartTime
		{
			get { return _animationStartTime; }
			set
			{
				_animationStartTime = value;
				Refresh();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Shows a different sprite, restarting its animation by the clock.
		/// </summary>
		public void SetSprite(AtlasSprite sprite, Clock clock)
		{
			_sprite = sprite;
			_animationStartTime = sprite != null ? (float)sprite.GetAnimationStartTime(clock) : 0f;
			Refresh();
		}

		private void Refresh()
		{
			if (_sprite == null)
			{
				if (_primitive != null)
				{
					_primitive.Dispose();
					_primitive = null;
				}
				return;
			}

			Vector2D center = _location + (_offset + _sprite.Offset).Rotate(_rotation);
			var rect = new Rect(center - _sprite.Size / 2, _sprite.Size);
			var quad = new AtlasQuad(rect, (float)_rotation, _animationStartTime, _sprite, _randomUVRotation);
			if (_primitive == null) _primitive = _manager.CreatePrimitive(quad);
			else _primitive.Data = quad;
		}

		#endregion
	}
}
