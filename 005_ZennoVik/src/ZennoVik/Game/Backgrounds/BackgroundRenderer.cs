using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;

namespace ZennoVik.Game.Backgrounds
{
	/// <summary>
	/// Draws a game's background: the style's base color over the whole screen, then the style's objects (stars,
	/// dust, nebulae) scattered over a region that repeats in every direction and moves with the camera by the
	/// style's parallax. The layout comes from the seed, so the same <see cref="Key"/> gives the same background.
	/// </summary>
	internal class BackgroundRenderer : Component, IDisposable
	{
		#region Fields

		private readonly GameRoot _game;
		private readonly BackgroundStyleRules _style;
		private readonly BGQuad[] _quads;
		private GraphicsArray<BGQuad> _array;

		#endregion

		#region Properties

		/// <summary>The style ID and seed, which a saved game keeps to get the same background back.</summary>
		public BackgroundKey Key { get; }

		/// <summary>The style drawn.</summary>
		public BackgroundStyleRules Style => _style;

		/// <summary>The number of objects in one region.</summary>
		public int ObjectCount => _quads.Length;

		#endregion

		#region Constructors

		/// <param name="game">The game whose overlays dim the background, or null (menu background).</param>
		/// <param name="style">The background style.</param>
		/// <param name="seed">The seed of the layout.</param>
		public BackgroundRenderer(GameRoot game, BackgroundStyleRules style, ulong seed)
		{
			if (style == null)
				throw new ArgumentNullException(nameof(style));

			_game = game;
			_style = style;
			Key = new BackgroundKey(style.ID, seed);
			_quads = CreateQuads(style, seed);
			RenderBucket = RenderBuckets.Background;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Lays out one region of the style's objects from the seed: for each kind of object a random count, each at
		/// a random place in the region with random size, scale, turn, depth, turning speed, color and twinkle.
		/// </summary>
		public static BGQuad[] CreateQuads(BackgroundStyleRules style, ulong seed)
		{
			if (style == null)
				throw new ArgumentNullException(nameof(style));

			var rand = new System.Random(unchecked((int)(seed ^ (seed >> 32))));
			var objects = style.Objects ?? new BackgroundObjectRules[0];

			int total = 0;
			var counts = new int[objects.Length];
			for (int i = 0; i < objects.Length; i++)
			{
				counts[i] = rand.Next(objects[i].Count.Min, objects[i].Count.Max + 1);
				total += counts[i];
			}

			var quads = new BGQuad[total];
			int q = 0;
			for (int i = 0; i < objects.Length; i++)
			{
				BackgroundObjectRules obj = objects[i];
				for (int n = 0; n < counts[i]; n++)
				{
					float scale = Lerp(obj.Scale.Min, obj.Scale.Max, rand);
					var size = new Vector2D(Lerp(obj.Size.Min.X, obj.Size.Max.X, rand),
						Lerp(obj.Size.Min.Y, obj.Size.Max.Y, rand)) * scale;
					var center = new Vector2D((float)rand.NextDouble() * style.RegionSize.X,
						(float)rand.NextDouble() * style.RegionSize.Y);

					var quad = new BGQuad();
					quad.SetZ(Lerp(obj.Z.Min, obj.Z.Max, rand));
					quad.SetPosition(new Rect(center.X - size.X / 2, center.Y - size.Y / 2, size.X, size.Y),
						Lerp(obj.Rot.Min, obj.Rot.Max, rand));
					if (obj.UVRects != null && obj.UVRects.Length > 0)
						quad.SetUVs(obj.UVRects[rand.Next(obj.UVRects.Length)]);
					else
						quad.SetUVs(new Rect(0, 0, 1, 1));
					quad.SetRotSpeed(Lerp(obj.RotSpeed.Min, obj.RotSpeed.Max, rand));
					quad.SetColor(Color.Lerp(obj.Color.Min, obj.Color.Max, (float)rand.NextDouble()) +
						obj.AddRandomColor * (float)rand.NextDouble());
					float interval = Lerp(obj.TwinkleInterval.Min, obj.TwinkleInterval.Max, rand);
					quad.SetTwinkle(interval, interval * (float)rand.NextDouble(),
						Color.Lerp(obj.TwinkleAddColor.Min, obj.TwinkleAddColor.Max, (float)rand.NextDouble()));
					quads[q++] = quad;
				}
			}
			return quads;
		}

		public void Dispose()
		{
			_array?.Dispose();
			_array = null;
		}

		protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			// The base color over the whole screen.
			using (App.Graphics.PushTransform())
			{
				App.Graphics.Transform = Matrix.YFlip;
				App.Graphics.SetFloat(ShaderConstantIDs.BgDimFactor, _game != null ? _game.Overlays.BackgroundDimFactor : 0f);
				App.Graphics.SetToMaterial(null);
				var fill = new Quad(new Rect(-1, -1, 2, 2), _style.BaseColor, new Rect(0, 0, 1, 1));
				App.Graphics.Draw(ref fill);
			}

			if (_quads.Length == 0 || _style.RegionSize.X <= 0 || _style.RegionSize.Y <= 0)
				return;

			if (_array == null)
				_array = App.Graphics.CreateGraphicsArray(_quads, PerformanceMode.Static);

			// The region repeats; it follows the camera by the parallax, so the objects seem far away.
			Vector2D follow = viewRect.Center * (1f - _style.CameraFollowParallax);
			float margin = _style.MaximumObjectSize;
			int x0 = (int)Math.Floor((viewRect.Left - follow.X - margin) / _style.RegionSize.X);
			int x1 = (int)Math.Floor((viewRect.Right - follow.X + margin) / _style.RegionSize.X);
			int y0 = (int)Math.Floor((viewRect.Top - follow.Y - margin) / _style.RegionSize.Y);
			int y1 = (int)Math.Floor((viewRect.Bottom - follow.Y + margin) / _style.RegionSize.Y);

			App.Graphics.SetToMaterial(_style.Material);
			for (int y = y0; y <= y1; y++)
			{
				for (int x = x0; x <= x1; x++)
				{
					var offset = new Vector2D(x * _style.RegionSize.X, y * _style.RegionSize.Y) + follow;
					using (App.Graphics.PushTransform(Matrix.Translation(offset) * App.Graphics.Transform))
					{
						App.Graphics.Draw(_array);
					}
				}
			}
		}

		private static float Lerp(float min, float max, System.Random rand)
		{
			return min + (max - min) * (float)rand.NextDouble();
		}

		#endregion
	}
}
