/*
 * Holds the shader, shader constants, texture, color and blend mode used to draw, and compares
 * them by value. Equals and GetHashCode both look at the shader constants entry by entry. The
 * object text writer stores only the entries that differ from a default or were already present in
 * the node, and it writes the constants only when the shader defines them. The color default
 * depends on how many entries the group holds when the color is reached.
 */
using System;
using System.Linq;
using Halfling.Collections;
using Halfling.Serialization;
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
    [ReflectiveSerializable(Explicit=true)]
    public class Material : IObjectTextSerializable
    {
        #region - Properties -

        [Serial(Optional = true)]
        public Shader Shader { get; set; }


        [Serial(Optional = true)]
        public ShaderConstantCollection ShaderConstants { get; set; }


        [Serial(Optional=true)]
        public Texture Texture { get; set; }


        [Serial(Optional=true)]
        public Color Color { get; set; }


        [Serial(Optional = true)]
        public TargetBlendMode TargetBlendMode { get; set; }
        #endregion

        #region - Methods -
        public override bool Equals(Object obj)
        {
            var m = obj as Material;
            if(m == null)
                return false;
            return Equals(m);
        }


        /// <summary>
        /// Shader and texture must be the same instances; the constant collections must match in
        /// count, and each entry of this one must be contained in the other.
        /// </summary>
        public bool Equals(Material m)
        {
            if(m == null ||
               !ReferenceEquals(Shader, m.Shader) ||
               !ReferenceEquals(Texture, m.Texture) ||
               Color != m.Color ||
               TargetBlendMode != m.TargetBlendMode)
            {
                return false;
            }

            // A null collection counts as empty, so a null collection and an empty one compare
            // equal.
            int thisLength = ShaderConstants?.Count ?? 0;
            int otherLength = m.ShaderConstants?.Count ?? 0;
            if(thisLength != otherLength)
                return false;

            if(thisLength > 0)
            {
                foreach(var p in ShaderConstants)
                {
                    if(m.ShaderConstants.Contains(p) == false)
                        return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Mixes each part with the multipliers 17 and 23, and treats a null shader, texture or
        /// constant collection as contributing nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 17;
            hashCode = hashCode*23 + (Shader?.GetHashCode() ?? 0);
            hashCode = hashCode*23 + (Texture?.GetHashCode() ?? 0);
            hashCode = hashCode*23 + Color.GetHashCode();
            hashCode = hashCode*23 + TargetBlendMode.GetHashCode();
            if(ShaderConstants != null)
            {
                foreach(var kvPair in ShaderConstants)
                {
                    hashCode = hashCode*23 + kvPair.Key.GetHashCode();
                    hashCode = hashCode*23 + kvPair.Value.GetHashCode();
                }
            }
            return hashCode;
        }


        void IObjectTextSerializable.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
        {
            // The progress tracker is not passed on; subclasses override the protected method
            // instead.
            WriteTo(s, node);
        }


        protected virtual void WriteTo(ObjectTextSerializer s, IOTNode node)
        {
            // A node that is not a group is replaced by a new empty group, so all later writes go
            // into a group.
            var group = node as OTGroupNode;
            if(group == null)
                group = OTGroupNode.Replace(node, new string[0], new string[0]);

            if(Shader != null)
            {
                s.Write(group, "Shader", Shader);

                // Shader constants.
                if(ShaderConstants != null)
                {
                    foreach(var pair in ShaderConstants)
                    {
                        // A constant is written only if the current shader declares it, named from
                        // the key's two parts.
                        if(Shader.DefinesConstant(pair.Key.First, pair.Key.Second))
                            s.Write(group, pair.Key.First.GetConstantName(pair.Key.Second), pair.Value);
                    }
                }
            }
            else if(group.Contains("Shader"))
            {
                // Remove existing entry from node.
                group["Shader"].Parent.LocalChildren.Remove("Shader");
            }
            // Texture.
            if(Texture != null ||
               group.Contains("Texture"))
            {
                // A null texture is still written when the node already has an entry, so the stale
                // value is overwritten.
                s.Write(group, "Texture", Texture);
            }

            // TargetBlendMode.
            if(TargetBlendMode != TargetBlendMode.AlphaBlend ||
               group.Contains("TargetBlendMode"))
            {
                // AlphaBlend is left out of new output unless the node already records a blend
                // mode.
                s.Write(group, "TargetBlendMode", TargetBlendMode);
            }
            
            // Color.
            if(Color != GetDefaultColor(group) ||
               group.Contains("Color"))
            {
                // Entries written above count toward the group size; with an empty group a white
                // color is written, but after a texture is written the default becomes white and
                // it is skipped.
                s.Write(group, "Color", Color);
            }
        }


        /// <summary>
        /// An empty group defaults to Color.Zero and any non-empty one to Color.White.
        /// </summary>
        static Color GetDefaultColor(OTGroupNode group)
        {
            return group.Count == 0 ? Color.Zero : Color.White;
        }
        #endregion


        #region - Operators -
        public static bool operator==(Material m1, Material m2)
        {
            // The static Object.Equals returns true when both are null and false when only one is
            // null, before calling the overridden Equals.
            return Equals(m1, m2);
        }


        public static bool operator!=(Material m1, Material m2)
        {
            return Equals(m1, m2) == false;
        }
        #endregion
    }
}
