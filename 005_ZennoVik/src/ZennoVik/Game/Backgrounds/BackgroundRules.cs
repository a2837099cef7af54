/*
 * Holds the background style settings and builds one shared texture atlas after they are
 * deserialized. Every texture file referenced by any style's objects is packed once, each object
 * gets UV rects into the atlas, and every style's material receives the atlas texture. Separately,
 * each style computes a padded bound on its largest object. Reload re-applies a style to the
 * renderer when the current state is a GameRoot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Halfling;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Atlasing;
using Halfling.IO;
using Halfling.Serialization;
using JetBrains.Annotations;
using ZennoVik.Ships.Rendering;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Backgrounds
{
    [ReflectiveSerializable(Explicit = true)]
    class BackgroundRules : IAfterReflectiveDeserialize
    {
        private static readonly IntVector2D MAX_ATLAS_SIZE = new IntVector2D(2048,2048);

        [Serial] public BackgroundStyleRules[] Styles;
        [Serial] public AtlasTextureParams AtlasTextureParams;

        public BackgroundStyleRules GetStyleByID(string id)
        {
            // Returns null when no style matches; with duplicate IDs the first one wins.
            return Styles.FirstOrDefault(bsr => bsr.ID == id);
        }

        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            //Assemble texture atlas, applying UV rects to the style rules.

            //Step 1: Get unique set of textures
            Dictionary<string, Bitmap> uniqueTextures = new Dictionary<string, Bitmap>();
            foreach(BackgroundStyleRules rules in Styles)
            {
                foreach(var itemRules in rules.Objects)
                {
                    foreach(AbsolutePath path in itemRules.TextureFiles)
                    {
                        // Keying by path means a texture shared by several objects or styles is
                        // loaded and packed only once.
                        if(!uniqueTextures.ContainsKey(path))
                        {
                            var bm = new Bitmap(path);
                            uniqueTextures.Add(path, bm);
                        }
                    }
                }
            }


            //Step 2: Generate atlas for this set of textures
            Dictionary<Bitmap, IntRect> uvRects = new Dictionary<Bitmap, IntRect>();
            // The lookup in step 3 expects the generator to have added a pixel rect to uvRects for
            // every bitmap passed in.
            Texture texture = AtlasGenerator.CreateAtlasTexture(uniqueTextures.Values, MAX_ATLAS_SIZE, true, 0, uvRects, AtlasTextureParams.SampleMode, TextureUVMode.Normal, AtlasTextureParams.MipLevels);


            //Step 3: Assign UV rects to the style rules.
            foreach(BackgroundStyleRules rules in Styles)
            {
                rules.Material.Texture = texture;
                foreach(var itemRules in rules.Objects)
                {
                    // UVRects[i] corresponds to TextureFiles[i], so a random pick from UVRects
                    // selects one of the object's textures.
                    itemRules.UVRects = new Rect[itemRules.TextureFiles.Length];
                    for(int i = 0; i < itemRules.TextureFiles.Length; ++i)
                    {
                        Bitmap bmp = uniqueTextures[itemRules.TextureFiles[i]];
                        itemRules.UVRects[i] = texture.GetUVRect(uvRects[bmp]);
                    }
                    
                }
            }

            // After packing, only the atlas texture is kept, so the source bitmaps are released.
            foreach(var bmp in uniqueTextures.Values)
            {
                bmp.Dispose();
            }
        }
    }

    [ReflectiveSerializable(Explicit = true)]
    class BackgroundStyleRules : IAfterReflectiveDeserialize
    {
        [Serial] public string ID;
        [Serial] public Color BaseColor;

        [Serial] public Vector2D RegionSize;

        [Serial] public float CameraFollowParallax;
        [Serial] public float PerspectiveParallax;

        [Serial] public float ZoomSizeExponent;

        [Serial] public Material Material;
        [Serial] public BackgroundObjectRules[] Objects;

        public float MaximumObjectSize { get; private set; }

        [Invokable, UsedImplicitly]
        public void Reload()
        {
            // Does nothing unless the top state is a GameRoot.
            var state = App.Director.PeekState() as GameRoot;
            if(state != null)
                state.Rendering.SetBackground(this);
        }

        void IAfterReflectiveDeserialize.AfterReflectiveDeserialize()
        {
            //Calculate the max object size.
            MaximumObjectSize = CalculateMaxObjectSize();
        }

        private float CalculateMaxObjectSize()
        {
            float maxObjectSize = 0;
            foreach(var objRules in Objects)
            {
                // An empty Objects array leaves the result at 0.
                float max = Math.Max(objRules.Size.Max.X, objRules.Size.Max.Y);
                float scaled = max * objRules.Scale.Max;
                maxObjectSize = Math.Max(maxObjectSize, scaled);
            }

            // Example: Size.Max (10,20) and Scale.Max 2 give 20 * 2 = 40, and 40 * 1.45 = 58.
            return maxObjectSize * 1.45f;
        }
    }
}
