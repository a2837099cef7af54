/*
 * Binds one text node to the serializer that produced it, so an object can be written back into
 * that node and its whole root document saved.
 */
using System;
using Halfling.Developer.NonGame;
using Halfling.ObjectText;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextObjectSaver : IObjectSaver
	{
		public ObjectTextObjectSaver( IOTNode node, ObjectTextSerializer serializer )
			{ _node = node; _serializer = serializer; }

		public void Write( object obj, Type type, IOTFormatter formatter = null )
		{
			_serializer.Write( _node, obj, type, WriteFlags.None, null );
			if ( formatter != null )
				_node.Format( formatter );
		}

		public void SaveFiles()
		{
			_node.OriginalRoot.SaveAll();
		}
	}
}
