using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace ZennoVik.Game.Effects
{
	/// <summary>
	/// Rules for an arc shield expanding outwards and gradually fading away.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "ArcShield")]
	internal class ArcShieldEffectRules : GameEffectRules, IAfterReflectiveDeserialize
	{
		/// <summary>
		/// Duration of the fade-in effect, in seconds.
		/// </summary>
		[Serial(Optional = true)]
		public float FadeInTime;

		/// <summary>
		/// Duration of time spent holding to a one-shot beam, in seconds.
		/// </summary>
		[Serial(Optional = true)]
		public float HoldTime;

		/// <summary>
		/// Duraton of the fade-out effect, in seconds.
		/// </summary>
		[Serial(Optional = true)]
		public float FadeOutTime;

		/// <summary>
		/// The radius of the arc.
		/// </summary>
		[Serial]
		public float Radius;

		/// <summary>
		/// The arc's angle.
		/// </summary>
		[Serial]
		public Angle Arc;
		
		/// <summary>
		/// Color to fade in from.
		/// </summary>
		[Serial(Optional = true)]
		public Color FadeFromColor = Color.TransparentWhite;

		/// <summary>
		/// Color to fade out to.
		/// </summary>
		[Serial(Optional = true)]
		public Color FadeToColor = Color.TransparentWhite;

		/// <summary>
		/// Scale to fade in from.
		/// </summary>
		[Serial(Optional = true)]
		public float FadeFromScale = 1;

		/// <summary>
		/// Scale to fade out to.
		/// </summary>
		[Serial(Optional = true)]
		public float FadeToScale = 1;

		/// <summary>
		/// Sprite to use for rendering the arc.
		/// </summary>
		[Serial]
		public ISprite ArcSprite;

		/// <summary>
		/// Number of sprite segments to decompose the arc sprite into.
		/// </summary>
		[Serial]
		public int ArcSpriteSegments;

		/// <summary>
		/// The bucket to render the beam in.
		/// </summary>
		[Serial]
		public EffectBucket Bucket;

		/// <summary>
		/// Arc sprite.
		/// </summary>
		public GraphicsArray<Quad> ArcQuads;

		public override GameEffect CreateGameEffect(EffectParameters parameters)
		{
			return new ArcShieldEffect(this, parameters);
		}

		void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
		{
			var quads = new Quad[ArcSpriteSegments];

			for (int i = 0; i < ArcSpriteSegments; i++)
			{
				var quad = new Quad(Vector2D.Zero, ArcSprite);

				Angle arcSegment = (Angle)((float)Arc / ArcSpriteSegments);
				Angle arcStart = (Angle)((float)Arc / 2);
				Angle angle1 = (Angle)((float)arcSegment * i - (float)arcStart);
				Angle angle2 = (Angle)((float)arcSegment * (i + 1) - (float)arcStart);
				Vector2D p1 = Vector2D.FromAngle(angle1);
				Vector2D p2 = Vector2D.FromAngle(angle2);
				float innerRadius = Radius - ArcSprite.Size.Y;

				quad.V1.Location = p1 * Radius;
				quad.V2.Location = p2 * Radius;
				quad.V3.Location = p1 * innerRadius;
				quad.V4.Location = p2 * innerRadius;

				float u1 = (float)i / (float)ArcSpriteSegments;
				float u2 = (float)(i + 1) / (float)ArcSpriteSegments;
				quad.V1.TextureUV.X = quad.V3.TextureUV.X = u1;
				quad.V2.TextureUV.X = quad.V4.TextureUV.X = u2;

				if (i == 0)
				{
					quad.V1.Color.A = 0;
					quad.V3.Color.A = 0;
				}
				else if (i == ArcSpriteSegments - 1)
				{
					quad.V2.Color.A = 0;
					quad.V4.Color.A = 0;
				}

				quads[i] = quad;
			}

			this.ArcQuads = App.Graphics.CreateGraphicsArray(quads, PerformanceMode.Immutable);
		}
	}
}
