/*
 * Carries the shader file, entry point and compiler message as properties and builds the exception
 * text from them. The second constructor is for source without a file and leaves Filepath at its
 * default.
 */
using System;
using Halfling.IO;

namespace Halfling.Graphics.D3D11
{
	internal class ShaderCompileException : Exception
	{
		public AbsolutePath Filepath { get; }
		public string EntryPoint { get; }
		public string ErrorMessage { get; }

		public ShaderCompileException(AbsolutePath filepath, string entryPoint, string errorMessage)
			: base(String.Format(
				"Error compiling shader.\nFilepath: {0}\nEntry Point: {1}\nError Message: {2}",
				filepath, entryPoint, errorMessage)
			)
		{
			Filepath = filepath;
			EntryPoint = entryPoint;
			ErrorMessage = errorMessage;
		}

		/// <summary>
		/// The file line is left out of the message.
		/// </summary>
		public ShaderCompileException(string entryPoint, string errorMessage)
			: base(String.Format(
				"Error compiling shader.\nEntry Point: {0}\nError Message: {1}",
				entryPoint, errorMessage)
			)
		{
			EntryPoint = entryPoint;
			ErrorMessage = errorMessage;
		}
	}
}
