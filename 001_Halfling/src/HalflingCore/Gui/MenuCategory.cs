/*
 * Builds a drop-down menu button whose child widgets live in a separate scroll box, MenuBox, which
 * is positioned relative to the button by a rect controller. The constructor carves an icon area
 * out of the normal-state nine-slice and sends all four state text renderers into the rest of that
 * area. It also wires a menu focus controller over MenuBox.Children, with this button as its
 * toggle trigger, and feeds that controller to the focus audio and drop-target components. Default
 * lazily builds a shared template that the parameterless constructor copies. The Add methods each
 * create a child, optionally switch on its icon and hook a handler, then append it to MenuBox.
 */
using System;

using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Droppers;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Menus;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Components.Rects;
using Halfling.Serialization;

namespace Halfling.Gui
{
	[ReflectiveSerialization(Explicit=true)]
	public partial class MenuCategory:Button{
		/// <summary>
		/// The getter builds the template on first read; assigning null makes the next read rebuild
		/// it, and assigning a category changes what later parameterless constructions copy.
		/// </summary>
		public new static MenuCategory Default{
			get{
				if(p_default==null){
					// Passing null instead of using the parameterless constructor matters: that
					// constructor reads Default, which is still null here, and would recurse.
					p_default=new MenuCategory(null);
					// Button defaults go in first so the overrides below replace them.
					p_default.CopySettingsFrom(Button.Default);
					
					p_default.AutoSize.AutoWidthMode=AutoSizeMode.Enable;
					
					//For "icon in corner."
					p_default.StateNormalNineSlice.Flags=NineSliceFlags.Center;
					p_default.StateHighlightedNineSlice.Flags=NineSliceFlags.Center;
					p_default.StatePressedNineSlice.Flags=NineSliceFlags.Center;
					p_default.StateDisabledNineSlice.Flags=NineSliceFlags.Center;
					
					p_default.StateNormalTextRenderer.OversizeMode=OversizeMode.None;
					p_default.StateHighlightedTextRenderer.OversizeMode=OversizeMode.None;
					p_default.StatePressedTextRenderer.OversizeMode=OversizeMode.None;
					p_default.StateDisabledTextRenderer.OversizeMode=OversizeMode.None;
					
					// The same padding goes to every state so the text stays in place when the
					// state changes.
					p_default.StateNormalTextRenderer.Padding=new Borders(8f,0f,8f,0f);
					p_default.StateHighlightedTextRenderer.Padding=new Borders(8f,0f,8f,0f);
					p_default.StatePressedTextRenderer.Padding=new Borders(8f,0f,8f,0f);
					p_default.StateDisabledTextRenderer.Padding=new Borders(8f,0f,8f,0f);
					
					// Clicking inside neither focuses nor defocuses; clicking outside defocuses.
					p_default.FocusController.EnableClickInsideToFocus=false;
					p_default.FocusController.EnableClickOutsideToDefocus=true;
					p_default.FocusController.EnableClickInsideToDefocus=false;
					p_default.FocusController.EnableChainedWidgetChecking=true;
					
					p_default.MenuBoxRectController.RestrictAutoSizeBounds=true;
					p_default.MenuBoxRectController.SourceCorner=Corner.BottomLeft;
					p_default.MenuBoxRectController.TargetCorner=Corner.TopLeft;
					p_default.MenuBoxRectController.PreferredHorizontalSpace=float.MaxValue;
					p_default.MenuBoxRectController.PreferredVerticalSpace=float.MaxValue;
					// With both match flags off, the menu box keeps its own auto-sized extent
					// instead of taking this button's.
					p_default.MenuBoxRectController.MatchWidth=false;
					p_default.MenuBoxRectController.MatchHeight=false;
					
					// The menu box takes ScrollBox defaults first, then starts hidden and stacks
					// its children in a single column.
					p_default.MenuBox.CopySettingsFrom(ScrollBox.Default);
					p_default.MenuBox.AutoSize.AutoWidthMode=AutoSizeMode.Enable;
					p_default.MenuBox.AutoSize.AutoHeightMode=AutoSizeMode.Enable;
					p_default.MenuBox.SelfActive=false;
					p_default.MenuBox.Children.LayoutAlgorithm=LayoutAlgorithms.StretchTopToBottom;
					p_default.MenuBox.ScrollBarController.ShowHorizontal=ScrollBarShowMode.WhenNeeded;
					p_default.MenuBox.ScrollBarController.ShowVertical=ScrollBarShowMode.WhenNeeded;
					p_default.MenuBox.HorizontalScrollBar.SelfActive=false;
					p_default.MenuBox.VerticalScrollBar.SelfActive=false;
					
					//Icon.
					p_default.IconRectController.BorderPadding=new Borders(0f);
					p_default.IconRectController.InnerRectSize=new Vector2D(0f,0f);
					p_default.IconSprite.SelfActive=false;
					p_default.IconBackingSprite.SelfActive=false;
				}
				return p_default;
			}
			set{
				p_default=value;
			}
		}
		
