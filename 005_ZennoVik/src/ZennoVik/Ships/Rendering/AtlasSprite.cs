/*
 * Describes a sprite drawn from one image or from a sequence of equally sized frame images,
 * together with its size, offset, tint, UV rectangle, quarter-turn UV rotation and animation
 * timing. The object-text constructor reads each setting from a Group node and fills in defaults
 * for absent keys. WriteTo writes a setting back only when it differs from the usual default or
 * when the node already holds that key, so existing files keep their keys. CreateAnimationBitmap
 * and GetCombinedPaths both walk Files in frame order. MakeWithUVRotation accumulates a
 * quarter-turn count of the kind RotateQuadUVs applies to a quad's per-vertex animation UVs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Rendering;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Ships.Rendering
{
    /// <summary>
    /// Persisted through the (serializer, node) constructor for reading and WriteTo for writing.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    class AtlasSprite : IObjectTextSerializable
    {
        #region Constructors
        /// <summary>
        /// Leaves every property at its type default: Files is null, so FrameCount is 0, and
        /// AnimationStartTime is Zero, the enum's 0 value.
        /// </summary>
        public AtlasSprite()
        {
        }
        /// <summary>
        /// AnimationStartTime is not a parameter, so a sprite built here has Zero as its start
        /// mode.
        /// </summary>
        public AtlasSprite(Path[] files, Vector2D size, Vector2D offset, Color vertexColor, Rect uvRect, float horizontalUVOffsetPerFrame, int uvRot, Time animationInterval, bool clampAnimation)
        {
            Files = files;
            Size = size;
            Offset = offset;
            VertexColor = vertexColor;
            UVRect = uvRect;
            HorizontalUVOffsetPerFrame = horizontalUVOffsetPerFrame;
            UVRotation = uvRot;
            AnimationInterval = animationInterval;
            ClampAnimation = clampAnimation;
        }
        /// <summary>
        /// "File" takes priority over "AnimationFiles", and a single File becomes a one-element
        /// array; with neither key Files stays null. Size and VertexColor defaults depend on that:
        /// with files they are One and White, and without files they are Zero and TransparentWhite.
        /// A missing AnimationInterval becomes 1 and a missing start mode becomes WhenSpawned.
        /// </summary>
        public AtlasSprite(ObjectTextSerializer s, INode node)
        {
            // Every setting is read as a child of a Group, so any other node kind is rejected with
            // DeserializeException.
            var group = node as Group;
            if (group == null)
                throw new DeserializeException("Unable to deserialize a AtlasSprite from non-Group node at path \"{0}\".".Fmt(node.FullPath));

            // files
            if (group.Contains("File"))
                Files = new[] { s.Read<Path>(group["File"]) };
            else if (group.Contains("AnimationFiles"))
                Files = s.Read<Path[]>(group["AnimationFiles"]);

            // size
            if (group.Contains("Size"))
                Size = s.Read<Vector2D>(group, "Size");
            else
                Size = (Files != null) ? Vector2D.One : Vector2D.Zero;

            // offset
            if (group.Contains("Offset"))
                Offset = s.Read<Vector2D>(group, "Offset");
            else
                Offset = Vector2D.Zero;

            // vertex color
            if (group.Contains("VertexColor"))
                VertexColor = s.Read<Color>(group["VertexColor"]);
            else
                VertexColor = (Files != null) ? Color.White : Color.TransparentWhite;

            // UV rotation
            if (group.Contains("UVRotation"))
                UVRotation = s.Read<int>(group["UVRotation"]);
            else
                UVRotation = 0;

            // animation interval
            if (group.Contains("AnimationInterval"))
                AnimationInterval = s.Read<Time>(group["AnimationInterval"]);
            else
                AnimationInterval = 1;

            // animation start time
            if (group.Contains("AnimationStartTime"))
                AnimationStartTime = s.Read<AnimStartTimeMode>(group["AnimationStartTime"]);
            else
                AnimationStartTime = AnimStartTimeMode.WhenSpawned;

            // clamp animation
            if (group.Contains("ClampAnimation"))
                ClampAnimation = s.Read<bool>(group["ClampAnimation"]);
            else
                ClampAnimation = false;
        }
        #endregion

        #region Files
        /// <summary>
        /// Frame images in animation order; CreateAnimationBitmap places them left to right in this
        /// order.
        /// </summary>
        public Path[] Files { get; set; }

        /// <summary>
        /// Returns 0 when Files is null, which makes AnimationDuration 0 and turns
        /// CreateAnimationBitmap into a null result.
        /// </summary>
        public int FrameCount { get { return Files?.Length ?? 0; } }
        #endregion

        #region Size
        public Vector2D Size { get; set; }
        #endregion

        #region Offset
        public Vector2D Offset { get; set; }
        #endregion

        #region VertexColor
        public Color VertexColor { get; set; }
        #endregion

        #region UVRotation
        public int UVRotation { get; set; }
        #endregion

        #region AnimationInterval
        public Time AnimationInterval { get; set; }
        #endregion

        #region AnimationDuration
        public Time AnimationDuration
        {
            // Length of one full cycle: for example, an interval of 0.1 with 8 frames gives 0.8.
            get { return (float)AnimationInterval * FrameCount; }
        }
        #endregion

        #region AnimationStartTime
        public AnimStartTimeMode AnimationStartTime { get; set; }
        /// <summary>
        /// Default is an alias with the same value as WhenSpawned (2), while
        /// default(AnimStartTimeMode) is Zero (0).
        /// </summary>
        public enum AnimStartTimeMode
        {
            Zero = 0,
            MinValue = 1,
            Default = WhenSpawned,
            WhenSpawned = 2,
            Random = 3,
        }
        /// <summary>
        /// For WhenSpawned and Random, "now" is the clock's time, or 0 when no clock is given.
        /// Random subtracts a random amount between 0 and AnimationDuration, so with a clock at 50
        /// and a duration of 0.8 the start falls between 49.2 and 50. MinValue returns a fixed
        /// -10000, and an undefined enum value throws NotSupportedException.
        /// </summary>
        public Time GetAnimationStartTime(Clock gameClock = null)
        {
            switch (AnimationStartTime)
            {
                case AnimStartTimeMode.Zero: return 0;
                case AnimStartTimeMode.MinValue: return -10000;
                case AnimStartTimeMode.WhenSpawned: return gameClock?.Time ?? 0;
                case AnimStartTimeMode.Random: return (gameClock?.Time ?? 0) - App.Rand.Single(0, AnimationDuration);
                default: throw new NotSupportedException("Unknown AnimationStartTime '{0}'.".Fmt(AnimationStartTime));
            }
        }
        #endregion

        #region ClampAnimation
        public bool ClampAnimation { get; set; }
        #endregion

        #region UVRect
        public Rect UVRect { get; set; }
        #endregion

        #region HorizontalUVOffsetPerFrame
        public float HorizontalUVOffsetPerFrame { get; set; }
        #endregion

        #region MakeWithUVRotation
        /// <summary>
        /// Rotations add up: a sprite with UVRotation 1 given uvRot 2 yields 3. The copy receives
        /// the same Files array reference, and its AnimationStartTime is Zero because the
        /// constructor does not take one.
        /// </summary>
        public AtlasSprite MakeWithUVRotation(int uvRot)
        {
            return new AtlasSprite(Files, Size, Offset, VertexColor, UVRect, HorizontalUVOffsetPerFrame, UVRotation + uvRot, AnimationInterval, ClampAnimation);
        }
        #endregion

        #region CreateAnimationBitmap
        /// <summary>
        /// With no frames this returns null, and with one frame it returns that frame's bitmap
        /// unchanged. Otherwise every frame is loaded and checked against frame 0's size, then the
        /// frames are joined into one horizontal strip that uses frame 0's pixel format.
        /// </summary>
        public Bitmap CreateAnimationBitmap()
        {
            if (FrameCount == 0)
                return null;

            // read individual frames
            var bmps = new Bitmap[FrameCount];
            for (int i = 0; i < FrameCount; i++)
            {
                bmps[i] = new Bitmap(Files[i]);
                // Frame 0 sets the required size, so a mismatch at any later frame throws before
                // any combining starts.
                if (i > 0)
                    if (bmps[i].Width != bmps[0].Width || bmps[i].Height != bmps[0].Height)
                        throw new InvalidOperationException("Each animation frame must be exactly the same size.");
            }

            // if we only have one frame, we don't have to combine them
            if (bmps.Length == 1)
                return bmps[0];

            // combine frames into a single bitmap
            var combined = new Bitmap(bmps[0].Width * bmps.Length, bmps[0].Height, bmps[0].PixelFormat);
            // Frame i is written at x = frameWidth * i: three 32x16 frames give a 96x16 strip,
            // with frame 2 starting at x 64.
            using (var bmpCombined = combined.Lock(ImageLockMode.WriteOnly))
            {
                int horzStart = bmps[0].Width;
                for (int i = 0; i < bmps.Length; i++)
                {
                    using (var bmpAnim = bmps[i].Lock(ImageLockMode.ReadOnly))
                        bmpAnim.CopyTo(bmpCombined, new IntVector2D(horzStart * i, 0));
                }
            }

            return combined;
        }
        #endregion

        #region GetCombinedPaths
        /// <summary>
        /// Each frame's absolute path is followed by ';', including the last one, so two frames
        /// give "a;b;" and no frames give an empty string.
        /// </summary>
        public string GetCombinedPaths()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < FrameCount; i++)
                sb.Append((string)new AbsolutePath(Files[i]) + ";");
            return sb.ToString();
        }
        #endregion

        #region WriteTo
        /// <summary>
        /// In the animation conditions &amp;&amp; binds tighter than ||, so an existing key is
        /// always rewritten. Otherwise AnimationInterval and AnimationStartTime are written only
        /// for multi-frame sprites whose value differs from 1 or WhenSpawned.
        /// </summary>
        public void WriteTo(ObjectTextSerializer s, INode node, ProgressTracker progressTracker)
        {
            // File
            if (Files != null || node.ExistsAtPath("Files") || node.ExistsAtPath("OAnimationFiles"))
            {
                // A single frame is written as "File" unless the node already uses
                // "AnimationFiles", which keeps the existing key form; a non-null empty array goes
                // to "AnimationFiles".
                if (FrameCount == 1 && !node.ExistsAtPath("AnimationFiles"))
                    s.Write(node, "File", Files[0]);
                else
                    s.Write(node, "AnimationFiles", Files);
            }
            // Size
            if (Size != Vector2D.One || node.ExistsAtPath("Size"))
                s.Write(node, "Size", Size);
            // Offset
            if (Offset != Vector2D.Zero || node.ExistsAtPath("Offset"))
                s.Write(node, "Offset", Offset);
            // VertexColor
            if (VertexColor != Color.White || node.ExistsAtPath("VertexColor"))
                s.Write(node, "VertexColor", VertexColor);
            // UVRotation
            if (UVRotation != 0 || node.ExistsAtPath("UVRotation"))
                s.Write(node, "UVRotation", UVRotation);
            // AnimationInterval
            if (FrameCount > 1 && AnimationInterval != 1.0f || node.ExistsAtPath("AnimationInterval"))
                s.Write(node, "AnimationInterval", AnimationInterval);
            // AnimationStartTime
            if (FrameCount > 1 && AnimationStartTime != AnimStartTimeMode.WhenSpawned || node.ExistsAtPath("AnimationStartTime"))
                s.Write(node, "AnimationStartTime", AnimationStartTime);
            // ClampAnimation
            if (ClampAnimation || node.ExistsAtPath("ClampAnimation"))
                s.Write(node, "ClampAnimation", ClampAnimation);
        }
        #endregion

        #region RotateQuad
        /// <summary>
        /// Only AnimTextureUV values move between the four vertices; positions stay where they are.
        /// C# % keeps the sign of rot, so 0 and any negative remainder reach the default case and
        /// leave the quad unchanged. Applying case 1 twice swaps V1 with V4 and V2 with V3, which
        /// is exactly case 2, and case 3 undoes case 1.
        /// </summary>
        public static void RotateQuadUVs(ref AtlasQuad quad, int rot)
        {
            switch (rot % 4)
            {
                default: break;
                // Cycle: V1 takes V2, V2 takes V4, V4 takes V3, and V3 takes the old V1.
                case 3:
                    {
                        var temp = quad.V1.AnimTextureUV;
                        quad.V1.AnimTextureUV = quad.V2.AnimTextureUV;
                        quad.V2.AnimTextureUV = quad.V4.AnimTextureUV;
                        quad.V4.AnimTextureUV = quad.V3.AnimTextureUV;
                        quad.V3.AnimTextureUV = temp;
                    } break;
                // Two independent swaps, V1 with V4 and V2 with V3, so a single temp can be
                // reused.
                case 2:
                    {
                        var temp = quad.V1.AnimTextureUV;
                        quad.V1.AnimTextureUV = quad.V4.AnimTextureUV;
                        quad.V4.AnimTextureUV = temp;
                        temp = quad.V2.AnimTextureUV;
                        quad.V2.AnimTextureUV = quad.V3.AnimTextureUV;
                        quad.V3.AnimTextureUV = temp;
                    } break;
                // Cycle: V1 takes V3, V3 takes V4, V4 takes V2, and V2 takes the old V1.
                case 1:
                    {
                        var temp = quad.V1.AnimTextureUV;
                        quad.V1.AnimTextureUV = quad.V3.AnimTextureUV;
                        quad.V3.AnimTextureUV = quad.V4.AnimTextureUV;
                        quad.V4.AnimTextureUV = quad.V2.AnimTextureUV;
                        quad.V2.AnimTextureUV = temp;
                    } break;
            }
        }
        #endregion
    }
}
