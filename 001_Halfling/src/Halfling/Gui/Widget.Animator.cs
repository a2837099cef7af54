using Halfling.Gui.Components.Animation;

namespace Halfling.Gui
{
	public partial class Widget
	{
		private WidgetAnimator p_animator;

		/// <summary>
		/// The widget's animator; added to the components the first time it is asked for.
		/// </summary>
		public WidgetAnimator Animator
		{
			get
			{
				if (p_animator == null)
				{
					p_animator = new WidgetAnimator();
					Components.Add(p_animator);
				}
				return p_animator;
			}
		}
	}
}
