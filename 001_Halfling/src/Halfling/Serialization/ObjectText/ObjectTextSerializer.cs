/*
 * Adapts the generic path-based serializer to IOTNode text trees, where destinations are handed
 * out as OTSymLink wrappers rather than bare nodes. Paths resolve through ExistsAtPath and
 * TryFindAtPath, and a null value is an OTVoidNode. A repeated object is written by replacing the
 * destination with an OTReferenceNode that points at the earlier node; on reading,
 * DereferenceSource follows such references to their final target. Methods that replace a
 * destination take it by ref, because the node is swapped for a new one rather than changed in
 * place. Every node gets an ObjectTextObjectSaver tied to this serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Developer.NonGame;
using Halfling.ObjectText;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectText
{
	public partial class ObjectTextSerializer :
		BasePathSerializer
		<
		ObjectTextSerializer,
		IOTNode,
		IOTNode,
		OTSymLink,
		IObjectTextSerializable,
		IObjectTextSerializer,
		IObjectTextDeserializer,
		IObjectTextContentDeserializable,
		IObjectTextContentDeserializer,
		ObjectTextConstructorAttribute
		>
	{
		public ObjectTextSerializer( bool registerDefaults = true ) : base( registerDefaults )
		{ }

		public ObjectTextSerializer( ObjectTextSerializer baseSerializer ) : base( baseSerializer )
		{ }

		protected override string GetSourceName( IOTNode source )
		{
			// PathWithFile includes the file, so it is used as the name in error messages.
			return source.PathWithFile;
		}

		protected override string GetDestName( IOTNode dest )
		{
			return dest.PathWithFile;
		}

		protected override bool SourceHasPath( IOTNode source, string path )
		{
			return source.ExistsAtPath( path, false );
		}

		protected override bool SourceHasPaths( IOTNode source, List<string> paths )
		{
			return paths.Any( p => source.ExistsAtPath( p, false ) );
		}

		protected override IOTNode GetSourceAtPath( IOTNode source, string path )
		{
			if ( source.TryFindAtPath( path, out IOTNode ret, true ) )
				return ret;
			throw new DeserializeException( "Unable to find node at path \"" + path + "\" relative to \"" + source.PathWithFile + "\"." );
		}

		/// <summary>
		/// One path goes to GetSourceAtPath; otherwise aliases are tried in order and the first
		/// found wins. The failure message names only paths[0], plus the source's location.
		/// </summary>
		protected override IOTNode GetSourceAtPaths( IOTNode source, List<string> paths )
		{
			if ( paths.Count == 0 )
				throw new ArgumentException( "Must specify at least one path." );

			if ( paths.Count == 1 )
				return GetSourceAtPath( source, paths[0] );

			foreach ( string path in paths )
			{
				if ( source.TryFindAtPath( path, out IOTNode ret, true ) )
					return ret;
			}

			throw new DeserializeException( "Unable to find node at path \"" + paths[0] + "\" or any of its aliases relative to \"" + source.PathWithFile + "\"." );
		}

		/// <summary>
		/// ThreadAbortException and SerializeException pass through unchanged. Any other failure is
		/// wrapped in a SerializeException that names the path and the parent node and keeps the
		/// cause as the inner exception.
		/// </summary>
		protected override IOTNode MakeDestAtPath( ref IOTNode dest, string path )
		{
			try
			{
				return OTNode.MakeAtPath( ref dest, path );
			}
			catch ( System.Threading.ThreadAbortException )
			{
				throw;
			}
			catch ( SerializeException )
			{
				throw;
			}
			catch ( Exception e )
			{
				throw new SerializeException( "Serialization to path \"" + path + "\" relative to node at path \"" + dest.PathWithFile + "\" failed.", e );
			}
		}

		protected override bool SourceIsNull( IOTNode source )
		{
			return source is OTVoidNode;
		}

		protected override bool TryPutNullToDest( ref IOTNode dest )
		{
			// The caller's variable is reassigned to the replacement node, so it no longer refers
			// to the old one.
			dest = OTVoidNode.Replace( dest );
			return true;
		}

		protected override object GetSourceTrackingKey( IOTNode source )
		{
			return source;
		}

		protected override object GetDestTrackingKey( IOTNode dest )
		{
			// Destination keys are new symlink wrappers, while source keys are the bare nodes.
			return new OTSymLink( dest );
		}

		protected override void PutTrackingKeyToDest( ref IOTNode dest, object trackingKey )
		{
			// Accepts either a symlink, as made by GetDestTrackingKey, or a bare node, and unwraps
			// it before pointing a new reference node at it.
			OTSymLink symlink = trackingKey as OTSymLink;
			IOTNode node = symlink != null
						   ? symlink.GetNode()
						   : (IOTNode)trackingKey;
			dest = OTReferenceNode.Replace( dest, node );
		}

		protected override object GetGenericSourceKey( IOTNode source )
		{
			return source;
		}

		protected override object GetGenericDestKey( IOTNode dest )
		{
			return new OTSymLink( dest );
		}

		protected override OTSymLink GetSymlinkForDest( IOTNode dest )
		{
			return new OTSymLink( dest );
		}

		protected override IOTNode GetDestFromSymlink( OTSymLink symlink )
		{
			return symlink.GetNode();
		}

		protected override IOTNode DereferenceSource( IOTNode source )
		{
			OTReferenceNode reference = source as OTReferenceNode;
			// Nodes that are not references come back unchanged.
			return reference != null
				   ? reference.FindFinalTarget()
				   : source;
		}

		protected override IObjectSaver CreateObjectSaverForSource( IOTNode source )
		{
			return new ObjectTextObjectSaver( source, this );
		}

		protected override IObjectSaver CreateObjectSaverForDest( IOTNode dest )
		{
			return new ObjectTextObjectSaver( dest, this );
		}

		protected override ObjectTextSerializer CreateNewSerializer( bool registerDefaults )
		{
			return new ObjectTextSerializer( registerDefaults );
		}

		protected override ObjectTextSerializer CreateNewSerializer( ObjectTextSerializer baseSerializer )
		{
			return new ObjectTextSerializer( baseSerializer );
		}
	}
}