		//CONSTRUCTORS.
		public MenuCategory(MenuCategory copySettingsFrom):base(null){
			//Icon rect.
			IconRectController=new InnerRectProvider(StateNormalNineSlice);
			// The text area wants the largest of the four state texts, so switching state never
			// changes the requested size.
			IconRectController.RemainderContentsDesiredSizeProvider=new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
			                                                                                     StateNormalTextRenderer,StateHighlightedTextRenderer,StatePressedTextRenderer,StateDisabledTextRenderer);
			
			// Both sprites share IconRectController, so the backing and the icon occupy the same
			// rect.
			IconBackingSprite=new Components.Graphics.WidgetSingleSprite(IconRectController);
			Components.Add(IconBackingSprite);
			
			IconSprite=new Components.Graphics.WidgetSingleSprite(IconRectController);
			Components.Add(IconSprite);
			
			// Text is laid out in what remains after the icon rect, so it sits beside the icon
			// instead of under it.
			StateNormalTextRenderer.RectProvider=IconRectController.RemainderRectProvider;
			StateHighlightedTextRenderer.RectProvider=IconRectController.RemainderRectProvider;
			StatePressedTextRenderer.RectProvider=IconRectController.RemainderRectProvider;
			StateDisabledTextRenderer.RectProvider=IconRectController.RemainderRectProvider;
			//---
			
