/*
 * Describes what a micro command is aimed at. The private constructor means only nested classes
 * such as PartContext can derive from it.
 */
using System;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Commands {
	abstract class MicroCommandContext {
		private MicroCommandContext () { }

		public class PartContext : MicroCommandContext {
			public readonly Part Target;
			public PartContext ( Part target ) {
				if ( target == null )
					throw new ArgumentNullException( "target" );

				Target = target;
			}
		}
	}
}
