/*
 * Adapts the generic path-based serializer to OBNode trees, where source, destination and symlink
 * are all the same OBNode type. Paths resolve through ExistsAtPath, TryGetAtPath and MakeAtPath,
 * and a null value is a node whose NodeType is Null. Tracking keys, generic keys and symlinks are
 * the node itself. A repeated reference is written by turning the destination into a link to the
 * earlier node, and read back through FinalLinkTarget. No object saver is supplied, and
 * MemoryStream and BinaryReader become allowed constructor parameters, built over the node's raw
 * Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling.ObjectBits;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectBits
{
	public class ObjectBitsSerializer :
		BasePathSerializer
		<
		ObjectBitsSerializer,
		OBNode,
		OBNode,
		OBNode,
		IObjectBitsSerializable,
		IObjectBitsSerializer,
		IObjectBitsDeserializer,
		IObjectBitsContentDeserializable,
		IObjectBitsContentDeserializer,
		ObjectBitsConstructorAttribute
		>
	{
		public ObjectBitsSerializer( bool registerDefaults = true )
			: base ( registerDefaults )
		{ }

		public ObjectBitsSerializer( ObjectBitsSerializer baseSerializer )
			: base( baseSerializer )
		{ }

		/// <summary>
		/// The name is only the node type, so messages built from it show the kind of node, not
		/// where it sits.
		/// </summary>
		protected override string GetSourceName( OBNode source )
		{
			return source.NodeType.ToString();
		}

		protected override string GetDestName( OBNode dest )
		{
			return dest.NodeType.ToString();
		}

		protected override bool SourceHasPath( OBNode source, string path )
		{
			return source.ExistsAtPath( path );
		}

		protected override bool SourceHasPaths( OBNode source, List<string> paths )
		{
			// True if any alias exists; an empty list gives false, because Any over no items is
			// false.
			return paths.Any( source.ExistsAtPath );
		}

		protected override OBNode GetSourceAtPath( OBNode source, string path )
		{
			if ( source.TryGetAtPath( path, out OBNode ret ) )
				return ret;
			throw new DeserializeException( "Unable to find child node \"" + path + "\"." );
		}

		/// <summary>
		/// One path goes to GetSourceAtPath so its own message is kept. With several paths, aliases
		/// are tried in list order and the first match wins; for ["pos", "position"] with both
		/// present, "pos" is returned. The failure message names only paths[0].
		/// </summary>
		protected override OBNode GetSourceAtPaths( OBNode source, List<string> paths )
		{
			if ( paths.Count == 0 )
				throw new ArgumentException( "Must specify at least one path." );

			if ( paths.Count == 1 )
				return GetSourceAtPath( source, paths[0] );

			foreach ( string path in paths )
			{
				if ( source.TryGetAtPath( path, out OBNode ret ) )
					return ret;
			}

			throw new DeserializeException( "Unable to find child node \"" + paths[0] + "\" or any of its aliases." );
		}

		protected override OBNode MakeDestAtPath( ref OBNode dest, string path )
		{
			return dest.MakeAtPath( path );
		}

		protected override bool SourceIsNull( OBNode source )
		{
			return source.NodeType == OBNodeType.Null;
		}

		protected override bool TryPutNullToDest( ref OBNode dest )
		{
			// The node is changed in place, so the ref is not reassigned and the call always
			// reports success.
			dest.ChangeToNull();
			return true;
		}

		protected override object GetSourceTrackingKey( OBNode source )
		{
			return source;
		}

		protected override object GetDestTrackingKey( OBNode dest )
		{
			return dest;
		}

		protected override void PutTrackingKeyToDest( ref OBNode dest, object trackingKey )
		{
			// The cast relies on the key being a node from GetDestTrackingKey, which returns the
			// destination node itself.
			dest.ChangeToLink( (OBNode)trackingKey );
		}

		protected override object GetGenericSourceKey( OBNode source )
		{
			return source;
		}

		protected override object GetGenericDestKey( OBNode dest )
		{
			return dest;
		}

		protected override OBNode GetSymlinkForDest( OBNode dest )
		{
			return dest;
		}

		protected override OBNode GetDestFromSymlink( OBNode symlink )
		{
			return symlink;
		}

		protected override OBNode DereferenceSource( OBNode source )
		{
			// Follows any chain of links to the node that holds the value.
			return source.FinalLinkTarget;
		}

		protected override IObjectSaver CreateObjectSaverForSource( OBNode source )
		{
			// No saver exists for this format, so callers receive null.
			return null;
		}

		protected override IObjectSaver CreateObjectSaverForDest( OBNode dest )
		{
			return null;
		}

		protected override ObjectBitsSerializer CreateNewSerializer( bool registerDefaults )
		{
			return new ObjectBitsSerializer( registerDefaults );
		}

		protected override ObjectBitsSerializer CreateNewSerializer( ObjectBitsSerializer baseSerializer )
		{
			return new ObjectBitsSerializer( baseSerializer );
		}

		protected override bool AllowsConstructorParameterType( Type argType )
		{
			return base.AllowsConstructorParameterType( argType )
					|| argType == typeof(MemoryStream)
					|| argType == typeof(BinaryReader);
		}

		protected override bool TryGetConstructorArgument( Type argType, OBNode source, ProgressTracker pt, out object arg )
		{
			// Each request builds a new stream over source.Data, starting at position zero, so
			// constructors never share a read position.
			if ( argType == typeof( MemoryStream ) )
			{
				// NOTE: this ignores any progress tracker passed in

				arg = new MemoryStream( source.Data );
				return true;
			}
			else if ( argType == typeof( BinaryReader ) )
			{
				// NOTE: this ignores any progress tracker passed in

				arg = new BinaryReader( new MemoryStream( source.Data ) );
				return true;
			}

			return base.TryGetConstructorArgument( argType, source, pt, out arg );
		}
	}
}
