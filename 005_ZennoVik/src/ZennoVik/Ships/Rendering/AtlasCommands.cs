/*
 * Developer shell commands that rebuild sprite atlases and damage textures from source images. The
 * parts, crew, blueprint and asteroid commands each gather the AtlasSprite entries for one set of
 * rules and pass them to BuildAtlas. BuildAtlas packs unique images into one bitmap of at most
 * 2048x2048 and saves it as a PNG. It then swaps a new texture into the output material and
 * rewrites every sprite's UV rect and per-frame offset to match the packing. CreateDamageTextures
 * writes progressively noisier copies of one image, and both paths show the result in the
 * developer tools when present.
 */
using System;
using System.Collections.Generic;
using Halfling;
using System.Drawing;
using Halfling.Developer;
using Halfling.Gui;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Atlasing;
using Halfling.ObjectText;
using Halfling.Collections;
using Halfling.Random;
using Halfling.Application;
using Halfling.IO;

using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships;
using ZennoVik.Ships.AI;
using ZennoVik.Game;

namespace ZennoVik.Ships.Rendering
{
    class AtlasCommands
    {
        /// <summary>
        /// Largest atlas the packer may produce; packing that does not fit makes BuildAtlas throw.
        /// </summary>
        static readonly IntVector2D MAX_ATLAS_SIZE = new IntVector2D(2048, 2048);
        /// <summary>
        /// Amount in pixels each frame rect is shrunk by before becoming a UV rect.
        /// </summary>
        const float SOURCE_DEFLATE_PIXELS = 0.01f;

        /// <summary>
        /// Exposes the builders to the developer script shell by name; the Action variants with a
        /// string take a render layer name.
        /// </summary>
        public void RegisterShellCommands(DeveloperTools shell)
        {
            if (shell == null) throw new ArgumentNullException("shell");
            shell.SetScriptVariable("build_parts_atlases", new Action(BuildPartsAtlases));
            shell.SetScriptVariable("build_parts_atlas", new Action<string>(BuildPartsAtlas));
            shell.SetScriptVariable("build_crew_atlas", new Action(BuildCrewAtlas));
            shell.SetScriptVariable("build_blueprints_atlas", new Action(BuildBlueprintsAtlas));
            shell.SetScriptVariable("build_asteroid_atlases", new Action(BuildAsteroidAtlases));
            shell.SetScriptVariable("build_asteroid_atlas", new Action<string>(BuildAsteroidAtlas));
            shell.SetScriptVariable("create_damage_textures", new Action<string, int, float>(CreateDamageTextures));
        }

        static void BuildPartsAtlases()
        {
            BuildPartsAtlases(ShipRules.Player);
        }

        static void BuildPartsAtlas(string layerName)
        {
            BuildPartsAtlas(ShipRules.Player, layerName);
        }

        static void BuildCrewAtlas()
        {
            BuildCrewAtlas(ShipRules.Player.Crew);
        }

        static void BuildBlueprintsAtlas()
        {
            BuildBlueprintsAtlas(ZennoVikApp.Rules.PlayerShips);
        }

        static void BuildAsteroidAtlases()
        {
            BuildPartsAtlases(ShipRules.Asteroids);
        }

        static void BuildAsteroidAtlas(string layerName)
        {
            BuildPartsAtlas(ShipRules.Asteroids, layerName);
        }


        /// <summary>
        /// Builds one atlas per render layer of the given ship rules.
        /// </summary>
        static void BuildPartsAtlases(ShipRules shipRules)
        {
            foreach (string layerName in shipRules.RenderLayers.Keys)
            {
                BuildPartsAtlas(shipRules, layerName);
            }
        }

        static void BuildPartsAtlas(ShipRules shipRules, string layerName)
        {
            // Output name is "<rules ID>_<layer>", saved as "<rules ID>_<layer>_atlas.png".
            BuildAtlas(shipRules.GetAtlasSprites(layerName), shipRules.RenderLayers[layerName].Material, shipRules.ID + "_" + layerName);
        }

        static void BuildCrewAtlas(CrewRules crewRules)
        {
            BuildAtlas(crewRules.GetAtlasSprites(), crewRules.CrewAtlasMaterial, crewRules.ShipRules.ID + "_crew");
        }

        static void BuildBlueprintsAtlas(ShipRules shipRules)
        {
            BuildAtlas(shipRules.GetBlueprintsAtlasSprites(), shipRules.Blueprints.Material, shipRules.ID + "_blueprints");
        }

