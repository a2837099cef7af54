using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Halfling.Pooling;
using Halfling.Performance;

namespace Halfling.Input {
	/// <summary>
	/// Represents an object that manages input devices and provides access to the input state.
	/// </summary>
	public abstract partial class InputManager : IDisposable {
		/// <summary>
		/// Retrieves an input button from the cache.
		/// </summary>
		/// <param name="id">The kind of button to retrieve.</param>
		/// <returns>The retrieved button.</returns>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of monitoring the button couldn't be found.</exception>
		public InputButton this[InputButtonID id] {
			get {
				int intId = (int)id;
				InputButton button = _buttonCache[intId];
				if (button == null) {
					lock (_lockObj) {
						if (_buttonCache[intId] == null) {
							_buttonCache[intId] = CreateButton(id);
						}
						button = _buttonCache[intId];
					}
				}
				return button;
			}
		}

		/// <summary>
		/// Retrieves an input float axis from the cache.
		/// </summary>
		/// <param name="id">The kind of axis to retrieve.</param>
		/// <returns>The retrieved axis.</returns>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of monitoring the axis couldn't be found.</exception>
		public InputAxis this[InputAxisID id] {
			get {
				int intId = (int)id;
				InputAxis axis = _axisCache[intId];
				if (axis == null) {
					lock (_lockObj) {
						if (_axisCache[intId] == null) {
							_axisCache[intId] = CreateFloatAxis(id);
						}
						axis = _axisCache[intId];
					}
				}
				return axis;
			}
		}

		/// <summary>
		/// Retrieves a 2D float axis from the cache.
		/// </summary>
		/// <param name="id">The kind of axis to retrieve.</param>
		/// <returns>The retrieved axis.</returns>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of monitoring the axis couldn't be found.</exception>
		public Input2Axis this[Input2AxisID id] {
			get {
				int intId = (int)id;
				Input2Axis axis = _float2AxisCache[intId];
				if (axis == null) {
					lock (_lockObj) {
						if (_float2AxisCache[intId] == null) {
							if (id == Input2AxisID.Magnitude) {
								_float2AxisCache[intId] = new WrappingInput2Axis(this, this[InputAxisID.MouseXVelocity], this[InputAxisID.MouseYVelocity]);
							} else {
								throw new NotSupportedException(string.Format("InputFloat2AxisID '{0}' is not supported.", id));
							}
						}
						axis = _float2AxisCache[intId];
					}
				}
				return axis;
			}
		}

		/// <summary>
		/// Retrieves an int axis from the cache.
		/// </summary>
		/// <param name="id">The kind of axis to retrieve.</param>
		/// <returns>The retrieved axis.</returns>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of monitoring the axis couldn't be found.</exception>
		public InputIntAxis this[InputIntAxisID id] {
			get {
				int intId = (int)id;
				InputIntAxis axis = _intAxisCache[intId];
				if (axis == null) {
					lock (_lockObj) {
						if (_intAxisCache[intId] == null) {
							_intAxisCache[intId] = CreateIntAxis(id);
						}
						axis = _intAxisCache[intId];
					}
				}
				return axis;
			}
		}

		/// <summary>
		/// Retrieves a 2D int axis from the cache.
		/// </summary>
		/// <param name="id">The kind of axis to retrieve.</param>
		/// <returns>The retrieved axis.</returns>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of monitoring the axis couldn't be found.</exception>
		public InputInt2Axis this[InputInt2AxisID id] {
			get {
				int intId = (int)id;
				InputInt2Axis axis = _int2AxisCache[intId];
				if (axis == null) {
					lock (_lockObj) {
						if (_int2AxisCache[intId] == null) {
							if (id == InputInt2AxisID.Cursor) {
								_int2AxisCache[intId] = new WrappingInputInt2Axis(this, this[InputIntAxisID.CursorXLocation], this[InputIntAxisID.CursorYLocation]);
							} else {
								throw new NotSupportedException(string.Format("InputInt2AxisID '{0}' is not supported.", id));
							}
						}
						axis = _int2AxisCache[intId];
					}
				}
				return axis;
			}
		}

		/// <summary>
		/// Retrieves a collection of all buttons known on this system.
		/// Depending on the implementation this may or may not include the
		/// device-specific buttons.
		/// </summary>
		public IEnumerable<KeyValuePair<InputButtonID, InputButton>> AllButtons {
			get {
				foreach (InputButtonID id in Enum.GetValues(typeof(InputButtonID))) {
					yield return new KeyValuePair<InputButtonID, InputButton>(id, this[id]);
				}
			}
		}