			//Auto size.
			AutoSize.DesiredSizeProvider=new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add,
			                                                          new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
			                                                                                       StateNormalNineSlice,StateHighlightedNineSlice,StatePressedNineSlice,StateDisabledNineSlice),
			                                                          IconRectController);
			
			//Menu box.
			MenuBox=new ScrollBox(null);
			// The controller is a component of MenuBox but tracks this button, so the box follows
			// the button wherever it moves.
			MenuBoxRectController=new WidgetRelativeRectController(this);
			MenuBox.Components.Add(MenuBoxRectController);
			
			//Focus controller.
			FocusedWidgetManager=new FocusedWidgetManager();
			// The focus controller needs MenuBox.Children, and the audio and drop-target
			// components need the controller, so this order can't be changed.
			FocusController=new WidgetMenuFocusController(FocusedWidgetManager,MenuBox.Children);
			FocusController.ToggleTrigger=this;
			Components.Add(FocusController);
			
			//Focus audio.
			FocusStateAudio=new WidgetFocusStateAudio(FocusController);
			Components.Add(FocusStateAudio);
			
			//Drop target controller.
			DropTargetController=new WidgetDropTargetController(FocusController);
			DropTargetController.DropTarget=MenuBox;
			Components.Add(DropTargetController);
			
			// Copying comes last because CopySettingsFrom touches every component created above;
			// null skips it, which is how Default is built.
			if(copySettingsFrom!=null)
				CopySettingsFrom(copySettingsFrom);
		}

		public MenuCategory():this(Default){
		}
		//---
		
		public void CopySettingsFrom(MenuCategory other){
			// Unlike the constructor, this method rejects null instead of skipping the copy.
			if(other==null)
				throw new ArgumentNullException("other");
			
			// The base button copy is passed along with a delegate that copies each component of
			// this class from the matching component of other.
			DoCopySettingsFrom(base.CopySettingsFrom,other,
			                   delegate{
			                   	IconRectController.CopySettingsFrom(other.IconRectController);
			                   	IconSprite.CopySettingsFrom(other.IconSprite);
			                   	IconBackingSprite.CopySettingsFrom(other.IconBackingSprite);
			                   	
			                   	FocusController.CopySettingsFrom(other.FocusController);
			                   	FocusStateAudio.CopySettingsFrom(other.FocusStateAudio);
			                   	
			                   	DropTargetController.CopySettingsFrom(other.DropTargetController);
			                   	
			                   	MenuBox.CopySettingsFrom(other.MenuBox);
			                   	MenuBoxRectController.CopySettingsFrom(other.MenuBoxRectController);
			                   });
		}
		
		//... BASICS.
		public MenuItem AddItem(string name,ISprite icon=null,EventHandler<EventArgs> onClicked=null){
			MenuItem item=new MenuItem();
			item.Text=name;
			
			// The icon sprite is activated only when an icon is given; otherwise the item keeps
			// its own default.
			if(icon!=null){
				item.IconSprite.SelfActive=true;
				item.IconSprite.CopySpriteFrom(icon);
			}
			
			if(onClicked!=null)
				item.Clicked+=onClicked;
			
			MenuBox.AddChild(item);
			return item;
		}
		/// <summary>
		/// Same as the string overload, except the text comes from a provider.
		/// </summary>
		public MenuItem AddItem(Components.Text.ITextProvider name,ISprite icon=null,EventHandler<EventArgs> onClicked=null){
			MenuItem item=new MenuItem();
			item.TextProvider=name;
			
			if(icon!=null){
				item.IconSprite.SelfActive=true;
				item.IconSprite.CopySpriteFrom(icon);
			}
			
			if(onClicked!=null)
				item.Clicked+=onClicked;
			
			MenuBox.AddChild(item);
			return item;
		}
		
		public MenuToggleItem AddToggleItem(ToggleButton.Style style,string name,bool selected=false,ISprite icon=null,EventHandler<EventArgs> onSelectedChanged=null){
			MenuToggleItem item=new MenuToggleItem(style);
			item.Text=name;
			
			// The selection is set before the handler is attached, so this starting value cannot
			// reach onSelectedChanged.
			item.IsSelected=selected;
			
			if(icon!=null){
				item.IconSprite.SelfActive=true;
				item.IconSprite.CopySpriteFrom(icon);
			}
			
			if(onSelectedChanged!=null){
				// One handler is attached to both events, so it runs on every change and must read
				// IsSelected to learn the new state.
				item.SelectionController.Selected+=onSelectedChanged;
				item.SelectionController.Deselected+=onSelectedChanged;
			}
			
			MenuBox.AddChild(item);
			return item;
		}
		/// <summary>
		/// Same as the string overload, except the text comes from a provider.
		/// </summary>
		public MenuToggleItem AddToggleItem(ToggleButton.Style style,Components.Text.ITextProvider name,bool selected=false,ISprite icon=null,EventHandler<EventArgs> onSelectedChanged=null){
			MenuToggleItem item=new MenuToggleItem(style);
			item.TextProvider=name;
			
			item.IsSelected=selected;
			
			if(icon!=null){
				item.IconSprite.SelfActive=true;
				item.IconSprite.CopySpriteFrom(icon);
			}
			
			if(onSelectedChanged!=null){
				item.SelectionController.Selected+=onSelectedChanged;
				item.SelectionController.Deselected+=onSelectedChanged;
			}
			
			MenuBox.AddChild(item);
			return item;
		}
		
		//... QUICK WIDGET MANAGER OPTIONS.
		public MenuSubCategory AddSubCategory(string name,ISprite icon=null){
			// A sub-category is a nested menu added as an ordinary child of this box.
			MenuSubCategory cat=new MenuSubCategory();
			cat.Text=name;
			
			if(icon!=null){
				cat.IconSprite.SelfActive=true;
				cat.IconSprite.CopySpriteFrom(icon);
			}
			
			MenuBox.AddChild(cat);
			return cat;
		}
		public MenuSubCategory AddSubCategory(Components.Text.ITextProvider name,ISprite icon=null){
			MenuSubCategory cat=new MenuSubCategory();
			cat.TextProvider=name;
			
			if(icon!=null){
				cat.IconSprite.SelfActive=true;
				cat.IconSprite.CopySpriteFrom(icon);
			}
			
			MenuBox.AddChild(cat);
			return cat;
		}
		
		public void AddQuickSubCategory(string name,QuickGuiCallback onQuickGui,ISprite icon=null){
			MenuSubCategory cat=AddSubCategory(name,icon);
			// The manager fills the sub-category's own MenuBox from the callback. The sub-category
			// is not returned, so callers cannot reach it afterward.
			QuickWidgetManager man=new QuickWidgetManager(onQuickGui,cat.MenuBox);
			cat.Components.Add(man);
		}
		public void AddQuickSubCategory(Components.Text.ITextProvider name,QuickGuiCallback onQuickGui,ISprite icon=null){
			MenuSubCategory cat=AddSubCategory(name,icon);
			// Same as the string overload, except the name comes from a provider.
			QuickWidgetManager man=new QuickWidgetManager(onQuickGui,cat.MenuBox);
			cat.Components.Add(man);
		}
		
		//... OTHERS.
		public MenuSeparator AddSeparator(){
			// Separators take no arguments and are appended in call order like every other child.
			MenuSeparator separator=new MenuSeparator();
			
			MenuBox.AddChild(separator);
			return separator;
		}
	}
}
