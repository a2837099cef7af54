namespace Halfling.Windows
{
	/// <summary>
	/// Describes a monitor that a window can be shown on.
	/// </summary>
	public class MonitorInfo
	{
		public int MonitorIndex { get; private set; }

		public string Name { get; private set; }

		public MonitorInfo(int monitorIndex, string name)
		{
			MonitorIndex = monitorIndex;
			Name = name;
		}

		public override string ToString()
		{
			return $"{MonitorIndex + 1}: {Name}";
		}
	}
}
