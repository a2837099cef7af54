/*
 * Provides a selectable list entry that shows its own selected nine-slice and text renderer while
 * selected, and hides the normal, highlighted and pressed visuals during that time. The
 * constructor adds the two selected components. It then wraps the inherited state toggles with
 * selection checks and builds the auto-size provider. Last, it copies settings from a template,
 * which by default is the lazily built static Default. A TextChanged handler copies the button's
 * text into the selected renderer.
 */
using System;

using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;

namespace Halfling.Gui
{
	[ReflectiveSerialization(Explicit=true)]
	public class ListItem:SelectableButton	{
		/// <summary>
		/// Built on the first get and then cached in p_default. The setter replaces the template
		/// that later parameterless constructors copy from.
		/// </summary>
		public new static ListItem Default{
			get{
				if(p_default==null){
					// Uses the null-template constructor. ListItem() would read Default again
					// while p_default is still null and recurse without end.
					p_default=new ListItem(null);
					// Button's defaults are copied first and the overrides below come after, so
					// the copy does not overwrite them.
					p_default.CopySettingsFrom(Button.Default);
					
					//Size.
					p_default.Height=28f;
					//---
					
					//NineSlice ones.
					p_default.StateNormalNineSlice.Flags=NineSliceFlags.Center;
					p_default.StateHighlightedNineSlice.Flags=NineSliceFlags.Center;
					p_default.StatePressedNineSlice.Flags=NineSliceFlags.Center;
					p_default.StateDisabledNineSlice.Flags=NineSliceFlags.Center;
					//---
					
					//TextRenderer ones.
					p_default.StateNormalTextRenderer.HAlignment=Halfling.Graphics.Text.HAlignment.Left;
					p_default.StateNormalTextRenderer.OversizeMode=Halfling.Graphics.Text.OversizeMode.None;
					// Each of the four state text renderers gets the same left alignment, no
					// oversize mode and 3-unit padding.
					p_default.StateNormalTextRenderer.Padding=new Borders(3f);
					
					p_default.StateHighlightedTextRenderer.HAlignment=Halfling.Graphics.Text.HAlignment.Left;
					p_default.StateHighlightedTextRenderer.OversizeMode=Halfling.Graphics.Text.OversizeMode.None;
					p_default.StateHighlightedTextRenderer.Padding=new Borders(3f);
					
					p_default.StatePressedTextRenderer.HAlignment=Halfling.Graphics.Text.HAlignment.Left;
					p_default.StatePressedTextRenderer.OversizeMode=Halfling.Graphics.Text.OversizeMode.None;
					p_default.StatePressedTextRenderer.Padding=new Borders(3f);
					
					p_default.StateDisabledTextRenderer.HAlignment=Halfling.Graphics.Text.HAlignment.Left;
					p_default.StateDisabledTextRenderer.OversizeMode=Halfling.Graphics.Text.OversizeMode.None;
					p_default.StateDisabledTextRenderer.Padding=new Borders(3f);
					//---
					
					p_default.SelectedNineSlice.CopySettingsFrom(p_default.StateNormalNineSlice);
					// The selected nine-slice starts from the normal nine-slice's settings. Its
					// border sprites then get opaque yellow (1,1,0,1) and its center sprite
					// half-transparent yellow (alpha 0.5).
					p_default.SelectedNineSlice.CopyBordersFrom(new Sprite(null,new Color(1f,1f,0f,1f),Vector2D.Zero,Rect.Zero));
					p_default.SelectedNineSlice.CenterSprite.CopyFrom(new Sprite(null,new Color(1f,1f,0f,0.500f),Vector2D.Zero,Rect.Zero));
					p_default.SelectedNineSlice.Flags=NineSliceFlags.Center;
					
					// This must run after the normal renderer's settings above, so the selected
					// text inherits the same alignment and padding.
					p_default.SelectedTextRenderer.CopySettingsFrom(p_default.StateNormalTextRenderer);
					
					//Selection Controller.
					p_default.SelectionController.EnableDeselect=false;
					//---
				}
				return p_default;
			}
			set{
				p_default=value;
			}
		}
		
