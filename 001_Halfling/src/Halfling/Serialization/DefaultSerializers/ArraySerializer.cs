/*
 * Serializes arrays of any rank in three formats: a binary stream, an object-text tree and an
 * object-bits tree. Writing recurses through DumpArray with one shared list of indices that grows
 * by one entry per rank. Each element is written with the array's element type once the list holds
 * an index for every rank. Reading first works out the length of every rank, creates the array
 * with Array.CreateInstance, then fills it through FillArrayRanks in the same row-major order.
 * Only the binary form stores the lengths explicitly; the tree forms express them as nested lists,
 * one level per rank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using Halfling.IO;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers;

[DefaultSerializer]
public class ArraySerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
{
    public bool CanWrite(Type type)
    {
        // Matches array types such as int[] or string[,], but not System.Array itself, since a
        // type is not a subclass of itself.
        return type.IsSubclassOf(typeof(Array));
    }

    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
    {
        Array arr = (Array)obj;
        // The binary form has no nesting, so every rank length is written first; a 2×3 array
        // writes 2 and 3, then six elements in the order [0,0], [0,1], [0,2], [1,0], [1,1], [1,2].
        for (int i = 0; i < arr.Rank; ++i)
        {
            writer.WriteVariableLength((uint)arr.GetLength(i));
        }
        DumpArray(writer, arr, type.GetElementType(), s, [], arr.Rank, progressTracker);
    }

    public void Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
    {
        Array arr = (Array)obj;
        DumpArray(node, arr, type.GetElementType(), s, [], arr.Rank, progressTracker);
    }

    public void Write(ObjectBitsSerializer s, OBNode node, object obj, Type type, ProgressTracker progressTracker)
    {
        Array arr = (Array)obj;
        DumpArray(node, arr, type.GetElementType(), s, [], arr.Rank, progressTracker);
    }

    public bool CanRead(Type type)
    {
        return type.IsSubclassOf(typeof(Array));
    }

    public object Read(ObjectBitsSerializer s, OBNode node, Type type, ProgressTracker progressTracker)
    {
        int rank = type.GetArrayRank();
        int[] dimensions = new int[rank];
        // Lengths are probed by following only the first child at each level: for
        // [[a,b,c],[d,e,f]], level 0 has 2 children and the first of them has 3, giving dimensions
        // {2, 3}.
        OBNode cur = node.FinalLinkTarget;
        for (int i = 0; i < rank; ++i)
        {
            if (cur == null || cur.NodeType != OBNodeType.ChildList)
            {
                throw new DeserializeException($"Cannot read rank {i} of an array from a non-list OBNode.");
            }
            dimensions[i] = cur.ChildCount;
            cur = cur.ChildCount > 0 ? cur[0].FinalLinkTarget : null;
            // An empty list leaves nothing to descend into, so the lower ranks get length 0; an
            // empty outer list for a rank-2 array yields a 0×0 array.
            if (cur == null && i < rank - 1)
            {
                for (int j = i + 1; j < rank; ++j)
                    dimensions[j] = 0;
                break;
            }
        }
        Array arr = Array.CreateInstance(type.GetElementType(), dimensions);
        FillArrayRanks(arr, type.GetElementType(), s, node, [], rank, progressTracker);
        return arr;
    }

    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
    {
        int rank = type.GetArrayRank();
        int[] dimensions = new int[rank];
        for (int i = 0; i < rank; ++i)
        {
            uint length = reader.ReadVariableLengthUInt32();
            // The length arrives unsigned, and values above int.MaxValue would turn negative when
            // cast, so they are rejected here.
            if (length > int.MaxValue)
            {
                throw new DeserializeException($"Array length {length} for rank {i} is out of range.");
            }
            dimensions[i] = (int)length;
        }
        Array arr = Array.CreateInstance(type.GetElementType(), dimensions);
        FillArrayRanks(arr, type.GetElementType(), s, reader, [], dimensions, progressTracker);
        return arr;
    }

    public object Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
    {
        if (node is not OTListNode listNode)
        {
            throw new DeserializeException($"Cannot read array from non-List node at path \"{node.PathWithFile}\".");
        }
        
        int rank = type.GetArrayRank();
        int[] dimensions = new int[rank];
        for (int i = 0; i < rank; ++i)
        {
            // -1 marks a rank as not yet measured, so GetArrayRankSizes can tell the first
            // measurement apart from later ones that must match it.
            dimensions[i] = -1;
        }

        GetArrayRankSizes(listNode, 0, rank, dimensions);
        // Ranks below an empty list are never reached and stay at -1; they become 0 so that
        // CreateInstance gets a valid length.
        for (int i = 0; i < rank; ++i)
        {
            if (dimensions[i] == -1)
                dimensions[i] = 0;
        }
        Array arr = Array.CreateInstance(type.GetElementType(), dimensions);
        FillArrayRanks(arr, type.GetElementType(), s, listNode, [], rank, progressTracker);
        
        return arr;
    }

    private static void DumpArray(IOTNode curNode, Array a, Type elementType, ObjectTextSerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        // Once there is an index for every rank, the current node holds a single element rather
        // than another list.
        if (curIndices.Count == numRanks)
        {
            // [.. curIndices] copies the index stack into the int[] that GetValue takes.
            serializer.Write(curNode, a.GetValue([.. curIndices]), elementType, progressTracker: pt);
            return;
        }

        // The node is replaced by a list sized to the length of the rank now being written, and
        // each entry of that list receives one sub-array or element.
        OTListNode l = OTListNode.Replace(curNode, a.GetLength(curIndices.Count));

        // Each recursion level pushes a progress slice before its loop and pops it after, so the
        // tracker's slices stay balanced.
        pt?.PushSlice(1, curIndices.Count);
        
        curIndices.Add(0);
        for (int i = 0; i < a.GetLength(curIndices.Count - 1); ++i)
        {
            var n = l[i];
            curIndices[curIndices.Count - 1] = i;
            DumpArray(n, a, elementType, serializer, curIndices, numRanks, pt);
        }
        // Popping the index restores the list to the caller's depth, because every recursion level
        // shares the same list.
        curIndices.RemoveAt(curIndices.Count - 1);
        pt?.PopSlice();
    }

    private static void DumpArray(BinaryWriter writer, Array arr, Type elementType, BinarySerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            serializer.Write(writer, arr.GetValue([.. curIndices]), elementType, progressTracker: pt);
            return;
        }

        pt?.PushSlice(1, curIndices.Count);
        
        curIndices.Add(0);
        for (int i = 0; i < arr.GetLength(curIndices.Count - 1); ++i)
        {
            curIndices[curIndices.Count - 1] = i;
            DumpArray(writer, arr, elementType, serializer, curIndices, numRanks, pt);
        }

        curIndices.RemoveAt(curIndices.Count - 1);
        // arrays don't terminate
        
        pt?.PopSlice();
    }

    private static void DumpArray(OBNode curNode, Array a, Type elementType, ObjectBitsSerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            serializer.Write(curNode, a.GetValue([.. curIndices]), elementType, progressTracker: pt);
            return;
        }

        // Each rank becomes a child list with one new child node per index, appended in index
        // order.
        curNode.ChangeToChildList();
        curIndices.Add(0);
        for (int i = 0; i < a.GetLength(curIndices.Count - 1); ++i)
        {
            var n = new OBNode();
            curNode.AddChild(n);
            curIndices[curIndices.Count - 1] = i;
            DumpArray(n, a, elementType, serializer, curIndices, numRanks, pt);
        }
        curIndices.RemoveAt(curIndices.Count - 1);
    }

    private static void FillArrayRanks(Array a, Type elementType, ObjectBitsSerializer serializer, OBNode curNode, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            a.SetValue(serializer.Read(curNode, elementType, progressTracker: pt), [.. curIndices]);
            return;
        }

        // The child count of the linked target node decides how many indices are filled at this
        // rank.
        OBNode lNode = curNode.FinalLinkTarget;
        curIndices.Add(0);
        for (int i = 0; i < lNode.ChildCount; ++i)
        {
            curIndices[curIndices.Count - 1] = i;
            FillArrayRanks(a, elementType, serializer, lNode[i], curIndices, numRanks, pt);
        }
        curIndices.RemoveAt(curIndices.Count - 1);
    }

    /// <summary>
    /// Walks every sub-list recursively and records each rank's length, so all rows must agree: for
    /// [[1,2],[3]], rank 1 is measured as 2 from the first row, and the second row's 1 throws.
    /// </summary>
    private static void GetArrayRankSizes(OTListNode curNode, int curRank, int numRanks, int[] curSizes)
    {
        // Check if this rank has already been measured
        if (curSizes[curRank] != -1)
        {
            // Ensure that the number of children this node have matches the expectation
            if (curNode.Count != curSizes[curRank])
            {
                throw new DeserializeException(
                    $"Array size mismatch at node at path \"{curNode.PathWithFile}\" for rank {curRank}.");
            }
        }

        // Set the size of this node array
        curSizes[curRank] = curNode.Count;

        // Iterate over this node array, for each node:
        // - Ensure it's a List
        // - Iterate rank
        if (curRank < numRanks - 1)
        {
            // Children are only inspected for ranks above the last; at the last rank they are
            // elements, which FillArrayRanks reads later.
            foreach (var node in curNode)
            {
                if (node is not OTListNode listNode)
                {
                    throw new DeserializeException(
                        $"Cannot read array from non-List node at path \"{curNode.PathWithFile}\".");
                }

                GetArrayRankSizes(listNode, curRank + 1, numRanks, curSizes);
            }
        }
    }

    private static void FillArrayRanks(Array a, Type elementType, ObjectTextSerializer serializer, IOTNode curNode, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            // we're at the lowest depth of the array so far
            // resume parsing as this type and repeat in reverse order
            a.SetValue(serializer.Read(curNode, elementType, progressTracker: pt), [.. curIndices]);
            return;
        }

        // Any non-leaf entry that is not a list, such as a bare field where a row was expected,
        // stops the read with an exception.
        if (curNode is not OTListNode lNode)
        {
            throw new DeserializeException(
                $"Cannot read array from non-List node at path \"{curNode.PathWithFile}\".");
        }

        pt?.PushSlice(1, lNode.Count);
        
        curIndices.Add(0);
        for (int i = 0; i < lNode.Count; ++i)
        {
            curIndices[curIndices.Count - 1] = i;
            FillArrayRanks(a, elementType, serializer, lNode[i], curIndices, numRanks, pt);
        }

        curIndices.RemoveAt(curIndices.Count - 1);
        // arrays don't terminate
        
        pt?.PopSlice();
    }

    private static void FillArrayRanks(Array a, Type elementType, BinarySerializer serializer, BinaryReader reader,
        List<int> curIndices, int[] dimensions, ProgressTracker pt)
    {
        if (curIndices.Count == dimensions.Length)
        {
            a.SetValue(serializer.Read(reader, elementType, progressTracker: pt), [.. curIndices]);
            return;
        }
        
        pt?.PushSlice(1, curIndices.Count);

        curIndices.Add(0);
        // The binary stream has no structure to count, so the loop bounds come from the lengths
        // read earlier, and elements are consumed in the order Write produced them.
        for (int i = 0; i < dimensions[curIndices.Count - 1]; ++i)
        {
            curIndices[curIndices.Count - 1] = i;
            FillArrayRanks(a, elementType, serializer, reader, curIndices, dimensions, pt);
        }
        curIndices.RemoveAt(curIndices.Count - 1);
        // arrays don't terminate
        
        pt?.PopSlice();
    }
}
