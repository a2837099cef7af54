/*
 * Converts Size to and from binary, ObjectBits and ObjectText forms. The binary and ObjectBits
 * forms store Width and then Height as two 4-byte integers, 8 bytes in all. The text form is
 * either a two-item list or a group keyed Width and Height, and each int is handed back to the
 * ObjectTextSerializer to be written or read.
 */
using System;
using System.Drawing;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    [DefaultSerializer]
    public class SizeSerializer : IBinarySerializer, IObjectBitsSerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectBitsDeserializer, IObjectTextDeserializer
    {
        public bool CanWrite(Type type)
        {
            return type == typeof(Size);
        }

        public void Write(BinarySerializer s, System.IO.BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            Size size = (Size)obj;
            // Width must be written first because Read takes the first Int32 as Width; swapping
            // these two lines would swap the dimensions of every stored size.
            writer.Write(size.Width);
            writer.Write(size.Height);
        }

        public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            // The using block disposes the writer, which flushes all 8 bytes once both integers
            // have been written.
            using (var writer = node.GetDataWriter())
            {
                Size size = (Size)obj;
                writer.Write(size.Width);
                writer.Write(size.Height);
            }
        }

        public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Size size = (Size)obj;

            // A list node keeps its shape: the two values become items "0" and "1", and Read later
            // fetches them by index in that order.
            if (node is OTListNode)
            {
                s.Write(node, "0", size.Width, WriteFlags.None, null);
                s.Write(node, "1", size.Height, WriteFlags.None, null);
            }
            else
            {
                // Any other node is replaced by a group with Width and Height keys; for example,
                // Size(640, 480) gives a group whose Width entry holds 640 and whose Height entry
                // holds 480.
                OTGroupNode grp = OTGroupNode.Replace(node, new string[] { "Width", "Height" }, null);
                s.Write(grp, "Width", size.Width, WriteFlags.None, null);
                s.Write(grp, "Height", size.Height, WriteFlags.None, null);
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Size);
        }

        public object Read(BinarySerializer s, System.IO.BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            // The reads follow the write order: the first Int32 is Width and the second is Height,
            // consuming 8 bytes.
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            return new Size(width, height);
        }

        public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
        {
            var reader = node.GetDataReader();
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            return new Size(width, height);
        }

        public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            // A group node is read by key and a list node by positions 0 and 1. Any other kind of
            // node, such as a single field, throws DeserializeException naming the node's path.
            if (node is OTGroupNode grpNode)
            {
                return new Size()
                {
                    Width = (int)s.Read(grpNode["Width"], typeof(int), ReadFlags.None, null),
                    Height = (int)s.Read(grpNode["Height"], typeof(int), ReadFlags.None, null),
                };
            }
            else if (node is OTListNode lstNode)
            {
                return new Size()
                {
                    Width = (int)s.Read(lstNode[0], typeof(int), ReadFlags.None, null),
                    Height = (int)s.Read(lstNode[1], typeof(int), ReadFlags.None, null),
                };
            }
            else
                throw new DeserializeException(string.Format("Cannot deserialize Size from non-Group/List at path \"{0}\".", node.PathWithFile));
        }
    }
}
