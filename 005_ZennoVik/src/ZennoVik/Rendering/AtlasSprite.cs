/*
 * Describes one sprite inside a texture atlas: a source image for each animation frame, an
 * optional modulation image, size, offset, tint, UV rectangles, a UV rotation and frame timing. A
 * sprite is built from values, read from an object-text Group with a default for every missing
 * key, or copied with extra rotation through MakeWithUVRotation. WriteTo mirrors the reading
 * constructor. It skips values equal to those defaults unless the node already has the key, so
 * rewriting a file keeps the keys it had. CreateAnimationBitmap joins the frame images into one
 * horizontal strip, and RotateQuadUVs turns a quad's texture coordinates by quarter turns.
 */
using System;
using System.Linq;
using System.Text;
using Geo = Halfling.Geometry;
using Graphics = Halfling.Graphics;
using Serialization = Halfling.Serialization;
using Timing = Halfling.Timing;
using ObjectText = Halfling.ObjectText;
using Path = Halfling.Path;

namespace ZennoVik.Ships.Rendering
{
    /// <summary>
    /// Text form is handled by hand through the Group constructor and WriteTo; Saver is the only
    /// member carrying a serialization attribute.
    /// </summary>
    [Serialization.ReflectiveSerializable( Explicit = true )]
    class AtlasSprite :
        Serialization.ObjectText.IObjectTextSerializable
    {
        // ---------- Serializable Members ----------

        [Serialization.ObjectSaver]
        public Serialization.IObjectSaver Saver;

        public Path[] OriginalFiles { get; set; }
        public Path OriginalModulationFile { get; set; }
        /// <summary>
        /// Reads OriginalFiles.Length, so it throws NullReferenceException while OriginalFiles is
        /// null, as it stays when neither file key was read; AnimationDuration,
        /// CreateAnimationBitmap and GetCombinedPaths all depend on it.
        /// </summary>
        public int FrameCount { get { return OriginalFiles.Length; } }

        public Geo.Vector2D Size { get; set; }
        public Geo.Vector2D Offset { get; set; }
        public Graphics.Color VertexColor { get; set; }
        public Geo.Rect UVRect { get; set; }
        public Geo.Rect ModulationUVRect { get; set; }
        public float HorizontalUVOffsetPerFrame { get; set; }
        /// <summary>
        /// MakeWithUVRotation adds to this value without wrapping, so 3 plus 2 is stored as 5.
        /// </summary>
        public int UVRotation { get; set; }
        public Timing.Time AnimationInterval { get; set; }
        /// <summary>
        /// Total time for one pass over the frames: an interval of 0.1 with 4 frames gives 0.4.
        /// </summary>
        public Timing.Time AnimationDuration { get { return this.AnimationInterval * this.FrameCount; } }

        // ---------- Construction ----------

        public AtlasSprite() { }
        public AtlasSprite(
            Path[] originalFiles,
            Path originalModulationFile,
            Geo.Vector2D size,
            Geo.Vector2D offset,
            Graphics.Color vertexColor,
            Geo.Rect uvRect,
            Geo.Rect modulationUVRect,
            float horizontalUVOffsetPerFrame,
            int uvRot,
            Timing.Time animationInterval )
        {
            // The array reference is stored as given, so the caller and this sprite share the same
            // array.
            this.OriginalFiles = originalFiles;
            this.OriginalModulationFile = originalModulationFile;
            this.Size = size;
            this.Offset = offset;
            this.VertexColor = vertexColor;
            this.UVRect = uvRect;
            this.ModulationUVRect = modulationUVRect;
            this.HorizontalUVOffsetPerFrame = horizontalUVOffsetPerFrame;
            this.UVRotation = uvRot;
            this.AnimationInterval = animationInterval;
        }

        public AtlasSprite( Serialization.ObjectText.ObjectTextSerializer s, ObjectText.INode node )
        {
            // Only a Group can hold the named keys read below; any other node kind raises
            // DeserializeException naming the node's full path.
            var group = node as ObjectText.Group;
            if( group == null )
                throw new Serialization.DeserializeException( "Unable to deserialize a AtlasSprite from non-Group node at path \"" + node.FullPath + "\"." );

            // A single OriginalFile wins over OriginalAnimationFiles when both are present and
            // becomes a one-element array; with neither key, OriginalFiles stays null.
            if( group.Contains( "OriginalFile" ) )
            {
                this.OriginalFiles = new Path[] { s.Read<Path>( group[ "OriginalFile" ] ) };
            }
            else if( group.Contains( "OriginalAnimationFiles" ) )
            {
                this.OriginalFiles = s.Read<Path[]>( group[ "OriginalAnimationFiles" ] );
            }
            // Has no default, so it keeps its unset value when the key is absent.
            if( group.Contains( "OriginalModulationFile" ) )
                this.OriginalModulationFile = s.Read<Path>( group[ "OriginalModulationFile" ] );
            // Each missing key falls back to the value WriteTo treats as default: Size One, Offset
            // Zero, color White, both rectangles Zero, offset and rotation 0, interval 1.
            if( group.Contains( "Size" ) )
                this.Size = s.Read<Geo.Vector2D>( group, "Size" );
            else
                this.Size = Geo.Vector2D.One;
            if( group.Contains( "Offset" ) )
                this.Offset = s.Read<Geo.Vector2D>( group, "Offset" );
            else
                this.Offset = Geo.Vector2D.Zero;
            if( group.Contains( "VertexColor" ) )
                this.VertexColor = s.Read<Graphics.Color>( group[ "VertexColor" ] );
            else
                this.VertexColor = Graphics.Color.White;
            if( group.Contains( "UVRect" ) )
                this.UVRect = s.Read<Geo.Rect>( group[ "UVRect" ] );
            else
                this.UVRect = Geo.Rect.Zero;
            if( group.Contains( "ModulationUVRect" ) )
                this.ModulationUVRect = s.Read<Geo.Rect>( group[ "ModulationUVRect" ] );
            else
                this.ModulationUVRect = Geo.Rect.Zero;
            if( group.Contains( "HorizontalUVOffsetPerFrame" ) )
                this.HorizontalUVOffsetPerFrame = s.Read<float>( group[ "HorizontalUVOffsetPerFrame" ] );
            else
                this.HorizontalUVOffsetPerFrame = 0;
            if( group.Contains( "UVRotation" ) )
                this.UVRotation = s.Read<int>( group[ "UVRotation" ] );
            else
                this.UVRotation = 0;
            if( group.Contains( "AnimationInterval" ) )
                this.AnimationInterval = s.Read<Timing.Time>( group[ "AnimationInterval" ] );
            else
                this.AnimationInterval = 1;
        }

        // ---------- Non-Serialized Members ----------

        public AtlasSprite MakeWithUVRotation( int uvRot )
        {
            return new AtlasSprite(
                this.OriginalFiles,
                this.OriginalModulationFile,
                this.Size,
                this.Offset,
                this.VertexColor,
                this.UVRect,
                this.ModulationUVRect,
                this.HorizontalUVOffsetPerFrame,
                this.UVRotation + uvRot,
                this.AnimationInterval );
        }

        public System.Drawing.Bitmap CreateAnimationBitmap()
        {
            // Every frame file is loaded first, and each must match frame 0 in width and height,
            // or InvalidOperationException is thrown.
            var bmps = new System.Drawing.Bitmap[ this.FrameCount ];
            for( int iFrame = 0; iFrame < this.FrameCount; iFrame++ )
            {
                bmps[ iFrame ] = new System.Drawing.Bitmap( (string)this.OriginalFiles[ iFrame ] );
                if( iFrame > 0 )
                {
                    if( bmps[ iFrame ].Width != bmps[ 0 ].Width || bmps[ iFrame ].Height != bmps[ 0 ].Height )
                        throw new InvalidOperationException( "Each animation frame must be exactly the same size." );
                }
            }
            // A single frame is returned as loaded, without copying; with zero frames, indexing
            // bmps[0] below throws IndexOutOfRangeException.
            if( bmps.Length == 1 )
                return bmps[ 0 ];

            // The strip is as wide as all frames together and keeps frame 0's height and pixel
            // format: three 32×16 frames give a 96×16 bitmap.
            var bmp = new System.Drawing.Bitmap( bmps[ 0 ].Width * bmps.Length, bmps[ 0 ].Height, bmps[ 0 ].PixelFormat );
            for( int iFrame = 0; iFrame < bmps.Length; iFrame++ )
            {
                // Frame iFrame fills columns xMin up to but not including xMax, read from its own
                // column x - xMin; for frame 2 at width 32 that is strip columns 64 to 95 from
                // source columns 0 to 31.
                int xMin = iFrame * bmps[ 0 ].Width;
                int xMax = ( iFrame + 1 ) * bmps[ 0 ].Width;
                for( int y = 0; y < bmps[ 0 ].Height; y++ )
                {
                    for( int x = xMin; x < xMax; x++ )
                    {
                        bmp.SetPixel( x, y, bmps[ iFrame ].GetPixel( x - xMin, y ) );
                    }
                }
            }
            return bmp;
        }
        public System.Drawing.Bitmap CreateModulationBitmap()
            => new System.Drawing.Bitmap( (string)this.OriginalModulationFile );

        /// <summary>
        /// Joins the absolute form of each frame path, each followed by a semicolon, so two files
        /// give "A;B;" with a trailing separator.
        /// </summary>
        public string GetCombinedPaths()
        {
            var sb = new StringBuilder();
            for( int i = 0; i < this.FrameCount; i++ )
                sb.Append( (string)(Path)new Halfling.IO.AbsolutePath( this.OriginalFiles[ i ] ) + ";" );
            return sb.ToString();
        }

        public void WriteTo( Serialization.ObjectText.ObjectTextSerializer s, ObjectText.INode node, Serialization.ProgressTracker progressTracker )
        {
            // A single frame is written in the short OriginalFile form unless the node already
            // uses OriginalAnimationFiles, in which case the list form is kept.
            if( this.OriginalFiles != null || node.ExistsAtPath( "OriginalFiles" ) || node.ExistsAtPath( "OriginalAnimationFiles" ) )
            {
                if( this.FrameCount == 1 && !node.ExistsAtPath( "OriginalAnimationFiles" ) )
                    s.Write( node, "OriginalFile", this.OriginalFiles[ 0 ] );
                else
                    s.Write( node, "OriginalAnimationFiles", this.OriginalFiles );
            }

            if( this.OriginalModulationFile != null || node.ExistsAtPath( "OriginalModulationFile" ) )
                s.Write( node, "OriginalModulationFile", this.OriginalModulationFile );

            if( this.Size != Geo.Vector2D.One || node.ExistsAtPath( "Size" ) )
                s.Write( node, "Size", this.Size );
            if( this.Offset != Geo.Vector2D.Zero || node.ExistsAtPath( "Offset" ) )
                s.Write( node, "Offset", this.Offset );
            if( this.VertexColor != Graphics.Color.White || node.ExistsAtPath( "VertexColor" ) )
                s.Write( node, "VertexColor", this.VertexColor );
            if( this.UVRect != Geo.Rect.Zero || node.ExistsAtPath( "UVRect" ) )
                s.Write( node, "UVRect", this.UVRect );
            if( this.ModulationUVRect != Geo.Rect.Zero || node.ExistsAtPath( "ModulationUVRect" ) )
                s.Write( node, "ModulationUVRect", this.ModulationUVRect );
            // Because && binds tighter than ||, the frame-dependent values are written for a
            // multi-frame sprite with a non-default value, or whenever the node already has the
            // key, even for one frame.
            if( this.FrameCount > 1 && this.HorizontalUVOffsetPerFrame != 0 || node.ExistsAtPath( "HorizontalUVOffsetPerFrame" ) )
                s.Write( node, "HorizontalUVOffsetPerFrame", this.HorizontalUVOffsetPerFrame );
            if( this.UVRotation != 0 || node.ExistsAtPath( "UVRotation" ) )
                s.Write( node, "UVRotation", this.UVRotation );
            if( this.FrameCount > 1 && this.AnimationInterval != 1 || node.ExistsAtPath( "AnimationInterval" ) )
                s.Write( node, "AnimationInterval", this.AnimationInterval );
        }

        /// <summary>
        /// Moves both the animation and the modulation UVs around the quad's four corners and
        /// leaves the corners themselves in place; a negative rot gives a negative remainder, falls
        /// to default and changes nothing.
        /// </summary>
        public static void RotateQuadUVs( ref AtlasQuad quad, int rot )
        {
            Geo.Vector2D temp;
            switch( rot % 4 )
            {
                case 0:
                default:
                    break;
                // Four-cycle: V1 takes V3's UV, V3 takes V4's, V4 takes V2's and V2 takes V1's;
                // case 3 runs the reverse cycle, so applying 1 and then 3 restores the quad.
                case 1:
                    temp = quad.V1.AnimTextureUV;
                    quad.V1.AnimTextureUV = quad.V3.AnimTextureUV;
                    quad.V3.AnimTextureUV = quad.V4.AnimTextureUV;
                    quad.V4.AnimTextureUV = quad.V2.AnimTextureUV;
                    quad.V2.AnimTextureUV = temp;
                    temp = quad.V1.ModTextureUV;
                    quad.V1.ModTextureUV = quad.V3.ModTextureUV;
                    quad.V3.ModTextureUV = quad.V4.ModTextureUV;
                    quad.V4.ModTextureUV = quad.V2.ModTextureUV;
                    quad.V2.ModTextureUV = temp;
                    break;
                // Swaps the diagonal pairs V1 with V4 and V2 with V3, which is the same as
                // applying case 1 twice.
                case 2:
                    temp = quad.V1.AnimTextureUV;
                    quad.V1.AnimTextureUV = quad.V4.AnimTextureUV;
                    quad.V4.AnimTextureUV = temp;
                    temp = quad.V2.AnimTextureUV;
                    quad.V2.AnimTextureUV = quad.V3.AnimTextureUV;
                    quad.V3.AnimTextureUV = temp;
                    temp = quad.V1.ModTextureUV;
                    quad.V1.ModTextureUV = quad.V4.ModTextureUV;
                    quad.V4.ModTextureUV = temp;
                    temp = quad.V2.ModTextureUV;
                    quad.V2.ModTextureUV = quad.V3.ModTextureUV;
                    quad.V3.ModTextureUV = temp;
                    break;
                case 3:
                    temp = quad.V1.AnimTextureUV;
                    quad.V1.AnimTextureUV = quad.V2.AnimTextureUV;
                    quad.V2.AnimTextureUV = quad.V4.AnimTextureUV;
                    quad.V4.AnimTextureUV = quad.V3.AnimTextureUV;
                    quad.V3.AnimTextureUV = temp;
                    temp = quad.V1.ModTextureUV;
                    quad.V1.ModTextureUV = quad.V2.ModTextureUV;
                    quad.V2.ModTextureUV = quad.V4.ModTextureUV;
                    quad.V4.ModTextureUV = quad.V3.ModTextureUV;
                    quad.V3.ModTextureUV = temp;
                    break;
            }
        }
    }
}
