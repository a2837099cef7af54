/*
 * Holds a description of the machine that is fixed at construction and formats it as a five-line
 * report.
 */
using System.Text;

namespace Halfling.Windows
{
	/// <summary>
	/// Describes the operating system and the hardware of the machine.
	/// </summary>
	public class SystemInfo
	{
		#region Properties

		public string OSName { get; private set; }

		public string OSBit { get; private set; }

		public string OSVersion { get; private set; }

		public string ProcessorName { get; private set; }

		public int ProcessorThreads { get; private set; }

		public ulong RamSize { get; private set; }

		public string GpuName { get; private set; }

		public ulong GpuMemory { get; private set; }

		public string GpuDriverVersion { get; private set; }

		#endregion

		#region Constructor

		public SystemInfo(string osName, string osBit, string osVersion, string procName, int procThreads, ulong ramSize,
			string gpuName, ulong gpuMem, string gpuDriverVersion)
		{
			OSName = osName;
			OSBit = osBit;
			OSVersion = osVersion;
			ProcessorName = procName;
			ProcessorThreads = procThreads;
			RamSize = ramSize;
			GpuName = gpuName;
			GpuMemory = gpuMem;
			GpuDriverVersion = gpuDriverVersion;
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine("System info:");
			sb.AppendLine($"  OS: {OSName} {OSBit} ({OSVersion})");
			sb.AppendLine($"  Processor: {ProcessorName}, {ProcessorThreads} threads");
			// Byte counts are divided by 1024*1024 with integer division, so partial megabytes are
			// dropped: 8589934592 bytes shows as 8,192 MB. The n0 format adds the current
			// culture's group separators.
			sb.AppendLine($"  Memory: {RamSize / (1024 * 1024):n0} MB");
			// Append rather than AppendLine, so the report ends without a trailing line break.
			sb.Append($"  Graphics: {GpuName}, {GpuMemory / (1024 * 1024):n0} MB, driver {GpuDriverVersion}");
			return sb.ToString();
		}

		#endregion
	}
}
