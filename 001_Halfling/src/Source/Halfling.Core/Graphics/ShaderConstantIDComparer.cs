/*
 * Supplies the comparer behind ShaderConstantID's static EqualityComparer and Comparer properties
 * as one shared Instance. It compares, hashes and orders by the wrapped number alone, matching the
 * struct's own Equals, GetHashCode and CompareTo.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Halfling;
            
namespace Halfling.Graphics
{
    partial struct ShaderConstantID
    {
        private class ShaderConstantIDComparer
        : IEqualityComparer<ShaderConstantID>, IComparer<ShaderConstantID>
        {

        // Statics
        public static readonly ShaderConstantIDComparer Instance = new ShaderConstantIDComparer();


        // Virtual/Abstract Functions/Methods
        public bool Equals(ShaderConstantID x, ShaderConstantID y)
        {
            return x._id == y._id;
        }

        public int GetHashCode(ShaderConstantID obj)
        {
            return (int)obj._id;
        }
        public int Compare(ShaderConstantID x, ShaderConstantID y)
        {
            return (int)(x._id - y._id);
        }

        } // End nested class ShaderConstantIDComparer
    } // End struct ShaderConstantID
}
