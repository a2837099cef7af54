/*
 * Fills one background region with randomly generated quads. For each object rule in the style,
 * the constructor draws a count, then draws each item's position, size, scale, rotation, texture,
 * depth, spin, color and twinkle from that rule's ranges. Everything is built once, at
 * construction, into Quads.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Random;
using JetBrains.Annotations;

namespace ZennoVik.Game.Backgrounds
{
    class BackgroundRegion
    {
        public BackgroundStyleRules Rules {get;}
        public Rect Rect { get; }
        public List<BGQuad> Quads { get; } = new List<BGQuad>();
        

        public BackgroundRegion([NotNull] BackgroundStyleRules rules, Vector2D topLeft, [NotNull] Rand rand)
        {
            if(rules == null) throw new System.ArgumentNullException("rules");
            if(rand == null) throw new System.ArgumentNullException("rand");

            Rules = rules;

            // The region spans RegionSize from the caller's top-left; items are scattered inside
            // it.
            Rect = new Rect(topLeft, rules.RegionSize);

            foreach(var objRules in rules.Objects)
            {
                //Create items
                var count = rand.Int32(objRules.Count);
                for(var i = 0; i < count; ++i)
                {
                    // This is the item's center, so items near an edge can extend past Rect.
                    Vector2D pos = rand.PointInRect(Rect);
                    Vector2D size = rand.Vector2D(objRules.Size);
                    float scale = rand.Single(objRules.Scale);

                    Rect itemRect = Rect.CenteredOn(pos, size*scale);

                    var quad = new BGQuad();
                    quad.SetPosition(itemRect, (float)rand.Direction(objRules.Rot));
                    // UVRects is filled in after BackgroundRules is deserialized, so that step
                    // must run before regions are built.
                    quad.SetUVs(rand.SelectElement(objRules.UVRects));
                    quad.SetZ(rand.Single(objRules.Z));
                    quad.SetRotSpeed((float)rand.Angle(objRules.RotSpeed));
                    quad.SetColor(rand.Color(objRules.Color) + rand.Single() * objRules.AddRandomColor);

                    float twinkleInterval = (float)rand.Time(objRules.TwinkleInterval);
                    // The random phase within one interval keeps items with equal intervals from
                    // twinkling in step.
                    float twinkleOffset = rand.Single(0, twinkleInterval);
                    Color twinkleColor = rand.Color(objRules.TwinkleAddColor);
                    quad.SetTwinkle(twinkleInterval, twinkleOffset, twinkleColor);

                    Quads.Add(quad);
                }
            }

        }
    }
}
