/*
 * Writes an IMaterial into an object-text group. It always writes the shader and the constants
 * that shader defines, but writes the texture, blend mode and color only when they differ from a
 * default or the group already holds that key. CanWrite matches the IMaterial interface type
 * exactly, not classes that implement it. When the node passed to Write is not a group, it is
 * first replaced by an empty group, so keys can be added to it.
 */
using Halfling.ObjectText;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Collections;

namespace Halfling.Graphics
{
    /// <summary>
    /// Default serializer for <see cref="IMaterial"/>.
    /// </summary>
    [DefaultSerializer]
    public class MaterialInterfaceSerializer : IObjectTextSerializer
    {
        #region IObjectTextSerializer Members

        public virtual bool CanWrite(Type type)
        {
            return type == typeof(IMaterial);
        }

        public virtual void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
        {
            Group group = node as Group;
            if (group == null)
                group = Group.Replace(node, new string[0], new string[0]);
            IMaterial material = (IMaterial)obj;
            if (material.Shader != null)
            {
                s.Write(group, "Shader", material.Shader, WriteFlags.None, null);
                if (material.ShaderConstants != null)
                {
                    foreach (var shaderConstant in material.ShaderConstants)
                    {
                        // A stored constant is written only if the current shader defines it, so
                        // entries the shader does not know are dropped. The key name comes from
                        // Item1.GetConstantName(Item2).
                        if (material.Shader.DefinesConstant(shaderConstant.Key.Item1, shaderConstant.Key.Item2))
                            s.Write(group, shaderConstant.Key.Item1.GetConstantName(shaderConstant.Key.Item2), shaderConstant.Value, WriteFlags.None, null);
                    }
                }
            }
            else if (group.Contains("Shader"))
            {
                // With no shader, an existing Shader entry is removed through the found node's
                // Parent, so it is not left behind in the output.
                group["Shader"].Parent.LocalChildren.Remove("Shader");
            }
            // A key that is already present is rewritten even when its new value is the default,
            // so the old value cannot survive.
            if (material.Texture != null || group.Contains("Texture"))
            {
                s.Write(group, "Texture", material.Texture, typeof(Texture), WriteFlags.None, null);
            }
            if (material.TargetBlendMode != TargetBlendMode.AlphaBlend || group.Contains("TargetBlendMode"))
            {
                s.Write(group, "TargetBlendMode", material.TargetBlendMode, WriteFlags.None, null);
            }
            if (material.Color != GetDefaultColor(group) || group.Contains("Color"))
            {
                s.Write(group, "Color", material.Color, WriteFlags.None, null);
            }
        }

        /// <summary>
        /// Runs after the earlier writes, so the group's count includes the keys written above. For
        /// a material with a shader, the group holds Shader and the default color is White. For a
        /// material with nothing else set, the group is empty and the default is Color.Zero.
        /// </summary>
        private static Color GetDefaultColor(Group group)
        {
            if (group.Count == 0)
                return Color.Zero;
            else
                return Color.White;
        }

        #endregion
    }
}
