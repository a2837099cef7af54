/*
 * Writes and reads values declared as Command by storing a CommandType tag under "Type" and then
 * the command object, and on reading it rebuilds the matching subclass through its reader
 * constructor. The tag must come first, because Read picks the constructor from it.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Commands {
	[DefaultSerializer]
	internal class CommandSerializer:IGenericSerializer, IGenericDeserializer {
		public bool CanWrite(Type type) {
			return type==typeof(Command);
		}

		public void Write(GenericSerialWriter writer,
											object obj,
											Type type,
											ProgressTracker progressTracker) {
			CommandType commandType;
			// A null command writes only the None tag, which Read turns back into null.
			if(obj==null) {
				commandType=CommandType.None;
			}else if(obj is MoveCommand) {
				commandType=CommandType.Move;
			}else if(obj is AttackCommand) {
				commandType=CommandType.Attack;
			} else {
				// Only move and attack commands have tags; any other subclass is rejected.
				throw new NotSupportedException("Unable to serialize command of type '"+obj.GetType()+"'.");
			}
			writer.Write("Type", commandType);
			if(obj!=null) {
				writer.Write(obj);
			}
		}

		public bool CanRead(Type type) {
			return type==typeof(Command);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			CommandType commandType=reader.Read<CommandType>("Type");
			switch(commandType) {
			case CommandType.None:
				return null;
			case CommandType.Move:
				return new MoveCommand(reader);
			case CommandType.Attack:
				return new AttackCommand(reader);
			default:
				throw new NotSupportedException("Unable to deserialize command of type '"+commandType+"'.");
			}
		}
	}
}
