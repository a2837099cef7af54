using System;
using FarseerPhysics.Dynamics;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Ships.Crew;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace ZennoVik.Doodads
{
	/// <summary>
	/// Represents a crewman who has died and broken off into a deadman.
	/// </summary>
	class Deadman : Node
	{
		readonly SpriteRenderer _spriteRenderer;
		Time _startTime;



		/// <summary>
		/// Gets the rules for these deadmen.
		/// </summary>
		public DeadmanRules Rules { get; private set; }



		/// <summary>
		/// Creates a deadman from the given rules.
		/// </summary>
		/// <exception cref="ArgumentNullException">rules is null.</exception>
		public Deadman(DeadmanRules rules, Vector2D velocity, Color allegianceColor)
			: base("unnamed node") {
			#region Contracts

			if (rules == null)
				throw new ArgumentNullException("rules");

			#endregion

			// Set Rules.
			Rules = rules;

			// Add SpriteRenderer.
			_spriteRenderer = new SpriteRenderer(Rules.Sprite) {
				RenderBucket = -10,
				VertexColor = allegianceColor
			};
			Components.Add(_spriteRenderer);
			_spriteRenderer.BeforeDraw += OnDraw;

			// Add PhysicsWrapper.
			var physicsWrapper = new PhysicsWrapper(
				() => {
					var body = FarseerPhysics.Factories.BodyFactory.CreateCircle(
						Root.PhysicsWorld,
						Rules.Radius, Rules.Density);

					// Configure body.
					body.IsStatic = false;
					body.CollisionCategories = Category.Cat3;
					body.CollidesWith = Category.Cat3;
					body.LinearDamping = Rules.LinearDamping;
					body.AngularDamping = Rules.AngularDamping;
					return body;
				}) {
					FixedUpdateBucket = FixedUpdateBuckets.Physics,
					Interpolate = true,
					LinearVelocity = velocity + Vector2D.FromAngle(App.Rand.Direction())
						* App.Rand.Single(Rules.MinInitVelocity, Rules.MaxInitVelocity),
					AngularVelocity = App.Rand.Single(Rules.MinInitAngularVelocity, Rules.MaxInitAngularVelocity)
				};
			Components.Add(physicsWrapper);

			// Set the start time on activation.
			Activated += OnActivated;
		}

		/// <summary>
		/// Constructs a deadman using the location of the given crewman.
		/// </summary>
		/// <exception cref="ArgumentNullException">crewman is null.</exception>
		public Deadman(Crewman crewman)
			: this(crewman.Rules.Dead, (Vector2D)crewman.Ship.Physics.Body.GetLinearVelocityFromLocalPoint((Vector2)crewman.Location),
				ZennoVikApp.Rules.GetAllegianceColor(crewman.Ship.Metadata.PlayerIndex)) {
			#region Contracts

			if (crewman == null)
				throw new ArgumentNullException("crewman");

			#endregion

			Location = crewman.Node.TransformPointToWorld(crewman.Location);
			Rotation = crewman.Node.TransformRotationToWorld(crewman.Rotation);
		}

		/// <summary>
		/// Invoked when this node is activated.
		/// </summary>
		void OnActivated(object sender, EventArgs e)
		{
			_startTime = Root.Clock.Time;
		}

		/// <summary>
		/// Invoked when this deadman's sprite is drawn.
		/// </summary>
		void OnDraw(object sender, DrawEventArgs e)
		{
			Time now = Root.Clock.Time - _startTime;

			if (now >= Rules.FadeOutEndTime)
			{
				var color = _spriteRenderer.VertexColor;
				color.A = 0f;
				_spriteRenderer.VertexColor = color;

				Parent.Children.Remove(this);
			}
			else if (now > Rules.FadeOutStartTime)
			{
				var color = _spriteRenderer.VertexColor;
				color.A = Mathx.InverseLerp(
					Rules.FadeOutEndTime, Rules.FadeOutStartTime, now);
				_spriteRenderer.VertexColor = color;
			}
		}
	}

	/// <summary>
	/// The rules for deadman objects.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	class DeadmanRules
	{
		/// <summary>
		/// The object saver that was used to load these rules.
		/// </summary>
		[ObjectSaver]
		public IObjectSaver Saver;

		/// <summary>
		/// The body radius for a deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public float Radius;

		/// <summary>
		/// The physics density of the deadmen.
		/// </summary>
		[Serial]
		[PortableHash]
		public float Density;

		/// <summary>
		/// The minimum initial velocity for a deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public float MinInitVelocity;

		/// <summary>
		/// The maximum initial velocity for a deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public float MaxInitVelocity;

		/// <summary>
		/// The minimum initial angular velocity for a deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public Angle MinInitAngularVelocity;

		/// <summary>
		/// The maximum initial angular velocity for a deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public Angle MaxInitAngularVelocity;

		/// <summary>
		/// The linear damping of deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public float LinearDamping;

		/// <summary>
		/// The angular damping of deadman.
		/// </summary>
		[Serial]
		[PortableHash]
		public float AngularDamping;

		/// <summary>
		/// The time at which a deadman will start fading out.
		/// </summary>
		[Serial]
		[PortableHash]
		public Time FadeOutStartTime;

		/// <summary>
		/// The time at which a deadman will have finished fading out.
		/// </summary>
		[Serial]
		[PortableHash]
		public Time FadeOutEndTime;

		/// <summary>
		/// The sprite for deadmen.
		/// </summary>
		[Serial]
		public ISprite Sprite;
	}
}
