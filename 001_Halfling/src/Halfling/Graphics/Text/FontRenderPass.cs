/*
 * Every new pass starts with an empty, modifiable list of effects.
 */
using System.Collections.Generic;
using Halfling.Serialization;

namespace Halfling.Graphics.Text
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class FontRenderPass
	{
		public FontRenderPass() => Effects = new List<IFontEffect>();
	}
}
