#region Using Statements

using System;

#endregion

namespace Halfling.Graphics
{
	/// <summary>
	/// Computes the standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of byte ranges.
	/// </summary>
	public class Crc32Algorithm
	{
		#region Variables
		static readonly uint[] _table = CreateTable();

		uint _crc;
		#endregion

		#region Lifetime
		public Crc32Algorithm()
		{
			Initialize();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Resets the running CRC so that a new computation can start.
		/// </summary>
		public void Initialize()
		{
			_crc = 0xFFFFFFFFu;
		}

		/// <summary>
		/// Adds the given bytes to the running CRC and returns the CRC of everything added since Initialize().
		/// </summary>
		public uint ComputeCrc(byte[] buffer, int offset, int count)
		{
			if (buffer == null) throw new ArgumentNullException(nameof(buffer));
			if (offset < 0 || count < 0 || offset + count > buffer.Length) throw new ArgumentOutOfRangeException(nameof(count));

			uint crc = _crc;
			for (int i = offset; i < offset + count; i++)
			{
				crc = _table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
			}
			_crc = crc;
			return ~crc;
		}

		static uint[] CreateTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[i] = c;
			}
			return table;
		}
		#endregion
	}
}
