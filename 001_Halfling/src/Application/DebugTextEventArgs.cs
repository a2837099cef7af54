using System;
using System.Text;

namespace Halfling.Application {
	/// <summary>
	/// EventArgs which can be used to quickly append debug text.
	/// </summary>
	public partial class DebugTextEventArgs : EventArgs {

		/// <summary>
		/// Appends the debug text.
		/// </summary>
		/// <param name="text">Text.</param>
		public void AppendDebugText(string text) {
			_sb.Append(text);
		}

		/// <summary>
		/// Gets the debug text.
		/// </summary>
		/// <returns>The debug text.</returns>
		public string GetDebugText() {
			return _sb.ToString();
		}

		public DebugTextEventArgs() => _sb = new StringBuilder();
	}
}
