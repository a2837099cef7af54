using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Halfling.Performance;
using Halfling.Pooling;

namespace Halfling.Input
{
    /// <summary>
    /// Provides access to individual user input-devices (such as mouse, keyboard, game-controller etc...).
    /// Extend this class to expose user input in different ways (such as advanced mouse-event simulation
    ///  on top a of simple <see cref="System.Windows.Forms"/> mouse).
    /// </summary>
    /// <remarks>
    /// <para>Internal members are accessed via the <see cref="IHiddenMethods"/>
    ///  to avoid name-clashes between different libraries.</para>
    /// </remarks>
    public abstract partial class InputManager : IDisposable, InputManager.IHiddenMethods
    {
        /// <summary>
        /// Gets a system input-button for the underlying input-device corresponding to the given id.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="id"/> is not known.</exception>
        /// <exception cref="NotSupportedException">The underlying input-device does not support the given button.</exception>
        public InputButton this[InputButtonID id]
        {
            get
            {
                var key = (int)id;
                var value = this._buttonCache[key];
                if (value == null)
                {
                    lock (this._lockObj)
                    {
                        // Check again, someone else may just have created it.
                        if (this._buttonCache[key] == null)
                            this._buttonCache[key] = CreateButton(id);

                        value = this._buttonCache[key];
                    }
                }
                Debug.Assert(value != null);
                return value;
            }
        }

        /// <summary>
        /// Gets a floating-point input-axis for the underlying input-device corresponding to the given id.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="id"/> is not known.</exception>
        /// <exception cref="NotSupportedException">The underlying input-device does not support the given axis.</exception>
        public InputAxis this[InputAxisID id]
        {
            get
            {
                var key = (int)id;
                var value = this._axisCache[key];
                if (value == null)
                {
                    lock (this._lockObj)
                    {
                        // Check again, someone else may just have created it.
                        if (this._axisCache[key] == null)
                            this._axisCache[key] = CreateFloatAxis(id);

                        value = this._axisCache[key];
                    }
                }
                Debug.Assert(value != null);
                return value;
            }
        }

        /// <summary>
        /// Gets a 2D floating-point input-axis for the underlying input-device corresponding to the given id.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="id"/> is not known.</exception>
        /// <exception cref="NotSupportedException">The underlying input-device does not support the given axis.</exception>
        public Input2Axis this[Input2AxisID id]
        {
            get
            {
                var key = (int)id;
                var value = this._float2AxisCache[key];
                if (value == null)
                {
                    lock (this._lockObj)
                    {
                        // Check again, someone else may just have created it.
                        if (this._float2AxisCache[key] == null)
                        {
                            switch (id)
                            {
                                case Input2AxisID.MouseVelocity:
                                    this._float2AxisCache[key] = new WrappingInput2Axis(this,
                                        this[InputAxisID.MouseXVelocity], this[InputAxisID.MouseYVelocity]);
                                    break;
                                default:
                                    throw new NotSupportedException(
                                        $"InputFloat2AxisID '{id}' is not supported.");
                            }
                        }

                        value = this._float2AxisCache[key];
                    }
                }
                Debug.Assert(value != null);
                return value;
            }
        }

        /// <summary>
        /// Gets a integer input-axis for the underlying input-device corresponding to the given id.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="id"/> is not known.</exception>
        /// <exception cref="NotSupportedException">The underlying input-device does not support the given axis.</exception>
        public InputIntAxis this[InputIntAxisID id]
        {
            get
            {
                var key = (int)id;
                var value = this._intAxisCache[key];
                if (value == null)
                {
                    lock (this._lockObj)
                    {
                        // Check again, someone else may just have created it.
                        if (this._intAxisCache[key] == null)
                            this._intAxisCache[key] = CreateIntAxis(id);

                        value = this._intAxisCache[key];
                    }
                }
                Debug.Assert(value != null);
                return value;
            }
        }

        /// <summary>
        /// Gets a 2D integer input-axis for the underlying input-device corresponding to the given id.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="id"/> is not known.</exception>
        /// <exception cref="NotSupportedException">The underlying input-device does not support the given axis.</exception>
        public InputInt2Axis this[InputInt2AxisID id]
        {
            get
            {
                var key = (int)id;
                var value = this._int2AxisCache[key];
                if (value == null)
                {
                    lock (this._lockObj)
                    {
                        // Check again, someone else may just have created it.
                        if (this._int2AxisCache[key] == null)
                        {
                            switch (id)
                            {
                                case InputInt2AxisID.CursorLocation:
                                    this._int2AxisCache[key] = new WrappingInputInt2Axis(this,
                                        this[InputIntAxisID.CursorXLocation],
                                        this[InputIntAxisID.CursorYLocation]);
                                    break;
                                default:
                                    throw new NotSupportedException(
                                        $"{nameof(InputInt2AxisID)} '{id}' is not supported.");
                            }
                        }

                        value = this._int2AxisCache[key];
                    }
                }

                Debug.Assert(value != null);
                return value;
            }
        }

