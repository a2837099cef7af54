/*
 * A scroll box with a QuickWidgetManager component and its own tooltip label. New instances copy
 * their settings from a shared template, `Default`, which is built on first read. The constructors
 * create the manager and the label before copying settings from that template. The Activated and
 * Deactivated handlers add the label to Root's drop targets and remove it again.
 */
using System;
using Halfling.Gui.Quick.Components;

namespace Halfling.Gui.Quick
{
	public class QuickScrollBox : ScrollBox
	{
		public static new QuickScrollBox Default
		{
			get
			{
				// The template is built with a null template argument so that the constructor
				// skips copying. The one-argument constructor reads `Default`, so going through it
				// here would recurse forever. Setting `Default` to null makes the next read build
				// a fresh template.
				if(p_default == null)
				{
					p_default = new QuickScrollBox(null, null);
					p_default.CopySettingsFrom<Widget>(ScrollBox.Default);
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
		
		public QuickScrollBox(QuickGuiCallback callback, QuickScrollBox copySettingsFrom) : base(null)
		{
			QuickWidgetManager = new QuickWidgetManager(callback, this);
			Components.Add(QuickWidgetManager);
			ToolTipLabel = new ToolTipLabel(null);
			
			// The manager and the tooltip label must exist before the copy below, because the copy
			// delegate calls CopySettingsFrom on both of them.
			ToolTipDisplay = ToolTipLabel;
			
			if(copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
			
			Activated += OnActivated;
			Deactivated += OnDeactivated;
		}
		
		public QuickScrollBox(QuickGuiCallback callback) : this(callback, QuickScrollBox.Default)
		{}
		
		public void CopySettingsFrom(QuickScrollBox other)
		{
			if(other == null)
				throw new System.ArgumentNullException("other");
			
			DoCopySettingsFrom<QuickScrollBox>(CopySettingsFrom<Widget>, other, delegate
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
