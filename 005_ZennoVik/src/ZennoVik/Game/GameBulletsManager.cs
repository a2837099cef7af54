/*
 * Keeps the bullets of one GameRoot in a list. Each added bullet is parented to that game, and
 * each removed bullet is unparented. The whole list is saved and restored through the generic
 * serializer.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Bullets;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game {
	class GameBulletsManager : IReadOnlyCollection<Bullet> {
		readonly List<Bullet> _bullets = new List<Bullet>();
		
		public GameRoot Game { get; }
		public int Count => _bullets.Count;

		public GameBulletsManager(GameRoot game) {
			if (game == null) throw new ArgumentNullException(nameof(game));
			Game = game;
		}

		/// <summary>
		/// Writes the list as a single value, which ReadFrom reads back as a Bullet array.
		/// </summary>
		public void WriteTo(GenericSerialWriter writer) {
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			writer.Write(_bullets);
		}
		public void ReadFrom(GenericSerialReader reader) {
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			Bullet[] bullets = reader.Read<Bullet[]>();
			// Read bullets are appended through Add. Bullets already held are kept, and each read
			// bullet must have no Root yet.
			foreach(Bullet b in bullets) Add(b);
		}

		public void Add(Bullet bullet) {
			if (bullet == null) throw new ArgumentNullException(nameof(bullet));
			// Any bullet that already has a Root is rejected, even one whose Root is this game, so
			// the same bullet cannot be listed twice.
			if (bullet.Root != null) throw new InvalidOperationException("The specified bullet is already part of another scene.");
			_bullets.Add(bullet);
			bullet.Parent = Game;
		}
		public void Remove(Bullet bullet) {
			if (bullet == null) throw new ArgumentNullException(nameof(bullet));
			if (bullet.Root != Game) throw new InvalidOperationException("The specified bullet is not part of this scene.");
			_bullets.Remove(bullet);
			bullet.Parent = null;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _bullets.GetEnumerator(); }
		public IEnumerator<Bullet> GetEnumerator() { return _bullets.GetEnumerator(); }
	}
}
