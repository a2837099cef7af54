/*
 * Declares the serialized settings of the updater registered as "ColorRamp": an input data ID, an
 * output color ID, an invert flag and a color array, each optional when read.
 */
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Serialization;
using Color = Halfling.Graphics.Color;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true), SerialDerivedType(TypeName = "ColorRamp")]
	public class ParticleColorRamp : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID LerpIn { get; set; }
		[Serialize(Optional = true)]
		public ParticleDataID ColorOut { get; set; }
		[Serialize(Optional = true)]
		public bool Invert { get; set; }

		[Serialize(Optional = true)]
		public Color[] Colors { get; set; }
	}
}
