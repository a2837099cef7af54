using System.IO;
using System.Resources;

namespace HalflingCore.Properties
{
	/// <summary>
	/// The engine's built-in resources, embedded in HalflingCore.dll (the project embeds the files of
	/// 001_Halfling/src/Halfling/Properties under the logical name HalflingCore.Properties.&lt;file name&gt;).
	/// </summary>
	internal static partial class Resources
	{
		/// <summary>
		/// Gets the text of the default shader (DefaultShader.hlsl), which every graphics manager creates at start.
		/// </summary>
		internal static byte[] DefaultShader => GetBytes("DefaultShader.hlsl");

		/// <summary>
		/// Gets the text of the default circle shader (DefaultCircleShader.hlsl), which CircleRenderer draws with.
		/// </summary>
		internal static byte[] DefaultCircleShader => GetBytes("DefaultCircleShader.hlsl");

		/// <summary>
		/// Gets the text of the default particle shader (DefaultParticleShader.hlsl), which StandardParticleQuadRenderer draws with.
		/// </summary>
		internal static byte[] DefaultParticleShader => GetBytes("DefaultParticleShader.hlsl");

		private static byte[] GetBytes(string fileName)
		{
			string name = "HalflingCore.Properties." + fileName;
			using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
			{
				if (stream == null)
					throw new MissingManifestResourceException($"The resource '{name}' is not embedded in {typeof(Resources).Assembly.GetName().Name}.");

				var bytes = new byte[stream.Length];
				int read = 0;
				while (read < bytes.Length)
				{
					int n = stream.Read(bytes, read, bytes.Length - read);
					if (n == 0)
						break;
					read += n;
				}
				return bytes;
			}
		}
	}
}
