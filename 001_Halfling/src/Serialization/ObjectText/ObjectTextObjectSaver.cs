using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// An implementation of <see cref="IObjectSaver"/> that saves an <see cref="object"/> as <see cref="OTObject"/>.
    /// </summary>
    public partial class ObjectTextObjectSaver : IObjectSaver
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node"></param>
        /// <param name="serializer"></param>
        public ObjectTextObjectSaver( IOTNode node, ObjectTextSerializer serializer )
        {
            _node = node;
            _serializer = serializer;
        }

        /// <summary>
        /// Writes an object to relative path.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="formatter"></param>
        public void Write( object obj, System.Type type, IOTFormatter formatter = null )
        {
            _serializer.Write( _node, obj, type, WriteFlags.None );

            if( formatter != null )
            {
                _node.Format( formatter );
            }
        }

        /// <summary>
        /// Saves a file.
        /// </summary>
        public void SaveFiles()
        {
            // save relative to original root of node
            _node.OriginalRoot.SaveAll();
        }
    }
}
