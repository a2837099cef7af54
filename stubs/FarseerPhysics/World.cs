// Stand-in for FarseerPhysics.Dynamics.World: holds bodies, steps them (integration, contacts with begin/separation
// callbacks, impulse solving, position correction, ray-swept bullets), and answers ray casts and box queries.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	public class World
	{
		#region Fields

		private readonly List<Body> _bodies = new List<Body>();
		private readonly List<Body> _bodiesToAdd = new List<Body>();
		private readonly HashSet<Body> _bodiesToRemove = new HashSet<Body>();
		private readonly Dictionary<long, Contact> _contacts = new Dictionary<long, Contact>();
		private readonly Dictionary<Fixture, int> _fixtureIds = new Dictionary<Fixture, int>();
		private int _nextFixtureId;
		private bool _stepping;

		#endregion

		public World(Vector2 gravity)
		{
			Gravity = gravity;
		}

		#region Properties

		public Vector2 Gravity { get; set; }

		/// <summary>The bodies in the world, including ones added since the last step.</summary>
		public List<Body> BodyList
		{
			get
			{
				ProcessChanges();
				return _bodies;
			}
		}

		public IEnumerable<Contact> ContactList { get { return _contacts.Values; } }

		public bool Enabled { get; set; } = true;

		#endregion

		#region Bodies

		internal void AddBody(Body body)
		{
			_bodiesToAdd.Add(body);
			if (!_stepping) ProcessChanges();
		}

		public void RemoveBody(Body body)
		{
			if (body == null) throw new ArgumentNullException(nameof(body));
			if (_bodiesToAdd.Remove(body)) return;
			_bodiesToRemove.Add(body);
			if (!_stepping) ProcessChanges();
		}

		/// <summary>
		/// Applies the bodies added and removed since the last call.
		/// </summary>
		public void ProcessChanges()
		{
			if (_bodiesToAdd.Count > 0)
			{
				_bodies.AddRange(_bodiesToAdd);
				_bodiesToAdd.Clear();
			}
			if (_bodiesToRemove.Count > 0)
			{
				foreach (var body in _bodiesToRemove)
				{
					_bodies.Remove(body);
					foreach (var f in body.FixtureList) OnFixtureRemoved(f);
				}
				_bodiesToRemove.Clear();
			}
		}

		public void Clear()
		{
			_bodies.Clear();
			_bodiesToAdd.Clear();
			_bodiesToRemove.Clear();
			_contacts.Clear();
			_fixtureIds.Clear();
		}

		internal void OnFixtureRemoved(Fixture fixture)
		{
			int id;
			if (!_fixtureIds.TryGetValue(fixture, out id)) return;
			_fixtureIds.Remove(fixture);
			var dead = new List<long>();
			foreach (var kv in _contacts)
			{
				if (kv.Value.FixtureA == fixture || kv.Value.FixtureB == fixture) dead.Add(kv.Key);
			}
			// Contacts of a removed fixture are dropped without calling OnSeparation. Farseer's
			// contact manager calls OnSeparation on both fixtures when it destroys a touching
			// contact.
			foreach (long key in dead) _contacts.Remove(key);
		}

		private int FixtureId(Fixture f)
		{
			int id;
			if (!_fixtureIds.TryGetValue(f, out id))
			{
				id = _nextFixtureId++;
				_fixtureIds.Add(f, id);
			}
			return id;
		}

		private static bool IsActive(Body b)
		{
			return b.Enabled && !b.IsDisposed;
		}

		#endregion

		#region Step

		/// <summary>
		/// Advances the simulation by dt seconds.
		/// </summary>
		public void Step(float dt)
		{
			ProcessChanges();
			// A step with dt not above 0 returns before any contact update. Farseer still updates
			// contacts, with their OnCollision and OnSeparation callbacks, when dt is not
			// positive, and skips only the solver.
			if (dt <= 0) return;
			_stepping = true;
			try
			{
				IntegrateVelocities(dt);
				UpdateContacts();
				SolveVelocities();
				IntegratePositions(dt);
				CorrectPositions();
			}
			finally
			{
				_stepping = false;
			}
			ProcessChanges();
		}

		private void IntegrateVelocities(float dt)
		{
			foreach (var b in _bodies)
			{
				if (!IsActive(b) || b.BodyType != BodyType.Dynamic) continue;
				Vector2 v = b.LinearVelocity + dt * (b.GravityScale * Gravity + b.InvMass * b.Force);
				float w = b.AngularVelocity + dt * b.InvI * b.Torque;
				v *= 1f / (1f + dt * b.LinearDamping);
				w *= 1f / (1f + dt * b.AngularDamping);
				b.LinearVelocity = v;
				b.AngularVelocity = w;
				b.Force = Vector2.Zero;
				b.Torque = 0;
			}
		}

		private void IntegratePositions(float dt)
		{
			foreach (var b in _bodies)
			{
				if (!IsActive(b) || b.BodyType == BodyType.Static) continue;
				Vector2 translation = dt * b.LinearVelocity;
				if (translation.LengthSquared() > Settings.MaxTranslation * Settings.MaxTranslation)
				{
					b.LinearVelocity *= Settings.MaxTranslation / translation.Length();
					translation = dt * b.LinearVelocity;
				}
				Vector2 center = b.WorldCenter;
				// Bullets are moved by a ray sweep of their center and skip the rotation update.
				// Farseer integrates rotation for every moving body and handles bullets with
				// time-of-impact sub-stepping instead.
				if (b.IsBullet) SweepBullet(b, center, center + translation);
				else
				{
					// Settings.MaxRotation is not applied. Farseer clamps each step's rotation by
					// it, the way translation is clamped above.
					b.Rotation += dt * b.AngularVelocity;
					b.WorldCenter = center + translation;
				}
			}
		}

		// Bullets move along a ray so they cannot pass through thin fixtures: they stop just inside the first fixture
		// they would cross, and the contact is made on the next step.
		private void SweepBullet(Body bullet, Vector2 from, Vector2 to)
		{
			float best = 1;
			bool hit = false;
			if ((to - from).LengthSquared() > 1e-12f)
			{
				foreach (var bf in bullet.FixtureList)
				{
					RayCastInternal((f, p, n, frac) =>
					{
						if (f.Body == bullet || f.IsSensor || !f.ShouldCollide(bf)) return -1;
						if (frac < best)
						{
							best = frac;
							hit = true;
						}
						return frac;
					}, from, to);
				}
			}
			Vector2 dest = from + (to - from) * best;
			if (hit)
			{
				float radius = 0;
				foreach (var bf in bullet.FixtureList)
				{
					if (bf.Shape is CircleShape c) radius = Math.Max(radius, c.Radius);
				}
				Vector2 dir = Vector2.Normalize(to - from);
				dest += dir * Math.Min(radius * 0.5f, (to - dest).Length());
			}
			bullet.WorldCenter = dest;
		}

		private static long PairKey(int a, int b)
		{
			return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
		}

		private void UpdateContacts()
		{
			var touching = new HashSet<long>();
			var active = new List<Body>();
			var bounds = new List<AABB>();
			foreach (var b in _bodies)
			{
				if (!IsActive(b) || b.FixtureList.Count == 0) continue;
				AABB box = b.FixtureList[0].GetAABB();
				for (int i = 1; i < b.FixtureList.Count; i++)
				{
					AABB fb = b.FixtureList[i].GetAABB();
					box.Combine(ref fb);
				}
				active.Add(b);
				bounds.Add(box);
			}

			// Every pair of active bodies is tested, so the cost is quadratic in their count.
			// Farseer finds candidate pairs through a broadphase tree of fattened boxes.
			for (int i = 0; i < active.Count; i++)
			{
				for (int j = i + 1; j < active.Count; j++)
				{
					Body ba = active[i], bb = active[j];
					if (ba.BodyType != BodyType.Dynamic && bb.BodyType != BodyType.Dynamic) continue;
					AABB boxA = bounds[i], boxB = bounds[j];
					if (!AABB.TestOverlap(ref boxA, ref boxB)) continue;
					foreach (var fa in ba.FixtureList.ToArray())
					{
						if (fa.Body == null) continue;
						AABB fab = fa.GetAABB();
						if (!AABB.TestOverlap(ref fab, ref boxB)) continue;
						foreach (var fb in bb.FixtureList.ToArray())
						{
							if (fb.Body == null || fa.Body == null) continue;
							if (!fa.ShouldCollide(fb)) continue;
							AABB fbb = fb.GetAABB();
							if (!AABB.TestOverlap(ref fab, ref fbb)) continue;
							Manifold m;
							if (!Narrowphase.Collide(fa, fb, out m)) continue;

							long key = PairKey(FixtureId(fa), FixtureId(fb));
							touching.Add(key);
							Contact c;
							if (!_contacts.TryGetValue(key, out c))
							{
								c = new Contact(fa, fb)
								{
									Friction = (float)Math.Sqrt(fa.Friction * fb.Friction),
									Restitution = Math.Max(fa.Restitution, fb.Restitution),
								};
								c.Manifold = m;
								c.IsTouching = true;
								_contacts.Add(key, c);
								BeginContact(c);
							}
							else
							{
								if (c.FixtureA != fa)
								{
									m.Normal = -m.Normal;
								}
								c.Manifold = m;
							}
						}
					}
				}
			}

			var ended = new List<long>();
			foreach (var kv in _contacts)
			{
				if (!touching.Contains(kv.Key)) ended.Add(kv.Key);
			}
			foreach (long key in ended)
			{
				Contact c = _contacts[key];
				_contacts.Remove(key);
				c.IsTouching = false;
				c.FixtureA.OnSeparation?.Invoke(c.FixtureA, c.FixtureB);
				c.FixtureB.OnSeparation?.Invoke(c.FixtureB, c.FixtureA);
			}
		}

		private static void BeginContact(Contact c)
		{
			bool enabled = true;
			Fixture a = c.FixtureA, b = c.FixtureB;
			if (a.OnCollision != null)
			{
				foreach (OnCollisionEventHandler h in a.OnCollision.GetInvocationList()) enabled &= h(a, b, c);
			}
			if (b.OnCollision != null && b.Body != null && a.Body != null)
			{
				foreach (OnCollisionEventHandler h in b.OnCollision.GetInvocationList()) enabled &= h(b, a, c);
			}
			c.Enabled = enabled;
		}

		private bool Solvable(Contact c)
		{
			Fixture a = c.FixtureA, b = c.FixtureB;
			return c.Enabled && !a.IsSensor && !b.IsSensor && a.Body != null && b.Body != null &&
				IsActive(a.Body) && IsActive(b.Body);
		}

		private void SolveVelocities()
		{
			var list = new List<Contact>();
			foreach (var c in _contacts.Values)
			{
				if (Solvable(c)) list.Add(c);
			}
			for (int it = 0; it < Settings.VelocityIterations; it++)
			{
				foreach (var c in list)
				{
					Body a = c.FixtureA.Body, b = c.FixtureB.Body;
					Vector2 n = c.Manifold.Normal;
					for (int p = 0; p < c.Manifold.PointCount; p++)
					{
						Vector2 point = c.Manifold.Points[p];
						Vector2 ra = point - a.WorldCenter, rb = point - b.WorldCenter;
						Vector2 rv = b.LinearVelocity + Body.Cross(b.AngularVelocity, rb) -
							a.LinearVelocity - Body.Cross(a.AngularVelocity, ra);
						float vn = Vector2.Dot(rv, n);
						if (vn > 0) continue;
						float rna = Body.Cross(ra, n), rnb = Body.Cross(rb, n);
						float k = a.InvMass + b.InvMass + a.InvI * rna * rna + b.InvI * rnb * rnb;
						if (k <= 0) continue;
						// Each iteration applies a fresh impulse, with no accumulated clamp or
						// warm start. Farseer's contact solver accumulates impulses per point,
						// clamps the totals, and warm-starts from the previous step.
						float j = -(1 + c.Restitution) * vn / k / c.Manifold.PointCount;
						Vector2 impulse = j * n;
						ApplyImpulse(a, -impulse, ra);
						ApplyImpulse(b, impulse, rb);

						// Friction
						rv = b.LinearVelocity + Body.Cross(b.AngularVelocity, rb) -
							a.LinearVelocity - Body.Cross(a.AngularVelocity, ra);
						Vector2 t = new Vector2(-n.Y, n.X);
						float vt = Vector2.Dot(rv, t);
						float rta = Body.Cross(ra, t), rtb = Body.Cross(rb, t);
						float kt = a.InvMass + b.InvMass + a.InvI * rta * rta + b.InvI * rtb * rtb;
						if (kt <= 0) continue;
						float jt = -vt / kt;
						float maxF = c.Friction * j;
						jt = Math.Max(-maxF, Math.Min(maxF, jt));
						ApplyImpulse(a, -jt * t, ra);
						ApplyImpulse(b, jt * t, rb);
					}
				}
			}
		}

		private static void ApplyImpulse(Body body, Vector2 impulse, Vector2 r)
		{
			if (body.BodyType != BodyType.Dynamic) return;
			body.LinearVelocity += body.InvMass * impulse;
			body.AngularVelocity += body.InvI * Body.Cross(r, impulse);
		}

		private void CorrectPositions()
		{
			for (int it = 0; it < Settings.PositionIterations; it++)
			{
				foreach (var c in _contacts.Values)
				{
					if (!Solvable(c)) continue;
					Manifold m;
					if (!Narrowphase.Collide(c.FixtureA, c.FixtureB, out m)) continue;
					Body a = c.FixtureA.Body, b = c.FixtureB.Body;
					float invSum = a.InvMass + b.InvMass;
					if (a.BodyType != BodyType.Dynamic) invSum -= a.InvMass;
					if (b.BodyType != BodyType.Dynamic) invSum -= b.InvMass;
					if (invSum <= 0) continue;
					float depth = Math.Max(m.Penetration - Settings.LinearSlop, 0);
					// This correction has no per-iteration limit and moves only centers. Farseer's
					// position solver clamps it by Settings.MaxLinearCorrection and also corrects
					// rotation.
					Vector2 correction = (Settings.Baumgarte * depth / invSum) * m.Normal;
					if (a.BodyType == BodyType.Dynamic) a.WorldCenter = a.WorldCenter - a.InvMass * correction;
					if (b.BodyType == BodyType.Dynamic) b.WorldCenter = b.WorldCenter + b.InvMass * correction;
				}
			}
		}

		#endregion

		#region Queries

		/// <summary>
		/// Casts a ray from point1 to point2. The callback gets each fixture hit with the point, normal and fraction,
		/// and returns -1 to ignore it, 0 to stop, the fraction to clip the ray there, or 1 to go on.
		/// </summary>
		public void RayCast(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
		{
			if (callback == null) throw new ArgumentNullException(nameof(callback));
			ProcessChanges();
			RayCastInternal(callback, point1, point2);
		}

		private void RayCastInternal(Func<Fixture, Vector2, Vector2, float, float> callback, Vector2 point1, Vector2 point2)
		{
			// Visit hits nearest first so that clipping and early exits behave as in a tree-ordered cast.
			var hits = new List<KeyValuePair<float, KeyValuePair<Fixture, Vector2>>>();
			Vector2 lower = Vector2.Min(point1, point2), upper = Vector2.Max(point1, point2);
			var rayBox = new AABB(lower, upper);
			foreach (var b in _bodies)
			{
				if (!IsActive(b)) continue;
				foreach (var f in b.FixtureList)
				{
					AABB fb = f.GetAABB();
					if (!AABB.TestOverlap(ref fb, ref rayBox)) continue;
					Vector2 p1 = b.GetLocalPoint(point1), p2 = b.GetLocalPoint(point2);
					float fraction;
					Vector2 normal;
					if (f.Shape.RayCast(p1, p2, 1, out fraction, out normal))
					{
						hits.Add(new KeyValuePair<float, KeyValuePair<Fixture, Vector2>>(fraction,
							new KeyValuePair<Fixture, Vector2>(f, b.GetWorldVector(normal))));
					}
				}
			}
			hits.Sort((x, y) => x.Key.CompareTo(y.Key));
			float maxFraction = 1;
			foreach (var hit in hits)
			{
				if (hit.Key > maxFraction) break;
				Vector2 point = point1 + (point2 - point1) * hit.Key;
				float value = callback(hit.Value.Key, point, hit.Value.Value, hit.Key);
				if (value == 0) return;
				if (value > 0 && value < maxFraction) maxFraction = value;
			}
		}

		/// <summary>
		/// Calls the callback for each fixture whose bounding box overlaps the given box; return false to stop.
		/// </summary>
		public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
		{
			ProcessChanges();
			foreach (var b in _bodies.ToArray())
			{
				if (!IsActive(b)) continue;
				foreach (var f in b.FixtureList.ToArray())
				{
					AABB fb = f.GetAABB();
					// The test uses each fixture's exact box. Farseer queries its broadphase of
					// fattened boxes, so it can also report fixtures lying slightly outside the
					// query box.
					if (AABB.TestOverlap(ref fb, ref aabb) && !callback(f)) return;
				}
			}
		}

		/// <summary>
		/// The first fixture that contains the point, or null.
		/// </summary>
		public Fixture TestPoint(Vector2 point)
		{
			Fixture result = null;
			var box = new AABB(point, point);
			QueryAABB(f =>
			{
				if (f.TestPoint(ref point))
				{
					result = f;
					return false;
				}
				return true;
			}, ref box);
			return result;
		}

		#endregion
	}
}
