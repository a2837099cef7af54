using System;

namespace Halfling.ObjectText
{
    /// <summary>
    /// Represents a symbolic link to an object within an OTFile.
    /// </summary>
    public partial class OTSymLink
    {
        /// <summary>
        /// Creates a new OTSymLink to the specified object in the specified root node.
        /// </summary>
        /// <param name="root">The root node.</param>
        /// <param name="path">
        /// The object to return.
        /// Use ':' to index a map's key with the specified name,
        /// '@' to index a map's value with the specified name,
        /// or '#' to index a list with the specified index.
        /// 
        /// The $ character lets you index the root object directly.
        /// The ~ character lets you reference the root object of the file this symlink is contained within.
        /// Symlinks like '~' and '$' are useful for specifying things like 'type' for polymorphic deserialization.
        /// 
        /// You can chain these together into more complicated search paths.
        /// For example: 
        /// "items:RedPotion" searches for a root tag named 'items' with a map that containts a key named 'RedPotion'.
        /// "items:RedPotion@health" does the same, but finds the 'health' value contained within 'RedPotion'
        /// "items:#0" searches for a list named 'items'.
        /// "items:#0#0" searches for a list named 'items' and returns the first element which is also a list.
        /// "[#0]items:#0#0" does not start with a root tag, and instead searches for the first node with a top-level list that also has zero indentation.
        /// "$type" searches for a root tag named 'type' with no maps, sets, or lists before it.
        /// "~ObjectName" indicates that, assuming the current file has a different root, itself is the object to search for.
        /// "~$type" is the same as above, but the root is ~.
        /// 
        /// The above mentioned node searches all start from the top of the file (via FileRoot).
        /// If you want to specify a different starting location, pass a different root.
        /// Use '.' to start from the root object of the specified root and '^' to start from the parent of the specified root.
        /// 
        /// You can chain these together into more complicated search paths.
        /// For example: 
        /// "^parentObject.childObject" searches for node 'parentObject' starting at the parent of 'root'. This node is then used
        /// as the new root object, so finding 'childObject' is searched for in that node.
        /// 
        /// These are the only shorthand relative nodes supported.
        /// </param>
        public OTSymLink(IOTNode root, string path)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            _root = root;
            _path = path;
        }

        /// <summary>
        /// Creates a new OTSymLink to the specified object in the same file the object is contained within.
        /// </summary>
        /// <param name="node">The node to link to.</param>
        public OTSymLink(IOTNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            _root = node.FileRoot;
            if (_root == null)
            {
                throw new ArgumentException("The specified node is not in an OTFile.", "node");
            }

            _path = node.PathInFile;
        }

        /// <summary>
        /// Gets the node this symbolic link refers to.
        /// </summary>
        /// <returns>The node at the path specified in this symbolic link, starting at the root also specified in this symbolic link.</returns>
        public IOTNode GetNode()
        {
            return _root.FindAtPath(_path);
        }

        /// <summary>
        /// Attempts to get the node that this symobilic link refers to.
        /// </summary>
        /// <param name="node">(OUTPUT) The found node.</param>
        /// <returns>True if the node was found, false if it wasn't.</returns>
        public bool TryGetNode(out IOTNode node)
        {
            return _root.TryFindAtPath(_path, out node);
        }

        /// <summary>
        /// Compares to the specified other link for equality.
        /// </summary>
        /// <param name="other">The other OTSymLink to compare against.</param>
        public bool Equals(OTSymLink other)
        {
            if ((object)other == null)
                return false;
            return Object.Equals(_root, other._root) && String.Equals(_path, other._path);
        }
        
        /// <summary>
        /// Compares against the specified object for equality.
        /// </summary>
        /// <param name="obj">The object to compare against.</param>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is OTSymLink && Equals((OTSymLink)obj);
        }

        /// <summary>
        /// Gets a hash code for this symoblic link.
        /// </summary>
        /// <returns>A hash code for this symbolic link.</returns>
        public override int GetHashCode()
        {
            return _root.GetHashCode() * 397 ^ _path.GetHashCode();
        }

        /// <summary>
        /// Gets a string comprised of the file's path and the path within the file.
        /// </summary>
        /// <returns>A string with the file's path and the path within that file concatenated together.</returns>
        public override string ToString()
        {
            return String.Format("{0}/{1}", _root.PathWithFile, _path);
        }

        /// <summary>
        /// Compares two symbolic links for equality.
        /// </summary>
        /// <param name="left">The left symbolic link.</param>
        /// <param name="right">The right symbolic link.</param>
        /// <returns>True if the two symbolic links are equal, false otherwise.</returns>
        public static bool operator ==(OTSymLink left, OTSymLink right)
        {
            if ((object)left == null)
                return (object)right == null;
            return left.Equals(right);
        }

        /// <summary>
        /// Compares two symbolic links for inequality.
        /// </summary>
        /// <param name="left">The left symbolic link.</param>
        /// <param name="right">The right symbolic link.</param>
        /// <returns>False if the two symbolic links are equal, true otherwise.</returns>
        public static bool operator !=(OTSymLink left, OTSymLink right)
        {
            return !(left == right);
        }
    }
}