        #region AllButtons
        /// <summary>
        /// Gets a collection of all buttons.
        /// </summary>
        public IEnumerable<KeyValuePair<InputButtonID, InputButton>> AllButtons
        {
            get
            {
                foreach(InputButtonID id in Enum.GetValues(typeof(InputButtonID)))
                    yield return new KeyValuePair<InputButtonID, InputButton>(id, this[id]);
            }
        }
        #endregion

        #region AllAxises
        /// <summary>
        /// Gets a collection of all floating-pointer axises.
        /// </summary>
        public IEnumerable<KeyValuePair<InputAxisID, InputAxis>> AllAxises
        {
            get
            {
                foreach(InputAxisID id in Enum.GetValues(typeof(InputAxisID)))
                    yield return new KeyValuePair<InputAxisID, InputAxis>(id, this[id]);
            }
        }
        #endregion

        #region AllIntAxises
        /// <summary>
        /// Gets a collection of all integer axises.
        /// </summary>
        public IEnumerable<KeyValuePair<InputIntAxisID, InputIntAxis>> AllIntAxises
        {
            get
            {
                foreach(InputIntAxisID id in Enum.GetValues(typeof(InputIntAxisID)))
                    yield return new KeyValuePair<InputIntAxisID, InputIntAxis>(id, this[id]);
            }
        }
        #endregion

        #region All2Axises
        /// <summary>
        /// Gets a collection of all floating-point 2D axises.
        /// </summary>
        public IEnumerable<KeyValuePair<Input2AxisID, Input2Axis>> All2Axises
        {
            get
            {
                foreach(Input2AxisID id in Enum.GetValues(typeof(Input2AxisID)))
                    yield return new KeyValuePair<Input2AxisID, Input2Axis>(id, this[id]);
            }
        }
        #endregion

        #region AllInt2Axises
        /// <summary>
        /// Gets a collection of all 2D integer axises.
        /// </summary>
        public IEnumerable<KeyValuePair<InputInt2AxisID, InputInt2Axis>> AllInt2Axises
        {
            get
            {
                foreach(InputInt2AxisID id in Enum.GetValues(typeof(InputInt2AxisID)))
                    yield return new KeyValuePair<InputInt2AxisID, InputInt2Axis>(id, this[id]);
            }
        }
        #endregion

        /// <summary>
        /// Disposes the resources, held by this input-manager.
        /// The resources to be disposed depends on the actual input-manager instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the resources, held by this input-manager.
        /// The resources to be disposed depends on the actual input-manager instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        { }

        /// <summary>
        /// Polls all input-sources (such as button and axis) for changes, if any subscirbed events are triggered.
        /// </summary>
        public void Poll()
        {
            // Synchronize input-axis values with user input-device state (such as mouse and keyboard).
            UpdateState();

            // Trigger events on input-events.
            using (var events = TempList<IInputEventSource>.Alloc(this._eventSources))
                for (int i = 0, end = events.Count; i < end; i++)
                    events[i].InvokeEvents();
        }

        /// <summary>
        /// Hidden implementations used internally by different libraries.
        /// </summary>
        void IHiddenMethods.RegisterEventSource(IInputEventSource eventSource)
        {
            if (eventSource == null)
                throw new ArgumentNullException(nameof(eventSource));
            this._eventSources.Add(eventSource);
        }

        void IHiddenMethods.UnregisterEventSource(IInputEventSource eventSource)
        {
            if (eventSource == null)
                throw new ArgumentNullException(nameof(eventSource));
            this._eventSources.Remove(eventSource);
        }

        protected InputManager()
        {
            // Initialize caches.
            this._lockObj = new LockObject();
            this._buttonCache = new InputButton[Enum.GetValues(typeof(InputButtonID)).Cast<int>().Max() + 1];
            this._axisCache = new InputAxis[Enum.GetValues(typeof(InputAxisID)).Cast<int>().Max() + 1];
            this._float2AxisCache = new Input2Axis[Enum.GetValues(typeof(Input2AxisID)).Cast<int>().Max() + 1];
            this._intAxisCache = new InputIntAxis[Enum.GetValues(typeof(InputIntAxisID)).Cast<int>().Max() + 1];
            this._int2AxisCache = new InputInt2Axis[Enum.GetValues(typeof(InputInt2AxisID)).Cast<int>().Max() + 1];

            // Create event conatiners.
            this._eventSources = new List<IInputEventSource>();
        }
    }
}