		/// <summary>
		/// Retrieves a collection of all axises known on this system.
		/// Depending on the implementation this may or may not include the
		/// device-specific axises.
		/// </summary>
		public IEnumerable<KeyValuePair<InputAxisID, InputAxis>> AllAxises {
			get {
				foreach (InputAxisID id in Enum.GetValues(typeof(InputAxisID))) {
					yield return new KeyValuePair<InputAxisID, InputAxis>(id, this[id]);
				}
			}
		}

		/// <summary>
		/// Retrieves a collection of all integer axises known on this system.
		/// Depending on the implementation this may or may not include the
		/// device-specific axises.
		/// </summary>
		public IEnumerable<KeyValuePair<InputIntAxisID, InputIntAxis>> AllIntAxises {
			get {
				foreach (InputIntAxisID id in Enum.GetValues(typeof(InputIntAxisID))) {
					yield return new KeyValuePair<InputIntAxisID, InputIntAxis>(id, this[id]);
				}
			}
		}

		/// <summary>
		/// Retrieves a collection of all 2-component axises known on this system.
		/// Depending on the implementation this may or may not include the
		/// device-specific axises.
		/// </summary>
		public IEnumerable<KeyValuePair<Input2AxisID, Input2Axis>> All2Axises {
			get {
				foreach (Input2AxisID id in Enum.GetValues(typeof(Input2AxisID))) {
					yield return new KeyValuePair<Input2AxisID, Input2Axis>(id, this[id]);
				}
			}
		}

		/// <summary>
		/// Retrieves a collection of all 2-integer-component axises known on this system.
		/// Depending on the implementation this may or may not include the
		/// device-specific axises.
		/// </summary>
		public IEnumerable<KeyValuePair<InputInt2AxisID, InputInt2Axis>> AllInt2Axises {
			get {
				foreach (InputInt2AxisID id in Enum.GetValues(typeof(InputInt2AxisID))) {
					yield return new KeyValuePair<InputInt2AxisID, InputInt2Axis>(id, this[id]);
				}
			}
		}

		/// <summary>
		/// Disposes any resources the input manager is using.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Allows derived classes to dispose their resources.
		/// </summary>
		/// <param name="disposing">True to dispose resources, false to release resources.</param>
		protected virtual void Dispose(bool disposing) { }

		/// <summary>
		/// Polls the state of all the devices on the system.
		/// </summary>
		/// <exception cref="InputDeviceNotFoundException">Thrown if a device capable of accessing the current state couldn't be found.</exception>
		public void Poll() {
			UpdateState();

			// Post events.
			using (TempList<IInputEventSource> sources = TempList<IInputEventSource>.Alloc(_eventSources)) {
				int numSources = sources.Count;
				for (int i = 0; i < numSources; i++) {
					sources[i].InvokeEvents();
				}
			}
		}

		/// <summary>
		/// Constructs a new <see cref="InputManager"/>.
		/// </summary>
		protected InputManager() {
			_lockObj = new LockObject();
			_buttonCache = new InputButton[Enum.GetValues(typeof(InputButtonID)).Cast<int>().Max() + 1];
			_axisCache = new InputAxis[Enum.GetValues(typeof(InputAxisID)).Cast<int>().Max() + 1];
			_float2AxisCache = new Input2Axis[Enum.GetValues(typeof(Input2AxisID)).Cast<int>().Max() + 1];
			_intAxisCache = new InputIntAxis[Enum.GetValues(typeof(InputIntAxisID)).Cast<int>().Max() + 1];
			_int2AxisCache = new InputInt2Axis[Enum.GetValues(typeof(InputInt2AxisID)).Cast<int>().Max() + 1];
			_eventSources = new List<IInputEventSource>();
		}

		void IHiddenMethods.RegisterEventSource(IInputEventSource eventSource) {
			if (eventSource == null) {
				throw new ArgumentNullException(nameof(eventSource));
			}

			_eventSources.Add(eventSource);
		}

		void IHiddenMethods.UnregisterEventSource(IInputEventSource eventSource) {
			if (eventSource == null) {
				throw new ArgumentNullException(nameof(eventSource));
			}

			_eventSources.Remove(eventSource);
		}
	}
}