        /// <summary>
        /// Sprites are grouped by their combined source paths, so sprites with the same images
        /// share one bitmap and one placement in the atlas.
        /// </summary>
        static void BuildAtlas(IEnumerable<AtlasSprite> inputAtlasSprites, IMaterial outputMaterial, string name)
        {
            MultiDictionary<Bitmap, AtlasSprite> spriteDictionary = new MultiDictionary<Bitmap, AtlasSprite>();

            List<Bitmap> inputBitmaps = new List<Bitmap>();
            Dictionary<string, Bitmap> bitmapDictionary = new Dictionary<string, Bitmap>();

            foreach (AtlasSprite entry in inputAtlasSprites)
            {
                string paths = entry.GetCombinedPaths();

                Bitmap bitmap;
                if (!bitmapDictionary.TryGetValue(paths, out bitmap))
                {
                    bitmapDictionary.Add(paths, bitmap = entry.CreateAnimationBitmap());
                    inputBitmaps.Add(bitmap);
                }

                // Each bitmap may map to several sprites, all updated from the same placement
                // below.
                spriteDictionary.Add(bitmap, entry);
            }

            List<KeyValuePair<Bitmap, IntRect>> bitmapPlacements = new List<KeyValuePair<Bitmap, IntRect>>();
            // The packer fills bitmapPlacements with each input bitmap's pixel rect in the
            // combined bitmap, and returns null when they do not fit.
            Bitmap totalBitmap = AtlasGenerator.CreateAtlasBitmap(
                                     inputBitmaps,
                                     MAX_ATLAS_SIZE,
                                     true,
                                     0,
                                     bitmapPlacements);
            if (totalBitmap == null)
                throw new Exception("Could not build atlas -- maximum size too small.");

            // the file the material's texture is read from in the rules (Data/<ship rules ID>_<atlas>_atlas.png)
            totalBitmap.Save((string)(Paths.DataFolder / (name + "_atlas.png")));

            // worked so save out final bitmap and images
            Texture oldTexture = outputMaterial.Texture;
            // The new texture copies the sampling, UV mode, mip levels and colour key of the
            // material's current texture, so only the image changes.
            Texture newTexture = App.Graphics.Textures.Create(
                                     totalBitmap,
                                     oldTexture.SampleMode,
                                     oldTexture.UVMode,
                                     oldTexture.MipLevels,
                                     oldTexture.CreateParams.ColorKey);
            ((Material)outputMaterial).Texture = newTexture;

            // save dictionary entry rectangles as UV rect references
            foreach (KeyValuePair<Bitmap, IntRect> placement in bitmapPlacements)
            {
                Bitmap bitmap = placement.Key;

                foreach (AtlasSprite entry in spriteDictionary[bitmap])
                {
                    // The placement holds all animation frames side by side. Example: 300 pixels
                    // wide with FrameCount 3 gives a 100-pixel frame, and that frame's UV width
                    // becomes the per-frame horizontal step.
                    Rect uvRect = placement.Value;
                    uvRect.Width = uvRect.Width / entry.FrameCount;
                    entry.HorizontalUVOffsetPerFrame = newTexture.GetUVRect(uvRect).Width;

                    // The UV rect covers only the first frame, shrunk slightly on every side.
                    uvRect = uvRect.Inflate(-SOURCE_DEFLATE_PIXELS, -SOURCE_DEFLATE_PIXELS);
                    Rect uvFinalRect = newTexture.GetUVRect(uvRect);
                    entry.UVRect = uvFinalRect;
                }
            }

            DeveloperTools devTools = ZennoVikApp.Instance.DeveloperTools;
            if (devTools != null)
                devTools.ViewTexture(newTexture);
        }


        /// <summary>
        /// Writes damaged copies of an image: level i of n replaces each pixel, with chance i/n
        /// times maxDamageCoverage, by a random opaque grey.
        /// </summary>
        static void CreateDamageTextures(string baseImagePath, int totalDamageLevels, float maxDamageCoverage)
        {
            Path imagePath = new Path(baseImagePath);
            if (!imagePath.IsRooted)
            {
                // Relative paths are resolved under the Data folder.
                imagePath = (Path)"Data" / (string)imagePath;
            }
            Bitmap originalImage = new Bitmap(imagePath);
            Texture[] textures = new Texture[totalDamageLevels];

            // Level 0 is the unchanged image and is not saved again.
            textures[0] = App.Graphics.Textures.Create(originalImage, TextureSampleMode.Linear, mipLevels: 0);

            for (int i = 1; i < totalDamageLevels; i++)
            {
                Bitmap modImage = new Bitmap(originalImage);
                // The generator is reseeded with the same value for each level, so every level
                // sees the same random sequence.
                IRand rand = new FastRand(0);

                // Example: 4 levels with coverage 0.5 give levels 1 to 3 chances 0.125, 0.25 and
                // 0.375, saved with suffixes _25, _50 and _75.
                float factor = (float)i / (float)totalDamageLevels;
                float damageCoverage = factor * maxDamageCoverage;

                for (int r = 0; r < modImage.Height; r++)
                {
                    for (int c = 0; c < modImage.Width; c++)
                    {
                        double value = rand.Double();
                        if (value < damageCoverage)
                        {
                            byte colorValue = rand.UInt8();
                            System.Drawing.Color pixel = modImage.GetPixel(c, r);
                            pixel = System.Drawing.Color.FromArgb(255, colorValue, colorValue, colorValue);
                            modImage.SetPixel(c, r, pixel);
                        }
                        else
                        {
                            // Draws a byte even for untouched pixels, so each pixel always uses
                            // two values. Each pixel then gets the same draws at every level, and
                            // the grey pixels of one level stay grey, with the same shade, at
                            // every higher level.
                            rand.UInt8();
                        }
                    }
                }

                string text = imagePath.Directory
                              / (imagePath.FilenameWithoutExtension + "_" + (int)(factor * 100) + imagePath.Extension);
                modImage.Save(text);

                textures[i] = App.Graphics.Textures.Create(modImage, TextureSampleMode.Linear, mipLevels: 0);
            }

            DeveloperTools devTools = ZennoVikApp.Instance.DeveloperTools;
            if (devTools != null)
                devTools.Edit(textures);
        }
    }
}
