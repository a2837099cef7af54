using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.ScrollBars;
using Halfling.Gui.Components.Values;
using Halfling.Serialization;

namespace Halfling.Gui
{
	// Parts and settings of the scroll bar whose members are in VS2019/Halfling/Core/Gui/ScrollBar.cs.
	public partial class ScrollBar : IRangedValueProvider<float>, IModifiableValueProvider<float>
	{
		#region Parts

		/// <summary>The increment/decrement buttons, docked at the ends.</summary>
		public WidgetDockedChildren<Widget> DockedChildren { get; private set; }
		/// <summary>The paddle and the two page areas, between the buttons.</summary>
		public WidgetLayoutChildren<Widget> Children { get; private set; }
		public ImageButton IncrementButton { get; private set; }
		public ImageButton DecrementButton { get; private set; }
		public ScrollBarPaddle Paddle { get; private set; }
		/// <summary>Clicking between the paddle and the increment end adds a page.</summary>
		public ScrollBarPager IncreasePager { get; private set; }
		/// <summary>Clicking between the paddle and the decrement end removes a page.</summary>
		public ScrollBarPager DecreasePager { get; private set; }

		#endregion

		#region Settings

		/// <summary>Value added or removed by the increment and decrement buttons.</summary>
		[Serialize(Optional = true)]
		public float IncrementAmount { get; set; } = 1;

		/// <summary>Values snap to multiples of this; 0 leaves them continuous.</summary>
		[Serialize(Optional = true)]
		public float Interval { get; set; }

		/// <summary>Value added or removed by clicking the page areas.</summary>
		[Serialize(Optional = true)]
		public float PageSize { get; set; } = 1;

		#endregion
	}
}
