/*
 * Contract for an immediate-style GUI. Widgets are declared or retrieved by a widget type plus
 * modifiers. Layouts and modifier sets are pushed and popped in nested scopes, and named typed
 * variables hold values. Phase reports which phase the GUI is in.
 */
using System;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Gui.Components.Hierarchy;

namespace Halfling.Gui.Quick
{
	public interface IQuickGui
	{
		IGuiRoot Root { get; }
		QuickGuiPhase Phase { get; }

		ILayoutAlgorithm LayoutAlgorithm { get; set; }

		TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers) where TWidget : Widget;
		/// <summary>
		/// Returns false when no widget can be retrieved, and sets widget through the out
		/// parameter.
		/// </summary>
		bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers) where TWidget : Widget;
		void InvalidateFutureRetrievals();

		LayoutPopper PushLayout(
			WidgetLayoutChildren<Widget> children,
			WidgetDockedChildren<Widget> dockedChildren);
		void PopLayout();

		ModifiersPopper PushModifiers(params IQuickWidgetModifier[] modifiers);
		/// <summary>
		/// Takes a count, so one call can pop several modifier pushes.
		/// </summary>
		void PopModifiers(int count);

		/// <summary>
		/// The overloads differ in how the variable is set up: with a given default value, with an
		/// initializer function, or with neither.
		/// </summary>
		QuickVar<T> GetVariable<T>(string variableName, T defaultValue);
		QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer);
		QuickVar<T> GetVariable<T>(string variableName);
		void SetVariable<T>(string variableName, T value);
	}
}
