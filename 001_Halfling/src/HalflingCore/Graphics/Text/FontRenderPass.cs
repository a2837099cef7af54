/*
 * Gives each new font render pass an empty list of font effects to fill.
 */
using Halfling.Serialization;
using System.Collections.Generic;

namespace Halfling.Graphics.Text
{
    [SerializeContent(Explicit = true)]
    public partial class FontRenderPass
    {
        public FontRenderPass()
        {
            Effects = new List<IFontEffect>();
        }
    }
}
