/*
 * Converts arrays of any rank to and from binary streams and object-text nodes by walking every
 * index combination recursively. Each direction keeps one shared List<int> of current indices: a
 * level appends a slot, loops over its rank, and removes the slot on return, so when the list
 * holds one index per rank the element itself is written or read through the serializer for the
 * element type. The binary form is the length of each rank followed by the elements in row-major
 * order; the text form is nested Lists, one level per rank. Progress slices are pushed and popped
 * in pairs around each level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>Default serializer for Arrays.</summary>
    [DefaultSerializer]
    public class ArraySerializer
        :
            IBinarySerializer,
            IObjectTextSerializer,
            IBinaryDeserializer,
            IObjectTextDeserializer
    {
        /// <summary>
        /// IsSubclassOf(Array) holds for every concrete array type of any rank, but not for Array
        /// itself; an array of arrays matches too, with its inner arrays written as elements.
        /// </summary>
        public bool CanWrite(Type type) => type.IsSubclassOf(typeof(Array));

        public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            var array = (Array)obj;

            // Write the length of each rank first
            for (int i = 0; i < array.Rank; i++)
                writer.WriteVariableLength((uint)array.GetLength(i));

            // For an int[2,3] the stream holds 2, 3, then elements
            // [0,0],[0,1],[0,2],[1,0],[1,1],[1,2], the last index varying fastest.
            DumpArray(writer, array, type.GetElementType(), s, new List<int>(), array.Rank, progressTracker);
        }

        public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            var array = (Array)obj;
            // No lengths are written in text form; the counts of the nested lists carry them.
            DumpArray(node, array, type.GetElementType(), s, new List<int>(), array.Rank, progressTracker);
        }

        private static void DumpArray(INode curNode, Array a, Type elementType, ObjectTextSerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
        {
            // Once every rank has an index, the node for this position receives the element
            // itself.
            if (curIndices.Count == numRanks)
            {
                serializer.Write(curNode, a.GetValue(curIndices.ToArray()), elementType, progressTracker: pt);
                return;
            }

            // The node is replaced by a List with one child per index of this rank; each child is
            // then filled by the recursive call.
            var curList = List.Replace(curNode, a.GetLength(curIndices.Count));
            if (pt != null) pt.PushSlice(1, curIndices.Count);
            curIndices.Add(0);
            for (int i = 0; i < a.GetLength(curIndices.Count - 1); i++)
            {
                var newCurrent = curList[i];
                curIndices[curIndices.Count - 1] = i;
                DumpArray(newCurrent, a, elementType, serializer, curIndices, numRanks, pt);
            }
            curIndices.RemoveAt(curIndices.Count - 1);
            if (pt != null) pt.PopSlice();
        }

        private static void DumpArray(BinaryWriter writer, Array a, Type elementType, BinarySerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
        {
            // Once every rank has an index, the element is appended to the stream.
            if (curIndices.Count == numRanks)
            {
                serializer.Write(writer, a.GetValue(curIndices.ToArray()), elementType, progressTracker: pt);
                return;
            }
            if (pt != null) pt.PushSlice(1, curIndices.Count);
            curIndices.Add(0);
            for (int i = 0; i < a.GetLength(curIndices.Count - 1); i++)
            {
                curIndices[curIndices.Count - 1] = i;
                DumpArray(writer, a, elementType, serializer, curIndices, numRanks, pt);
            }
            curIndices.RemoveAt(curIndices.Count - 1);
            if (pt != null) pt.PopSlice();
        }

        public bool CanRead(Type type) => type.IsSubclassOf(typeof (Array));

        public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
        {
            // The rank count comes from the requested type, not the stream, so it must equal the
            // rank that was written or the lengths read below will be wrong.
            int numRanks = type.GetArrayRank();
            int[] dimensions = new int[numRanks];                                   
            for (int i = 0; i < numRanks; i++)
                dimensions[i] = (int)reader.ReadVariableLengthUInt32();
            var a = Array.CreateInstance(type.GetElementType(), dimensions);

            FillArrayRanks(a, type.GetElementType(), s, reader, new List<int>(), dimensions, progressTracker);

            return a;
        }

        public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
        {
            var list = node as List;
            if (list == null) throw new DeserializeException("Cannot read array from non-List node at path \"" + node.FullPath + "\".");

            int numRanks = type.GetArrayRank();
            int[] dimensions = new int[numRanks];

            // Find dimension sizes
            for (int i = 0; i < numRanks; i++) dimensions[i] = -1;
            // -1 marks a rank whose size has not been seen yet; if the outer list is empty the
            // deeper ranks are never visited and stay -1, so the next line turns them to 0 (an
            // empty list read as int[,] gives a 0×0 array).
            GetArrayRankSizes(list, 0, numRanks, dimensions);
            for (int i = 0; i < numRanks; i++) if (dimensions[i] == -1) dimensions[i] = 0;

            var a = Array.CreateInstance(type.GetElementType(), dimensions);

            // The element type is taken from the requested type, so each leaf node is read as that
            // type.
            FillArrayRanks(a, type.GetElementType(), s, list, new List<int>(), numRanks, progressTracker);

            return a;
        }

        /// <summary>
        /// Visits every list at each rank: the first list seen at a rank fixes that rank's size and
        /// any later list at the same rank must match. For int[,] the text [[1,2],[3]] sets rank 1
        /// to 2, then meets a count of 1 and throws.
        /// </summary>
        private static void GetArrayRankSizes(List curNode, int curRank, int numRanks, int[] curSizes)
        {
            // Check length.
            if (curSizes[curRank] != -1 && curNode.Count != curSizes[curRank])
                throw new DeserializeException("Array size mismatch at node at path \"" + curNode.FullPath + "\" for rank " + curRank + ".");

            curSizes[curRank] = curNode.Count;

            // Children are only required to be Lists while deeper ranks remain; at the last rank
            // they are elements and are not inspected here.
            if (curRank < numRanks - 1)
                foreach (IListedNode child in curNode)
                {
                    var childL = child as List;
                    if (childL == null) throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");

                    GetArrayRankSizes(childL, curRank + 1, numRanks, curSizes);
                }
        }

        /// <summary>
        /// The loop bound is each list's own count, which GetArrayRankSizes has already checked
        /// against the array's dimensions, so SetValue stays in range.
        /// </summary>
        private static void FillArrayRanks(Array a, Type elementType, ObjectTextSerializer serializer, INode curNode, List<int> curIndices, int numRanks, ProgressTracker pt)
        {
            if (curIndices.Count == numRanks)
            {
                a.SetValue(serializer.Read(curNode, elementType, progressTracker: pt), curIndices.ToArray());
                return;
            }

            var curList = curNode as List;
            if (curList == null) throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode.FullPath + "\".");

            if (pt != null) pt.PushSlice(1, curList.Count);
            curIndices.Add(0);
            for (int i = 0; i < curList.Count; i++)
            {
                curIndices[curIndices.Count - 1] = i;
                FillArrayRanks(a, elementType, serializer, curList[i], curIndices, numRanks, pt);
            }
            curIndices.RemoveAt(curIndices.Count - 1);
            if (pt != null) pt.PopSlice();
        }

        /// <summary>
        /// Loop bounds come from the dimensions read before the array was created, and elements are
        /// read in the same row-major order DumpArray wrote them.
        /// </summary>
        private static void FillArrayRanks(Array a, Type elementType, BinarySerializer serializer, BinaryReader reader, List<int> curIndices, int[] dimensions, ProgressTracker pt)
        {
            if (curIndices.Count == dimensions.Length)
            {
                a.SetValue(serializer.Read(reader, elementType, progressTracker: pt), curIndices.ToArray());
                return;
            }
        
            if (pt != null) pt.PushSlice(1, curIndices.Count);
            curIndices.Add(0);
            for (int i = 0; i < dimensions[curIndices.Count - 1]; i++)
            {
                curIndices[curIndices.Count - 1] = i;
                FillArrayRanks(a, elementType, serializer, reader, curIndices, dimensions, pt);
            }
            curIndices.RemoveAt(curIndices.Count - 1);
            if (pt != null) pt.PopSlice();
        }
    }
}
