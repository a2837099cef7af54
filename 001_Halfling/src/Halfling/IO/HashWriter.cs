/*
 * Collects binary writes in memory and hashes everything written so far with MD5, either as raw
 * bytes or as a lowercase hex string.
 */
using System.IO;

namespace Halfling.IO
{
	public class HashWriter : BinaryWriter
	{
		#region Constructors

		public HashWriter()
			: base(new MemoryStream())
		{
		}

		#endregion
		#region Public members

		public byte[] ComputeHash()
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
			{
				var stream = (MemoryStream)BaseStream;
				// GetBuffer may be larger than the data written, so only Length bytes are hashed.
				return md5.ComputeHash(stream.GetBuffer(), 0, (int)stream.Length);
			}
		}

		public string ComputeHashString()
		{
			byte[] hash = ComputeHash();
			using (var builder = Pooling.TempStringBuilder.Alloc())
			{
				for (int i = 0; i < hash.Length; i++)
					builder.StringBuilder.Append(hash[i].ToString("x2"));
				return builder.ToString();
			}
		}

		#endregion
	}
}
