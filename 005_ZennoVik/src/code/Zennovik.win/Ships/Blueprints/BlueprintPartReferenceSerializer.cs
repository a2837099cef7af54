using System;
using Halfling.Game;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Game;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// Handles serialization of references to BlueprintPart objects.
	///
	/// Actual blueprint part objects should always be serialized by value.
	/// This can be used to serialize object references by retrieving
	/// the object based on its object ID (which must be registered with
	/// reverse id lookup in the serializer stack).
	/// </summary>
	internal class BlueprintPartReferenceSerializer :
		IGenericSerializer, IGenericDeserializer
	{
		readonly GameRoot _game;


		public BlueprintPartReferenceSerializer(GameRoot game)
		{
			if(game == null)
				throw new ArgumentNullException("game");
			_game = game;
		}

		public bool CanWrite(Type type)
		{
			return (
				type == typeof(BlueprintPart) ||
				type == typeof(ByValue<BlueprintPart>));
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			if(obj is ByValue<BlueprintPart>)
			{
				((BlueprintPart)(ByValue<BlueprintPart>)obj).WriteTo(writer, progressTracker);
				return;
			}

			BlueprintPart part = (BlueprintPart)obj;
			ObjectID partID = (part != null ? part.LastObjectID.Value : ObjectID.None);
			writer.Write(partID);
		}

		public bool CanRead(Type type)
		{
			return (
				type == typeof(BlueprintPart) ||
				type == typeof(ByValue<BlueprintPart>));
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			if(type == typeof(ByValue<BlueprintPart>))
				return (ByValue<BlueprintPart>)new BlueprintPart(reader);
			
			ObjectID partID = reader.Read<ObjectID>();
			if(partID != ObjectID.None)
			{
				BlueprintPart part;
				if(_game.TryGetObjectByID(partID, out part))
					return part;
			}

			return null;
		}
	}
}
