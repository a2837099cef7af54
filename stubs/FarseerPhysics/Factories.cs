// Stand-in for FarseerPhysics.Factories (BodyFactory, FixtureFactory): bodies and circle/rectangle fixtures.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
	public static class FixtureFactory
	{
		public static Fixture AttachCircle(float radius, float density, Body body, object userData = null)
		{
			return AttachCircle(radius, density, body, Vector2.Zero, userData);
		}

		public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset, object userData = null)
		{
			if (radius <= 0) throw new System.ArgumentOutOfRangeException(nameof(radius), "Radius must be more than 0 meters");
			return new Fixture(body, new CircleShape(radius, density) { Position = offset }, userData);
		}

		public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body, object userData = null)
		{
			float hw = width / 2, hh = height / 2;
			var vertices = new Vertices
			{
				new Vector2(offset.X - hw, offset.Y - hh),
				new Vector2(offset.X + hw, offset.Y - hh),
				new Vector2(offset.X + hw, offset.Y + hh),
				new Vector2(offset.X - hw, offset.Y + hh),
			};
			return new Fixture(body, new PolygonShape(vertices, density), userData);
		}
	}

	public static class BodyFactory
	{
		public static Body CreateBody(World world, object userData = null)
		{
			return new Body(world, null, 0, userData);
		}

		public static Body CreateBody(World world, Vector2 position, float rotation = 0, object userData = null)
		{
			return new Body(world, position, rotation, userData);
		}

		public static Body CreateCircle(World world, float radius, float density, object userData = null)
		{
			return CreateCircle(world, radius, density, Vector2.Zero, userData);
		}

		public static Body CreateCircle(World world, float radius, float density, Vector2 position, object userData = null)
		{
			Body body = CreateBody(world, position, 0, userData);
			FixtureFactory.AttachCircle(radius, density, body);
			return body;
		}

		public static Body CreateRectangle(World world, float width, float height, float density, object userData = null)
		{
			return CreateRectangle(world, width, height, density, Vector2.Zero, userData);
		}

		/// <summary>
		/// Width and height are not checked here; Farseer's BodyFactory.CreateRectangle throws
		/// ArgumentOutOfRangeException when either is not more than 0.
		/// </summary>
		public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position, object userData = null)
		{
			Body body = CreateBody(world, position, 0, userData);
			FixtureFactory.AttachRectangle(width, height, density, Vector2.Zero, body);
			return body;
		}
	}
}
