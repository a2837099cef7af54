using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.DefaultSerializers;

[DefaultSerializer]
public class ArraySerializer : IBinarySerializer, IObjectTextSerializer, IBinaryDeserializer, IObjectTextDeserializer
{
    public bool CanWrite(Type type)
    {
        return type.IsSubclassOf(typeof(Array));
    }

    public void Write(BinarySerializer s, BinaryWriter writer, object obj, Type type, ProgressTracker progressTracker)
    {
        Array arr = (Array)obj;
        for (int i = 0; i < arr.Rank; ++i)
        {
            writer.WriteVariableLength((uint)arr.GetLength(i));
        }
        DumpArray(writer, arr, type.GetElementType(), s, [], arr.Rank, progressTracker);
    }

    public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
    {
        Array arr = (Array)obj;
        DumpArray(node, arr, type.GetElementType(), s, [], arr.Rank, progressTracker);
    }

    public bool CanRead(Type type)
    {
        return type.IsSubclassOf(typeof(Array));
    }

    public object Read(BinarySerializer s, BinaryReader reader, Type type, ProgressTracker progressTracker)
    {
        int rank = type.GetArrayRank();
        int[] dimensions = new int[rank];
        for (int i = 0; i < rank; ++i)
        {
            uint length = reader.ReadVariableLengthUInt32();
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

    public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
    {
        if (node is not List listNode)
        {
            throw new DeserializeException($"Cannot read array from non-List node at path \"{node.FullPath}\".");
        }
        
        int rank = type.GetArrayRank();
        int[] dimensions = new int[rank];
        for (int i = 0; i < rank; ++i)
        {
            dimensions[i] = -1;
        }

        GetArrayRankSizes(listNode, 0, rank, dimensions);
        Array arr = Array.CreateInstance(type.GetElementType(), dimensions);
        FillArrayRanks(arr, type.GetElementType(), s, listNode, [], rank, progressTracker);
        
        return arr;
    }

    private static void DumpArray(INode curNode, Array a, Type elementType, ObjectTextSerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            serializer.Write(curNode, a.GetValue([.. curIndices]), elementType, pt: pt);
            return;
        }

        List l = Halfling.ObjectText.List.Replace(curNode, a.GetLength(curIndices.Count));

        pt?.PushSlice(1, curIndices.Count);
        
        curIndices.Add(0);
        for (int i = 0; i < a.GetLength(curIndices.Count - 1); ++i)
        {
            var n = l[i];
            curIndices[curIndices.Count - 1] = i;
            DumpArray(n, a, elementType, serializer, curIndices, numRanks, pt);
        }
        curIndices.RemoveAt(curIndices.Count - 1);
        pt?.PopSlice();
    }

    private static void DumpArray(BinaryWriter writer, Array arr, Type elementType, BinarySerializer serializer, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            serializer.Write(writer, arr.GetValue([.. curIndices]), elementType, pt: pt);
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

    private static void GetArrayRankSizes(List curNode, int curRank, int numRanks, int[] curSizes)
    {
        // Check if this rank has already been measured
        if (curSizes[curRank] != -1)
        {
            // Ensure that the number of children this node have matches the expectation
            if (curNode.Count != curSizes[curRank])
            {
                throw new DeserializeException(
                    $"Array size mismatch at node at path \"{curNode.FullPath}\" for rank {curRank}.");
            }
        }

        // Set the size of this node array
        curSizes[curRank] = curNode.Count;

        // Iterate over this node array, for each node:
        // - Ensure it's a List
        // - Iterate rank
        if (curRank < numRanks - 1)
        {
            foreach (var node in curNode)
            {
                if (node is not List listNode)
                {
                    throw new DeserializeException(
                        $"Cannot read array from non-List node at path \"{curNode.FullPath}\".");
                }

                GetArrayRankSizes(listNode, curRank + 1, numRanks, curSizes);
            }
        }
    }

    private static void FillArrayRanks(Array a, Type elementType, ObjectTextSerializer serializer, INode curNode, List<int> curIndices, int numRanks, ProgressTracker pt)
    {
        if (curIndices.Count == numRanks)
        {
            // we're at the lowest depth of the array so far
            // resume parsing as this type and repeat in reverse order
            a.SetValue(serializer.Read(curNode, elementType, pt: pt), [.. curIndices]);
            return;
        }

        if (curNode is not List lNode)
        {
            throw new DeserializeException(
                $"Cannot read array from non-List node at path \"{curNode.FullPath}\".");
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
            a.SetValue(serializer.Read(reader, elementType, pt: pt), [.. curIndices]);
            return;
        }
        
        pt?.PushSlice(1, curIndices.Count);

        curIndices.Add(0);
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
