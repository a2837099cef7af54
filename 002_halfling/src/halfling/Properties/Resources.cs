using System.IO;
using System.Reflection;

namespace Halfling.Properties
{
	/// <summary>
	/// The resources embedded in HalflingPlatformWDX.
	/// </summary>
	internal static class Resources
	{
		private static byte[] s_clearShader;

		/// <summary>
		/// The HLSL text of the shader that clears part of a render target (entry points "vert" and "pix").
		/// </summary>
		internal static byte[] ClearShader => s_clearShader ?? (s_clearShader = Load("Halfling.Properties.ClearShader.hlsl"));

		private static byte[] Load(string name)
		{
			using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
			{
				if (stream == null)
				{
					throw new FileNotFoundException($"Resource '{name}' is not embedded in {typeof(Resources).Assembly.GetName().Name}.");
				}

				var bytes = new byte[stream.Length];
				int read = 0;
				while (read < bytes.Length)
				{
					int n = stream.Read(bytes, read, bytes.Length - read);
					if (n == 0)
					{
						break;
					}
					read += n;
				}
				return bytes;
			}
		}
	}
}
