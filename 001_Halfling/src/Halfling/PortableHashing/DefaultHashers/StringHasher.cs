using System;

namespace Halfling.PortableHashing.DefaultHashers
{
	/// <summary>
	/// Hashes strings the same way on every machine and run (FNV-1a over the UTF-16 code units).
	/// </summary>
	public class StringHasher : IPortableHasher
	{
		public bool CanPortableHash(PortableHasher hasher, Type type)
		{
			return type == typeof(string);
		}

		/// <summary>
		/// Hashes a string; <paramref name="hasher"/> and <paramref name="type"/> are not needed and may be null.
		/// A null string hashes to 0.
		/// </summary>
		public int GetPortableHash(PortableHasher hasher, object obj, Type type)
		{
			string s = (string)obj;
			if (s == null)
				return 0;
			unchecked
			{
				uint hash = 2166136261;
				foreach (char c in s)
				{
					hash ^= (byte)c;
					hash *= 16777619;
					hash ^= (byte)(c >> 8);
					hash *= 16777619;
				}
				return (int)hash;
			}
		}
	}
}
