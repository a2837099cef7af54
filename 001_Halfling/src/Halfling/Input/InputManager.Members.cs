using System.Collections.Generic;

using Halfling.Performance;

namespace Halfling.Input
{
	public abstract partial class InputManager : InputManager.IHiddenMethods
	{
		#region Fields

		private readonly LockObject _lockObj;
		private readonly InputButton[] _buttonCache;
		private readonly InputAxis[] _axisCache;
		private readonly Input2Axis[] _float2AxisCache;
		private readonly InputIntAxis[] _intAxisCache;
		private readonly InputInt2Axis[] _int2AxisCache;
		private readonly List<IInputEventSource> _eventSources;

		#endregion

		#region Properties

		/// <summary>Gets the mouse.</summary>
		public Mouse Mouse { get; protected set; }

		/// <summary>Gets the keyboard.</summary>
		public Keyboard Keyboard { get; protected set; }

		/// <summary>Gets or sets a filter that every button and axis reports through (to block or change input), or null.</summary>
		public BaseInputFilter InputFilter { get; set; }

		#endregion

		#region Abstract Methods

		/// <summary>Makes the given button report the state of another button.</summary>
		public abstract void OverrideButton(InputButtonID id, IInputButton overrideWith);

		/// <summary>Makes the given axis report the value of another axis.</summary>
		public abstract void OverrideAxis(InputAxisID id, IInputAxis<float> overrideWith);

		/// <summary>Makes the given integer axis report the value of another axis.</summary>
		public abstract void OverrideIntAxis(InputIntAxisID id, IInputAxis<int> overrideWith);

		/// <summary>Gets text about the manager for the debug display.</summary>
		public abstract string GetDebugText();

		/// <summary>Reads the devices' state; called by <see cref="Poll"/> before the events are raised.</summary>
		protected abstract void UpdateState();

		protected abstract InputButton CreateButton(InputButtonID id);

		protected abstract InputAxis CreateFloatAxis(InputAxisID id);

		protected abstract InputIntAxis CreateIntAxis(InputIntAxisID id);

		#endregion

		#region Nested Types

		/// <summary>
		/// What buttons and axes call on their manager to have their events raised.
		/// </summary>
		public interface IHiddenMethods
		{
			void RegisterEventSource(IInputEventSource eventSource);

			void UnregisterEventSource(IInputEventSource eventSource);
		}

		#endregion
	}
}
