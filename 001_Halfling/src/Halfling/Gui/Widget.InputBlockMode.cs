namespace Halfling.Gui
{
	public partial class Widget
	{
		/// <summary>
		/// Whether the widget takes the mouse wherever it is over it (<see cref="Gui.InputBlockMode.Always"/>, same as
		/// <see cref="BlocksInput"/>) or only where its content takes it (<see cref="Gui.InputBlockMode.Auto"/>).
		/// </summary>
		public InputBlockMode InputBlockMode
		{
			get { return BlocksInput ? InputBlockMode.Always : InputBlockMode.Auto; }
			set { BlocksInput = value == InputBlockMode.Always; }
		}
	}
}
