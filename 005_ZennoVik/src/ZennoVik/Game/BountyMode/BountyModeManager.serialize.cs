/*
 * Saves and loads the bounty mode: the reader constructor restores base state and then the
 * Bounties list through a load deserializer bound to this manager, and WriteTo writes them in the
 * same order.
 */
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Scene.Dim2;

namespace ZennoVik.Game.BountyMode
{
	partial class BountyModeManager
	{
		public BountyModeManager()
		{}

		public BountyModeManager(GenericSerialReader reader)
			: base(reader)
		{
			var bounties =
				reader.GetReaderWithCustomDeserializers(new LoadGameBountyDeserializer(this))
					.Read<System.Collections.Generic.List<Bounty>>("Bounties");

			_bounties.AddRange(bounties);
		}

		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			base.WriteTo(writer, pt);

			writer.GetWriterWithCustomSerializers(new SaveGameBountySerializer())
				.Write("Bounties", new System.Collections.Generic.List<Bounty>(_bounties)); // read back as a List<Bounty>
		}
	}
}
