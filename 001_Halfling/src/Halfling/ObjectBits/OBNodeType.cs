namespace Halfling.ObjectBits
{
    /// <summary>
    /// Specifies the type of contents of an object bits node.
    /// </summary>
    public enum OBNodeType
    {
        /// <summary>
        /// No associated data is determined by the constructing program.
        /// </summary>
        Unset,
        /// <summary>
        /// Opaque data is represented as an arbitrary byte array. The program accessing the data is required to know beforehand the nature and structure of the data, and thus must know how to properly interpret the data produced by the program that constructed this node.
        /// </summary>
        Data,
        /// <summary>
        /// Array-like list of additional child <see cref="OBNode"/>s. The children can be indexed by integer values.
        /// </summary>
        ChildList,
        /// <summary>
        /// Dictionary-like mapping of additional distinctly labeled child <see cref="OBNode"/>s. The children can be indexed by the unique string keys that identify them.
        /// </summary>
        ChildMap,
        /// <summary>
        /// The instance corresponding to this node references a separate external instance of <see cref="OBNode"/>.
        /// </summary>
        Link,
        /// <summary>
        /// This node represents a null object. This is not to be confused with the C# <c>null</c> keyword.
        /// </summary>
        Null,
        /// <summary>
        /// Only in a stream: marks a node written before, given by its index.
        /// </summary>
        Reference
    }
}
