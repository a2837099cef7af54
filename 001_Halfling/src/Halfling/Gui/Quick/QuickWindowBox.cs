/*
 * A window box with a QuickWidgetManager component and a tooltip label of its own. New instances
 * copy their settings from `Default`, a shared template built on first read. The template is a 300
 * by 300 window titled "Quick Window Box" with 2-unit padding. While the box is active, its
 * tooltip label is registered with Root as a drop target, and it is removed on deactivation.
 */
using System;
using Halfling.Gui.Quick.Components;

namespace Halfling.Gui.Quick
{
	public class QuickWindowBox : WindowBox
	{
		public static new QuickWindowBox Default
		{
			get
			{
				// The template is built without a template of its own, because going through the
				// one-argument constructor would read `Default` again and recurse. Assigning null
				// forces a rebuild on the next read.
				if(p_default == null)
				{
					p_default = new QuickWindowBox(null, null);
					p_default.CopySettingsFrom<Widget>(WindowBox.Default);
					p_default.Size = new Geometry.Vector2D(300.0f, 300.0f);
					p_default.TitleLabel.Text = "Quick Window Box";
					p_default.Children.WidgetPadding = new Geometry.Vector2D(2.0f, 2.0f);
					p_default.Children.BorderPadding = new Borders(2.0f);
					p_default.ToolTipLabel.CopySettingsFrom(ToolTipLabel.Default);
				}
				
				return p_default;
			}
			set
			{
				p_default = value;
			}
		}
		
		public QuickWindowBox(QuickGuiCallback callback, QuickWindowBox copySettingsFrom) : base(null)
		{
			QuickWidgetManager = new QuickWidgetManager(callback, this);
			Components.Add(QuickWidgetManager);
			ToolTipLabel = new ToolTipLabel(null);
			
			// The manager and the label are created first because the copy delegate calls
			// CopySettingsFrom on both; a null template leaves them with their fresh defaults.
			ToolTipDisplay = ToolTipLabel;
			
			if(copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
			
			Activated += OnActivated;
			Deactivated += OnDeactivated;
		}
		
		public QuickWindowBox(QuickGuiCallback callback) : this(callback, QuickWindowBox.Default)
		{}
		
		public void CopySettingsFrom(QuickWindowBox other)
		{
			if(other == null)
				throw new System.ArgumentNullException("other");
			
			DoCopySettingsFrom<QuickWindowBox>(CopySettingsFrom<Widget>, other, delegate
			{
				QuickWidgetManager.CopySettingsFrom(other.QuickWidgetManager);
				ToolTipLabel.CopySettingsFrom(other.ToolTipLabel);
			});
		}

		private void OnActivated(object sender, EventArgs e)
		{
			Root.AddDropTarget(ToolTipLabel);
		}

		private void OnDeactivated(object sender, EventArgs e)
		{
			Root.RemoveDropTarget(ToolTipLabel);
		}
	}
}
