/*
 * Gives WindowBox<Widget> a non-generic name whose Default property forwards to the generic
 * class's static Default.
 */
#region --- USINGS ---
#endregion

namespace Halfling.Gui {
	public class WindowBox : WindowBox<Widget> {

		/// <summary>
		/// Setting Default through either class name changes the same static value.
		/// </summary>
		public static new WindowBox<Widget> Default {
			get {
				return WindowBox<Widget>.Default;
			} set {
				WindowBox<Widget>.Default = value;
			}
		}

		public WindowBox(WindowBox<Widget> copySettingsFrom) : base(copySettingsFrom) {
		}

		public WindowBox() : base(Default) {
		}

	}
}
