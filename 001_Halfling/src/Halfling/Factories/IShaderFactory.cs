/*
 * Builds shaders from a file or from raw text bytes, and serializes and deserializes them in
 * generic and object-text forms.
 */
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Graphics;

namespace Halfling.Factories
{
	public interface IShaderFactory : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		Shader Create(string filename, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix");

		/// <summary>
		/// Shares the file overload's entry-point defaults.
		/// </summary>
		Shader Create(byte[] textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix");
	}
}
