/*
 * Creates sounds from a file and serializes them only in generic form.
 */
using Halfling.Audio;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Factories
{
	public interface ISoundFactory : IGenericSerializer, IGenericDeserializer
	{
		Sound Create(string filename);
	}
}
