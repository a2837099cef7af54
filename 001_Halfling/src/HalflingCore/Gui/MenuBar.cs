/*
 * Provides a bar whose child widgets are laid out inside its nine-slice. The bar's desired size is
 * the nine-slice plus the children. Each category added is a MenuCategory built from
 * MenuCategory.Default, holding either a fixed string or a text provider. The quick variants also
 * attach a QuickWidgetManager to the new category's menu box. Default is built lazily from
 * StaticWidget.Default, docks at the top and stretches its children left to right.
 */
using System;

using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Inputs;
using Halfling.Gui.Quick.Components;
using Halfling.Serialization;

namespace Halfling.Gui
{
	[ReflectiveSerialization(Explicit=true)]
	public class MenuBar:StaticWidget{
		public static MenuBar Default{
			get{
				if(p_default==null){
					// The null-template constructor avoids reading Default while it is still being
					// built.
					p_default=new MenuBar(null);
					p_default.CopySettingsFrom(StaticWidget.Default);
					
					//Specific changes.
					p_default.DockMode=DockMode.Top;
					
					p_default.Height=24f;
					
					p_default.NineSlice.Flags=NineSliceFlags.Center;
					
					// Children are stretched left to right and are both culled and clipped to the
					// bar.
					p_default.Children.LayoutAlgorithm=LayoutAlgorithms.StretchLeftToRight;
					p_default.Children.CullChildren=true;
					p_default.Children.ClipChildren=true;
				}
				return p_default;
			}
			set{
				p_default=value;
			}
		}
		
		//CONSTRUCTORS.
		public MenuBar(MenuBar copySettingsFrom):base(null){
			//Children.
			Children=new WidgetLayoutChildren<Widget>(NineSlice);
			// The children are placed inside NineSlice's area, and they also feed the auto-size
			// provider below.
			Components.Add(Children);
			
			//Auto size.
			AutoSize.DesiredSizeProvider=new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add,
			                                                          NineSlice,Children);
			
			// Settings are copied after Children exists, because the copy writes into it.
			if(copySettingsFrom!=null)
				CopySettingsFrom(copySettingsFrom);
		}
		public MenuBar():this(Default){
		}
		//---
		
		public void CopySettingsFrom(MenuBar other){
			if(other==null)
				throw new ArgumentNullException("other");
			
			DoCopySettingsFrom(base.CopySettingsFrom,other,
			                   delegate {
			                   	// Copies the children component's settings from the source bar.
			                   	Children.CopySettingsFrom<Widget>(other.Children);
			                   });
		}
		
		public MenuCategory AddCategory(string name){
			// The parameterless constructor copies MenuCategory.Default.
			MenuCategory cat=new MenuCategory();
			cat.Text=name;
			
			Children.Add(cat);
			
			return cat;
		}
		public MenuCategory AddCategory(Components.Text.ITextProvider name){
			MenuCategory cat=new MenuCategory();
			cat.TextProvider=name;
			
			Children.Add(cat);
			
			return cat;
		}
		
		public void AddQuickCategory(string name,QuickGuiCallback onQuickGui){
			MenuCategory cat=AddCategory(name);
			// The manager is built around the category's MenuBox and is added to that box's
			// components. The callback then fills the dropdown.
			QuickWidgetManager man=new QuickWidgetManager(onQuickGui,cat.MenuBox);
			cat.MenuBox.Components.Add(man);
		}
		public void AddQuickCategory(Components.Text.ITextProvider name,QuickGuiCallback onQuickGui){
			MenuCategory cat=AddCategory(name);
			QuickWidgetManager man=new QuickWidgetManager(onQuickGui,cat.MenuBox);
			cat.MenuBox.Components.Add(man);
		}
	}
}