		//CONSTRUCTORS.
		public ListItem(ListItem copySettingsFrom):base(null){
			//Selected Sprite.
			SelectedNineSlice=new Components.Graphics.WidgetNineSlice(this);
			// Inserted at the normal text renderer's index, so it comes before the text renderers
			// in the component list and not after them.
			Components.Insert(Components.IndexOf(StateNormalTextRenderer),SelectedNineSlice);
			
			//Selected Sprite Text Renderer.
			SelectedTextRenderer=new Components.Graphics.WidgetTextRenderer(SelectedNineSlice);
			// Built from SelectedNineSlice, so it can only be created after it. It goes at the end
			// of the component list.
			Components.Add(SelectedTextRenderer);
			
			//Toggles.
			ComponentToggles[SelectedNineSlice]=new SelectionStateToggle(SelectionController,true);
			
			// Reads the toggle the base class set and wraps it. The visual still follows its
			// button state, but it is off while selected. For example, a selected and highlighted
			// item shows SelectedNineSlice, not the highlighted nine-slice.
			ComponentToggles[StateNormalNineSlice]=new AndToggle(new SelectionStateToggle(SelectionController,false),ComponentToggles[StateNormalNineSlice]);
			ComponentToggles[StateHighlightedNineSlice]=new AndToggle(new SelectionStateToggle(SelectionController,false),ComponentToggles[StateHighlightedNineSlice]);
			ComponentToggles[StatePressedNineSlice]=new AndToggle(new SelectionStateToggle(SelectionController,false),ComponentToggles[StatePressedNineSlice]);
			
			ComponentToggles[SelectedTextRenderer]=new SelectionStateToggle(SelectionController,true);
			
			// Same wrapping for the text renderers. The disabled entries keep their base toggles
			// unchanged.
			ComponentToggles[StateNormalTextRenderer]=new AndToggle(new SelectionStateToggle(SelectionController,false),ComponentToggles[StateNormalTextRenderer]);
			ComponentToggles[StateHighlightedTextRenderer]=new AndToggle(new SelectionStateToggle(SelectionController,false),ComponentToggles[StateHighlightedTextRenderer]);
			ComponentToggles[StatePressedTextRenderer]=new AndToggle(new SelectionStateToggle(SelectionController,false),ComponentToggles[StatePressedTextRenderer]);
			
			//Auto Size.
			AutoSize.DesiredSizeProvider=new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Add,
			                                                          //Graphics.
			                                                          new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
			                                                                                       StateNormalNineSlice,StateHighlightedNineSlice,StatePressedNineSlice,StateDisabledNineSlice,SelectedNineSlice),
			                                                          //Text.
			                                                          new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max,
			                                                                                       StateNormalTextRenderer,StateHighlightedTextRenderer,StatePressedTextRenderer,StateDisabledTextRenderer,SelectedTextRenderer));
			
			//When text is changed, change the text of selected renderer.
			TextChanged+=delegate{
				// Keeps the selected renderer showing the same text as the button whenever the
				// text changes.
				SelectedTextRenderer.Text=Text;
			};
			
			// Runs last because the copy writes into SelectedNineSlice and SelectedTextRenderer,
			// which must already exist. A null template skips copying, as Default does.
			if(copySettingsFrom!=null)
				CopySettingsFrom(copySettingsFrom);
		}
		/// <summary>
		/// Reading Default here builds it on the first construction.
		/// </summary>
		public ListItem():this(Default){
		}
		//---
		
		public void CopySettingsFrom(ListItem other){
			if(other==null)
				throw new ArgumentNullException("other");
			
			// Passes the base copy method, the source and a delegate that copies the two
			// selected-state components.
			DoCopySettingsFrom(base.CopySettingsFrom,other,
			                   delegate {
			                   	SelectedNineSlice.CopySettingsFrom(other.SelectedNineSlice);
			                   	SelectedTextRenderer.CopySettingsFrom(other.SelectedTextRenderer);
			                   });
		}
	}
}
