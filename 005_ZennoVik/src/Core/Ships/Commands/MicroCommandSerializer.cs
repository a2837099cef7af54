/*
 * Turns MicroCommand values into the generic serial format and back by writing a "Type" tag before
 * the command's own data, so Read knows which concrete class to build. Write and Read must agree
 * on the tag: None stands for a null command with nothing after it, and PartTarget is followed by
 * the command's fields.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.Binary;

namespace ZennoVik.Ships.Commands {
	[DefaultSerializer]
	class MicroCommandSerializer : IGenericSerializer, IGenericDeserializer {
		public Boolean CanWrite ( Type type ) {
			return type == typeof( MicroCommand );
		}
		public void Write ( GenericSerialWriter writer, Object obj, Type type, ProgressTracker progressTracker ) {
			MicroCommandType commandType;
			if ( obj == null )
				commandType = MicroCommandType.None;
			else if ( obj is PartTargetMicroCommand )
				commandType = MicroCommandType.PartTarget;
			else
				throw new NotSupportedException( "Unable to serialize micro command of type '" + obj.GetType() + "'." );

			// The tag is written even for null, so a reader always finds it first.
			writer.Write( "Type", commandType );

			if ( obj != null )
				writer.Write( obj );
		}

		public Boolean CanRead ( Type type ) {
			return type == typeof( MicroCommand );
		}
		public Object Read ( GenericSerialReader reader, Type type, ProgressTracker progressTracker ) {
			var readType = reader.Read<MicroCommandType>( "Type" );
			switch ( readType ) {
				case MicroCommandType.None:
					return null;
				case MicroCommandType.PartTarget:
					// The rest of the data is handed to the class's reader constructor.
					return new PartTargetMicroCommand( reader );
				default:
					throw new NotSupportedException( "Unable to deserialize micro command of type '" + readType + "'." );
			}
		}
	}
}
