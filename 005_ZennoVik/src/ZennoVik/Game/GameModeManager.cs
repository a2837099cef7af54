/*
 * Holds the rules of a game mode for one GameRoot. It gives default answers about ships
 * (significance, construction, culling, last-part deletion, mouse-over text) that subclasses can
 * override, and hooks that run when the game is attached. It is serialized reflectively with a
 * "Class" type field, and this base type is named "None". Setting Game runs InitializeNewGame only
 * for a freshly constructed manager, then runs InitializeState in both cases.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Halfling;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Platforms;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Game {
	[ReflectiveSerializable(Explicit = true)]
	[SerialBaseType(Explicit = true, TypeFieldName = "Class", ValueFieldName = "")]
	[SerialDerivedType(TypeName = "None")]
	class GameModeManager : IGenericSerializable {
		/// <summary>
		/// True only when the parameterless constructor built the manager; a manager read from a
		/// save skips InitializeNewGame.
		/// </summary>
		readonly bool _initializeNewGame;

		GameRoot p_game;
		public GameRoot Game {
			get { return p_game; }
			set {
				if (value == null) throw new ArgumentNullException(nameof(value));
				// Game can be assigned only once. A second assignment throws before either
				// initialization hook runs again.
				if (p_game != null) throw new InvalidOperationException($"The {nameof(GameRoot)} has already been set.");
				p_game = value;
				if (_initializeNewGame) InitializeNewGame();
				InitializeState();
			}
		}

		public virtual bool AllowLastPartDeletion => false;

		public GameModeManager() {
			_initializeNewGame = true;
		}
		public GameModeManager(GenericSerialReader reader) {
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			reader.ReflectiveRead(this);
			_initializeNewGame = false;
		}

		public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null) {
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			writer.ReflectiveWrite(this);
		}

		public virtual bool IsShipSignificant(Ship ship) {
			// A ship counts as significant only while it has command parts.
			return ship.Commands.HasCommandParts;
		}

		public virtual bool IsConstructionLegalFor(Ship ship) {
			return true;
		}

		public virtual bool AllowCullShip(Ship ship) {
			return true;
		}

		public virtual string GetShipMouseOverText(Ship ship, bool isForIndicator) {
			// Selectable ships are checked before enemies. Selectable and neutral ships get the
			// same white text and enemies get red, and the indicator form leaves out the s20 size
			// tag. The name is XML-escaped so it cannot break the markup.
			if (ship.IsSelectableByLocalPlayer) {
				if (isForIndicator) return string.Format("<b><white>{0}</white></b>", ship.Metadata.ShipName.EscapeForXml());
				else return string.Format("<b><s20><white>{0}</white></s20></b>", ship.Metadata.ShipName.EscapeForXml());
			}
			else if (ship.IsEnemiesWithLocalPlayer) {
				if (isForIndicator) return string.Format("<b><red>{0}</red></b>", ship.Metadata.ShipName.EscapeForXml());
				else return string.Format("<b><s20><red>{0}</red></s20></b>", ship.Metadata.ShipName.EscapeForXml());
			}
			else {
				if (isForIndicator) return string.Format("<b><white>{0}</white></b>", ship.Metadata.ShipName.EscapeForXml());
				else return string.Format("<b><s20><white>{0}</white></s20></b>", ship.Metadata.ShipName.EscapeForXml());
			}
		}

		public virtual void AddMetricsProperties(Dictionary<string, object> properties) {
			// Stores the TypeName of the runtime type's SerialDerivedTypeAttribute, "None" for
			// this base class, and expects that attribute to be present.
			properties["mode"] = ((SerialDerivedTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(SerialDerivedTypeAttribute))).TypeName;
		}

		protected virtual void InitializeNewGame() { }
		protected virtual void InitializeState() { }
	}
}
