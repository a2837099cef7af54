/*
 * Lets a callback describe widgets anew each frame while keeping a persistent widget tree
 * underneath. The callback runs twice per frame: first to declare widgets, then to read results
 * back from them. Hooks on the host widget's frame events run declarations before input, or before
 * drawing if no input came. Outputs run once, when the root signals that output is retrievable.
 * Widgets from the previous pass are reused when type, modifiers and parent match, and are created
 * otherwise; the ones left over are removed from the tree. Outputs are matched to declarations by
 * position, in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Halfling.Geometry;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Pooling;

namespace Halfling.Gui.Quick.Components
{
	/// <summary>
	/// A WidgetComponent that manages declarative widgets.
	/// </summary>
	public class QuickWidgetManager : WidgetComponent
	{		
		#region Fields

		/// <summary>
		/// Root layout list that the outermost layout frame uses; the Children setter keeps it from
		/// being null.
		/// </summary>
		private WidgetLayoutChildren<Widget> p_children;
		/// <summary>
		/// Optional docked list for the root frame; when it is null, dock-mode widgets fall back to
		/// p_children.
		/// </summary>
		private WidgetDockedChildren<Widget> p_dockedChildren;
		/// <summary>
		/// Holds declared widgets, variables and phase state. It is created before Children is
		/// first assigned because that setter calls its Clear.
		/// </summary>
		private readonly QuickGuiImpl _quickGui;
		/// <summary>
		/// Set when declarations ran in OnBeforeInput this frame, so OnBeforeFrameDraw does not run
		/// them a second time.
		/// </summary>
		private bool _declaredBeforeDraw;

		#endregion

		#region Properties

		/// <summary>
		/// Invoked in both passes each frame; when null, both passes still run but declare and
		/// retrieve nothing.
		/// </summary>
		public QuickGuiCallback Callback { get; set; }

		public WidgetLayoutChildren<Widget> Children
		{
			get
			{
				return this.p_children;
			}
			// Swapping the list removes the previously declared widgets from their parents, so the
			// next pass creates every widget afresh; assigning the same list does nothing.
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				if (value != this.p_children)
				{
					this.p_children = value;
					this._quickGui.Clear();
				}
			}
		}

		public WidgetDockedChildren<Widget> DockedChildren
		{
			get
			{
				return this.p_dockedChildren;
			}
			// Unlike Children this accepts null; a change also removes the previously declared
			// widgets.
			set
			{
				if (value != this.p_dockedChildren)
				{
					this.p_dockedChildren = value;
					this._quickGui.Clear();
				}
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Checks children itself so the exception names this parameter. _quickGui must exist
		/// before the property setters run, because they call its Clear.
		/// </summary>
		public QuickWidgetManager(QuickGuiCallback callback, WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
		{
			if (children == null)
				throw new ArgumentNullException("children");

			this._quickGui = new QuickGuiImpl(this);
			this.Callback = callback;
			this.Children = children;
			this.DockedChildren = dockedChildren;
		}

		/// <summary>
		/// Uses the box's own children and docked lists as the root layout frame.
		/// </summary>
		public QuickWidgetManager
		(
			QuickGuiCallback callback,
			LayoutBox<Widget, Widget> layoutBox
		)
			:
			this(callback, layoutBox.Children, layoutBox.DockedChildren)
		{

		}

		#endregion
		
		#region Event Handlers

		/// <summary>
		/// Pulls the widgets kept from the last declaration pass out of their parents.
		/// </summary>
		protected override void OnComponentDetached(Widget widget)
		{			
			this._quickGui.Clear();
		}

		/// <summary>
		/// Resets the flag so a value left from before deactivation cannot skip the first draw-time
		/// declaration.
		/// </summary>
		protected override void OnComponentActivated()
		{
			this._declaredBeforeDraw = false;
			this.Widget.BeforeFrameInput += this.OnBeforeInput;
			this.Widget.BeforeFrameDraw += this.OnBeforeFrameDraw;
		}

		/// <summary>
		/// Unhooks both frame events; an OutputRetrievable subscription made earlier in the frame
		/// unhooks itself when it fires.
		/// </summary>
		protected override void OnComponentDeactivated()
		{
			this.Widget.BeforeFrameInput -= this.OnBeforeInput;
			this.Widget.BeforeFrameDraw -= this.OnBeforeFrameDraw;
		}

		/// <summary>
		/// Subscribes to the root's OutputRetrievable only after declaring, so this frame's outputs
		/// are read from the widgets just declared.
		/// </summary>
		private void OnBeforeInput(object sender, EventArgs e)
		{
			//	The declaration phase needs to happen before we check for input.
			this._declaredBeforeDraw = true;
			this._quickGui.DoDeclarations();
			this.Widget.Root.OutputRetrievable += this.OnOutputRetrievable;
		}

		/// <summary>
		/// Covers frames with no input event. The flag is cleared either way, so the next frame
		/// starts undeclared.
		/// </summary>
		private void OnBeforeFrameDraw(object sender, EventArgs e)
		{
			//	But if we don't get input for some reason, still do it before the next render
			if (!this._declaredBeforeDraw)
				this._quickGui.DoDeclarations();
			this._declaredBeforeDraw = false;
		}

		/// <summary>
		/// One-shot: runs the output pass, then unsubscribes, so it fires again only after the next
		/// OnBeforeInput subscribes it.
		/// </summary>
		private void OnOutputRetrievable(object sender, EventArgs e)
		{
			this._quickGui.DoOutputs();
			((IGuiRoot)sender).OutputRetrievable -= this.OnOutputRetrievable;
		}

		#endregion

		#region QuickGui

		/// <summary>
		/// Implementation of the QuickGui API.
		/// </summary>
		private class QuickGuiImpl : QuickGui
		{
			/// <summary>
			/// After each declaration pass, this holds the widgets of that pass in declaration
			/// order. The next pass consumes it for reuse, and the output pass walks it by
			/// position.
			/// </summary>
			private readonly List<DeclaredWidget> _prevDeclaredWidgets = new List<DeclaredWidget>();
			/// <summary>
			/// Widgets declared in the current pass; they move into _prevDeclaredWidgets when the
			/// pass ends.
			/// </summary>
			private readonly List<DeclaredWidget> _newDeclaredWidgets = new List<DeclaredWidget>();
			/// <summary>
			/// Keyed by value type and name, so one name used with two types gives two separate
			/// variables. Nothing here clears it, so values persist across frames and Clear calls.
			/// </summary>
			private readonly Dictionary<(Type, string), object> _variables = new Dictionary<(Type, string), object>();
			/// <summary>
			/// Frames pushed during declaration; the top frame decides where a declared widget is
			/// added.
			/// </summary>
			private readonly Stack<LayoutStackFrame> _layoutStack = new Stack<LayoutStackFrame>();
			private readonly QuickWidgetManager _manager;
			/// <summary>
			/// None outside the two passes, so API calls made outside the callback fail their phase
			/// checks.
			/// </summary>
			private QuickGuiPhase _phase;
			/// <summary>
			/// Position in _prevDeclaredWidgets of the next widget TryRetrieveWidget may hand out;
			/// it is int.MaxValue once matching has failed.
			/// </summary>
			private int _nextRetrievalIndex;

			public override IGuiRoot Root
			{
				get
				{
					return this._manager.Root;
				}
			}

			/// <summary>
			/// Reads and writes the algorithm of the root Children list, not that of the current
			/// top frame.
			/// </summary>
			public override ILayoutAlgorithm LayoutAlgorithm
			{
				get
				{
					return this._manager.Children.LayoutAlgorithm;
				}								
				set
				{
					this._manager.Children.LayoutAlgorithm = value;
				}
			}

			public QuickGuiImpl(QuickWidgetManager manager)
			{
				this._manager = manager;
			}

			/// <summary>
			/// Runs the callback inside the root frame and checks push/pop balance. It then removes
			/// old widgets that were not reused and makes this pass's widgets the previous set.
			/// </summary>
			public void DoDeclarations()
			{
				this._phase = QuickGuiPhase.Declaration;

				// Both stacks must be empty on entry.
				Debug.Assert(this._layoutStack.Count == 0);
				Debug.Assert(this.GetModifierStackCount() == 0);

				// Pushing the root frame here guarantees GetParentFor a frame to Peek during the
				// callback.
				this.PushLayout(this._manager.Children, this._manager.DockedChildren);
				this._manager.Callback?.Invoke(this);
				// If the callback pushed more than it popped, this pops only the top frame and the
				// count check below throws. Popping too many throws inside PopLayout instead.
				this.PopLayout();

				if (this._layoutStack.Count > 0)
					throw new InvalidOperationException("Not all calls to PushLayout() have been balanced by calls to PopLayout().");

				if (this.GetModifierStackCount() > 0)
					throw new InvalidOperationException("Not all calls to PushModifiers() have been balanced by calls to PopModifiers().");

				// At this point _prevDeclaredWidgets holds only old widgets that this pass did not
				// reuse, so Clear removes exactly those. Example: last frame had A, B and C, this
				// frame reused A and C, so only B leaves the scene.
				this.Clear();
				// Reused and new widgets, in declaration order, become the list that DoOutputs and
				// the next pass work from.
				this._prevDeclaredWidgets.AddRange(this._newDeclaredWidgets);
				this._newDeclaredWidgets.Clear();
				this._phase = QuickGuiPhase.None;
			}

			/// <summary>
			/// Reruns the callback so it can retrieve widgets in the same order it declared them.
			/// </summary>
			public void DoOutputs()
			{
				this._phase = QuickGuiPhase.Output;
				// Retrieval restarts at the first widget declared.
				this._nextRetrievalIndex = 0;

				Debug.Assert(this.GetModifierStackCount() == 0);

				this._manager.Callback?.Invoke(this);

				if (this.GetModifierStackCount() > 0)
					throw new InvalidOperationException("Not all calls to PushModifiers() have been balanced by calls to PopModifiers().");
				
				this._phase = QuickGuiPhase.None;
			}

			public void Clear()
			{
				//	Don't clear new declared widgets, because they might not have been rendered yet.

				foreach (DeclaredWidget declaredWidget in this._prevDeclaredWidgets)
				{					
					// Only a parent that is a WidgetChildren<Widget> is asked to remove the
					// widget; any other widget is just forgotten when the list is cleared.
					WidgetChildren<Widget> widgetChildren = declaredWidget.Instance.Parent as WidgetChildren<Widget>;
					widgetChildren?.Remove(declaredWidget.Instance);
				}

				this._prevDeclaredWidgets.Clear();
			}

			/// <summary>
			/// Writes through the QuickVar that GetVariable returns for this name and T.
			/// </summary>
			public override void SetVariable<T>(string variableName, T value)
			{
				this.GetVariable<T>(variableName).Value = value;
			}

			protected override QuickGuiPhase GetPhase()
			{
				return this._phase;
			}

			/// <summary>
			/// Reuses the first compatible widget from the previous pass or creates a new one,
			/// records it for this pass and returns it to the callback.
			/// </summary>
			protected override TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers)
			{
				//	Only perform this while in the declaration phase.
				if (widgetType == null)
					throw new ArgumentNullException("widgetType");

				if (this._phase != QuickGuiPhase.Declaration)
					throw new InvalidOperationException("DeclareWidget may only be called while in the Declaration phase.");

				// The pooled list is disposed at the end of the block; DeclaredWidget builds its
				// own list from it.
				using (TempList<IQuickWidgetModifier> modifierList = TempList<IQuickWidgetModifier>.Alloc())
				{
					//	Combine the given modifiers with the modifier stack
					this.AddModifierStackToList(modifierList);
					// Stack modifiers come first, then the call's own. Order matters because
					// compatibility compares modifiers position by position.
					if (modifiers != null && modifiers.Length > 0)
						modifierList.AddRange(modifiers);
					
					//	Determine which layout list to add this widget to.
					WidgetChildren<Widget> parent = this.GetParentFor<TWidget>(widgetType, modifierList);

					//	Reuse an old widget if possible
					TWidget instance;
					// Taking the widget out of the previous list stops it being handed out twice
					// and keeps Clear from removing it.
					DeclaredWidget declaredWidget = this.RemoveNextCompatiblePrevDeclaredWidget<TWidget>(widgetType, modifierList, parent);
					// A reused widget is not run through the modifiers again, since a match
					// requires equal modifiers. Raising each reused widget to the front in turn
					// leaves them ordered as declared.
					if (declaredWidget != null)
					{
						//	Widget to reuse
						instance = (TWidget)declaredWidget.Instance;

						//	Bring it to the front for proper rendering
						parent?.RaiseToFront(instance);

						//	Add it to the list
						this._newDeclaredWidgets.Add(declaredWidget);
					}
					else
					{
						//	New widget
						instance = widgetType.Create();

						// Modifiers run in list order, and null entries, such as a null in the
						// params array, are skipped.
						for (int i = 0; i < modifierList.Count; i++)
						{
							IQuickWidgetModifier modifier = modifierList[i];
							if (modifier != null)
								modifier.Modify(instance);
						}

						// The widget type is stored as a plain object and later compared by
						// reference, so reuse needs the same type object every frame.
						declaredWidget = new DeclaredWidget(instance, widgetType, modifierList);
						this._newDeclaredWidgets.Add(declaredWidget);

						//	Add the new widget to the scene.
						parent?.Add(instance);
					}

					return instance;
				}				
			}

			/// <summary>
			/// Scans in declaration order, so with two identical declarations the first new call
			/// gets the first old widget. A null parent skips the parent check.
			/// </summary>
			private DeclaredWidget RemoveNextCompatiblePrevDeclaredWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, List<IQuickWidgetModifier> modifiers, IWidgetParent parent) where TWidget : Widget
			{
				for (int i = 0; i < this._prevDeclaredWidgets.Count; i++)
				{
					DeclaredWidget declaredWidget = this._prevDeclaredWidgets[i];
					if (declaredWidget.IsCompatible(widgetType, modifiers, parent))
					{
						this._prevDeclaredWidgets.RemoveAt(i);
						return declaredWidget;
					}
				}

				return null;
			}

			/// <summary>
			/// Hands out previous-pass widgets strictly in order: the n-th call succeeds only if
			/// the n-th declared widget matches in type and modifiers.
			/// </summary>
			protected override bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers)
			{
				//	Only perform this while in the output phase.
				if (widgetType == null)
					throw new ArgumentNullException("widgetType");

				if (this._phase != QuickGuiPhase.Output)
					throw new InvalidOperationException("RetrieveWidget may only be called while in the Output phase.");

				using (TempList<IQuickWidgetModifier> modifierList = TempList<IQuickWidgetModifier>.Alloc())
				{
					this.AddModifierStackToList(modifierList);
					if (modifiers != null && modifiers.Length > 0)
						modifierList.AddRange(modifiers);
					
					// Parent is passed as null because this phase has no layout stack. Example:
					// with A, B and C declared, retrieving A moves the index to 1. A later request
					// that does not match B then fails, and so does every request after it, even
					// one matching C.
					if (this._nextRetrievalIndex < this._prevDeclaredWidgets.Count && this._prevDeclaredWidgets[this._nextRetrievalIndex].IsCompatible(widgetType, modifierList, null))
					{
						widget = (TWidget)this._prevDeclaredWidgets[this._nextRetrievalIndex].Instance;
						this._nextRetrievalIndex++;
					}
					else
					{
						widget = null;

						this.InvalidateFutureRetrievals();
					}

					return widget != null;
				}
			}

			/// <summary>
			/// int.MaxValue is never below the list count, so every later retrieval in this pass
			/// returns false until DoOutputs resets the index.
			/// </summary>
			protected override void InvalidateFutureRetrievals()
			{
				if (this._phase != QuickGuiPhase.Output)
					throw new InvalidOperationException("InvalidateFutureRetrievals may only be called while in the Output phase.");

				this._nextRetrievalIndex = int.MaxValue;
			}

			/// <summary>
			/// Frames may only be pushed during declaration; the docked list may be null.
			/// </summary>
			protected override void PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
			{
				//	Only perform this while in the declaration phase.
				if (this._phase != QuickGuiPhase.Declaration)
					throw new InvalidOperationException("PushLayout may only be called while in the Declaration phase.");

				if (children == null)
					throw new ArgumentNullException("children");

				this._layoutStack.Push(new LayoutStackFrame(children, dockedChildren));
			}

			protected override void PopLayout()
			{
				//	Only perform this while in the declaration phase.
				if (this._phase != QuickGuiPhase.Declaration)
					throw new InvalidOperationException("PopLayout may only be called while in the Declaration phase.");

				if (this._layoutStack.Count == 0)
					throw new InvalidOperationException("Too many calls to PopLayout() for the number of calls that were made to PushLayout().");
				
				this._layoutStack.Pop();
			}

			/// <summary>
			/// The initializer runs, or defaultValue is used when it is null, only the first time
			/// the key is seen. Later calls return the stored QuickVar and ignore both.
			/// </summary>
			protected override QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer, T defaultValue)
			{
				Type type = typeof(T);
				(Type, string) key = (type, variableName);

				object var;
				if (this._variables.TryGetValue(key, out var))
				{
					//	Already been declared, so return it.
					return (QuickVar<T>)var;
				}
				else
				{
					//	Not been declared yet.
					QuickVar<T> quickVar = new QuickVar<T>(initializer != null ? initializer() : defaultValue);
					this._variables.Add(key, quickVar);
					return quickVar;
				}
			}

			/// <summary>
			/// Determines the list of widgets to be added to for the widget being declared.
			/// </summary>
			private WidgetChildren<Widget> GetParentFor<TWidget>(IQuickWidgetType<TWidget> widgetType, IEnumerable<IQuickWidgetModifier> modifiers) where TWidget : Widget
			{
				//	Context menus have a different rule.
				if (widgetType == ContextMenuType.Instance)
					return null;

				// Context menus return null before this Peek, so they never join a layout list,
				// and reuse skips their parent check.
				LayoutStackFrame parentFrame = this._layoutStack.Peek();

				//	Look for dock mode
				if (modifiers.Any(m => m is WidgetDockModeModifier))
				{
					// Any dock mode modifier sends the widget to the docked list, or to the normal
					// list when the frame has no docked list.
					WidgetChildren<Widget> dockedChildren = parentFrame.DockedChildren;
					return dockedChildren ?? parentFrame.Children;
				}
				
				return parentFrame.Children;
			}
		}

		#endregion

		#region DeclaredWidget

		/// <summary>
		/// Remembers one declared widget together with the type object and modifiers it was created
		/// with, for matching in reuse and retrieval.
		/// </summary>
		private class DeclaredWidget
		{
			public readonly Widget Instance;
			private readonly object _type;
			private readonly List<IQuickWidgetModifier> _modifiers;

			public DeclaredWidget(Widget instance, object type, IEnumerable<IQuickWidgetModifier> modifiers)
			{
				this.Instance = instance;
				this._type = type;
				this._modifiers = new List<IQuickWidgetModifier>(modifiers);
			}

			/// <summary>
			/// Matches when the type is the same reference and the given parent, if any, is the
			/// widget's current parent. The modifiers must also agree in count and, by
			/// Object.Equals, at each position. Example: stored [dock, tint] matches [dock, tint]
			/// but not [tint, dock] or [dock].
			/// </summary>
			public bool IsCompatible(object type, List<IQuickWidgetModifier> modifiers, IWidgetParent parent)
			{
				if (this._type != type)
					return false;

				if (parent != null && parent != this.Instance.Parent)
					return false;

				if (this._modifiers.Count != modifiers.Count)
					return false; //	Can't reuse when no. modifiers differs.
				
				for (int i = 0; i < modifiers.Count; i++)
				{
					if (!Object.Equals(this._modifiers[i], modifiers[i]))
						return false;
				}

				return true;
			}
		}

		#endregion

		/// <summary>
		/// Pairs the two lists a declared widget may join; DockedChildren may be null.
		/// </summary>
		public struct LayoutStackFrame
		{
			public readonly WidgetLayoutChildren<Widget> Children;
			public readonly WidgetDockedChildren<Widget> DockedChildren;

			public LayoutStackFrame(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
			{
				this.Children = children;
				this.DockedChildren = dockedChildren;
			}			
		}
	}
}
