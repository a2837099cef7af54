using Halfling.Geometry;
using ZennoVik.Ships;

namespace ZennoVik.Game.Gui
{
	interface ISelectionState
	{
		///<summary>
		/// Gets a value indicating whether this state should respond to <see cref="Inputs.ClearSelectionState" />.
		///</summary>
		bool ClearOnEscape { get; }

		void OnSelected();
		void OnDeselected();
		void DrawUnderlay();
		void DrawOverlay();
		void Input();
	}
}
