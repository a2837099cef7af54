/*
 * Converts UInt32 values for the binary, object-bits and object-text serializers. Binary and
 * object-bits nodes store the four raw bytes, while text nodes hold decimal text in the invariant
 * culture, and each Read undoes its matching Write.
 */
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Halfling.Serialization.DefaultSerializers {
    [DefaultSerializer]
    public class UInt32Serializer : IBinarySerializer {
        public bool CanWrite(Type type) {
            return type == typeof(UInt32);
        }

        /// <summary>
        /// BinaryWriter stores the value as four little-endian bytes, which ReadUInt32 reads back
        /// in Read.
        /// </summary>
        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
            => writer.Write((UInt32) obj);

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker) {
            using (var writer = node.GetDataWriter()) {
                writer.Write((UInt32) obj);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker) {
            // The invariant culture keeps the text as plain digits, such as 4294967295, whatever
            // the machine's locale.
            OTFieldNode.Replace(node, ((UInt32) obj).ToString(CultureInfo.InvariantCulture));
        }

        public bool CanRead(Type type) {
            return type == typeof(UInt32);
        }

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
            => reader.ReadUInt32();

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker) {
            return node.GetDataReader().ReadUInt32();
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker) {
            if (node is OTFieldNode f) {
                // Text outside 0 to 4294967295, such as 4294967296 or -1, makes UInt32.Parse throw
                // its own exception rather than a DeserializeException.
                return UInt32.Parse(f.Value, CultureInfo.InvariantCulture);
            }

            // Any node that is not a field node ends here, with its path in the error message.
            throw new DeserializeException($"Cannot read uint from non-Field node at path \"{node.PathWithFile}\".");
        }
    }
}
