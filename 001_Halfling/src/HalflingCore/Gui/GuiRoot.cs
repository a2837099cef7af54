using System;
using System.Collections.Generic;
using System.Linq;

using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DragAndDrop;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Input.WidgetClickController;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Status;
using Halfling.Input;
using Halfling.Events;
using Halfling.Collections;
using Halfling.Graphics;

namespace Halfling.Gui
{
	/// <summary>
	/// The GuiRoot class is the root of a gui - the main parent that 
	/// all widgets use to get and send information.
	/// </summary>
	/// <typeparam name="TRoot">The type of the root widget.</typeparam>
	public partial class GuiRoot<TRoot> : 
		AppStateEx, IGuiRoot 
		where TRoot : class, IChildWidget
	{
		#region events

		/// <summary>
		/// Raised when the UIScale value changes.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<float>> UIScaleChanged;

		/// <summary>
		/// Raised before this gui root draws occurs.
		/// </summary>
		public event EventHandler<EventArgs> BeforeFrameDraw;
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameDrawDescendents
		{
			add { e_beforeDrawDescendents += value; }
			remove { e_beforeDrawDescendents -= value; }
		}

		/// <summary>
		/// Raised after this gui root does its drawing.
		/// </summary>
		public event EventHandler<EventArgs> AfterFrameDraw;
		event EventHandler<EventArgs> IFrameEvents.AfterFrameDrawDescendents
		{
			add { e_afterDrawDescendents += value; }
			remove { e_afterDrawDescendents -= value; }
		}

		/// <summary>
		/// Raised before this gui root does its input processing.
		/// </summary>
		public event EventHandler<EventArgs> BeforeFrameInput;
		event EventHandler<EventArgs> IFrameEvents.BeforeFrameInputDescendents
		{
			add { e_beforeInputDescendents += value; }
			remove { e_beforeInputDescendents -= value; }
		}

		/// <summary>
		/// Raised after this gui root does its input processing.
		/// </summary>
		public event EventHandler<EventArgs> AfterFrameInput;
		event EventHandler<EventArgs> IFrameEvents.AfterFrameInputDescendents
		{
			add { e_afterInputDescendents += value; }
			remove { e_afterInputDescendents -= value; }
		}

		event EventHandler<EventArgs> IGuiRoot.OutputRetrievable
		{
			add { e_outputRetrievable += value; }
			remove { e_outputRetrievable -= value; }
		}

		/// <summary>
		/// Raised when a user begins a drag and drop operation.
		/// </summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropStarted;

		/// <summary>
		/// Raised when a user moves the mouse during a drag and drop operation.
		/// </summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropMoved;

		/// <summary>
		/// Raised when a user successfully completes a drag and drop operation.
		/// </summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropCompleted;

		/// <summary>
		/// Raised when a user cancels a drag and drop operation.
		/// </summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropCanceled;

		/// <summary>
		/// Raised when a drag and drop operation ends.
		/// THIS EVENT IS RAISED ON BOTH SUCCESS AND FAILURE.
		/// </summary>
		public event EventHandler<DragAndDropEventArgs> DragAndDropEnded;
		#endregion

		#region init
		/// <summary>
		/// Adds a callback that will be run just before the entire state group
		/// is drawn. The callback is removed after the pre-draw event.
		/// </summary>
		/// <param name="callback">The callback delegate.</param>
		/// <param name="callOrder">The callback order. Lower values cause the
		/// callback to be invoked earlier. The default is zero.</param>
		public void AddOneTimePreDrawCallback(GuiRootCallback callback, int callOrder = 0)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
		}

		/// <summary>
		/// Adds a callback that will be run just before the entire state group
		/// is handled for input. The callback is removed after the pre-draw event.
		/// </summary>
		/// <param name="callback">The callback delegate.</param>
		/// <param name="callOrder">The callback order. Lower values cause the
		/// callback to be invoked earlier. The default is zero.</param>
		public void AddOneTimePreInputCallback(GuiRootCallback callback, int callOrder = 0)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preInputCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
		}

		/// <summary>
		/// Adds a callback that will be run just before the entire state group
		/// is either drawn or handled for input. The callback is removed after 
		/// the callback has occurred.
		/// </summary>
		/// <param name="callback">The callback delegate.</param>
		/// <param name="callOrder">The callback order. Lower values cause the
		/// callback to be invoked earlier. The default is zero.</param>
		public void AddOneTimePreInputOrDrawCallback(GuiRootCallback callback, int callOrder = 0)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			_preInputOrDrawCallbacks.Enqueue(new CallbackWrapper<GuiRootCallback>(callback, callOrder));
		}
		#endregion

		#region update and draw

		/// <summary>
		/// Draws the gui.
		/// </summary>
		public virtual void Draw()
		{
			// clear the graphics device if necessary
			if (AutoClear)
				App.Graphics.Clear();

			// push original transformation
			using (App.Graphics.PushTransform())
			{
				// set root transformation
				App.Graphics.Transform = Matrix.ProjectionOrthographic(App.Graphics, 1f);

				// automatically fit the gui into the screen with the pixel to UI matrix
				_renderTree.Transform = UIToPixelMatrix;

				// raise BeforeDraw event
				BeforeFrameDraw?.Invoke(this, EventArgs.Empty);
				e_beforeDrawDescendents?.Invoke(this, EventArgs.Empty);

				// process callbacks
				ProcessCallbacks(_preDrawCallbacks, _preInputOrDrawCallbacks);

				// perform drawing
				_renderTree.Draw(App.Graphics);

				// raise AfterDraw event
				AfterFrameDraw?.Invoke(this, EventArgs.Empty);
				e_afterDrawDescendents?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Performs input operations.
		/// </summary>
		public virtual void Input()
		{
			// update mouse stuff
			UIMouseLocation = TransformToUI(new Vector2D(MouseLocationInputAxis.X.Value, MouseLocationInputAxis.Y.Value));

			// raise BeforeInput event
			BeforeFrameInput?.Invoke(this, EventArgs.Empty);
			e_beforeInputDescendents?.Invoke(this, EventArgs.Empty);

			// process callbacks
			ProcessCallbacks(_preInputCallbacks, _preInputOrDrawCallbacks);

			// handle drop targets
			bool mouseInput = false;
			foreach (IChildWidget widget in _dropTargets)
				_dropTargetsCopy.Add(widget); // copy drop targets in case the user mutates them during input
			for (int i = _dropTargetsCopy.Count - 1; i >= 0; i--)
				mouseInput = _dropTargetsCopy[i].OnMouseInParent(mouseInput) || mouseInput;
			_dropTargetsCopy.Clear();

			// handle root
			if (RootWidget != null)
				mouseInput = RootWidget.OnMouseInParent(mouseInput) || mouseInput;

			// set reacted flag
			Reacted = mouseInput;

			// raise AfterFrameInput event
			AfterFrameInput?.Invoke(this, EventArgs.Empty);
			e_afterInputDescendents?.Invoke(this, EventArgs.Empty);

			// clear single click prevention value
			_alreadyClickedThisFrame = false;

			// notify widget trees that output can be retrieved
			e_outputRetrievable?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region uiwrap
		/// <summary>
		/// Adds a drop target that should be managed by the gui.
		/// If the drop target was already added to the gui, an exception is thrown.
		/// </summary>
		/// <param name="dropTarget">The widget to add as a drop target.</param>
		public void AddDropTarget(IChildWidget dropTarget)
		{
			if (dropTarget == null)
				throw new ArgumentNullException("dropTarget");
			if (_dropTargets.Contains(dropTarget))
				throw new InvalidOperationException("The specified drop target was already added to the GuiRoot.");

			_renderTree.Add(dropTarget.GetRenderNode());
			dropTarget.SetRootRecursive(this);
			dropTarget.SetParent(this);
			_dropTargets.Add(dropTarget);
		}

		/// <summary>
		/// Removes the specified drop target if it was previously added.
		/// </summary>
		/// <param name="dropTarget">The drop target to remove.</param>
		/// <returns>True if the drop target was removed; otherwise, false if the
		/// drop target was not already present in the gui.</returns>
		public bool RemoveDropTarget(IChildWidget dropTarget)
		{
			if (dropTarget == null)
				throw new ArgumentNullException("dropTarget");

			if (_dropTargets.Remove(dropTarget))
			{
				_renderTree.Remove(dropTarget.GetRenderNode());
				dropTarget.UnsetParent();
				dropTarget.SetRootRecursive(null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the bounds of this screen.
		/// </summary>
		public IRectProvider BoundsProvider
		{
			get => p_boundsProvider;
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (object.ReferenceEquals(value, p_boundsProvider) == false)
				{
					p_boundsProvider = value;
					_scaledRectProvider.RectProvider = p_boundsProvider;
				}
			}
		}

		/// <summary>
		/// Gets a rect provider that provides bounds that take into account
		/// offsets from its parent components AND reflect the screen's UI scale.
		/// </summary>
		public IRectProvider ScaledBoundsProvider => _scaledRectProvider;

		/// <summary>
		/// Gets or sets the root widget for this screen.
		/// </summary>
		public TRoot RootWidget
		{
			get => p_rootWidget;
			set
			{
				if (object.ReferenceEquals(value, p_rootWidget) == false)
				{
					if (p_rootWidget != null)
					{
						_renderTree.Remove(p_rootWidget.GetRenderNode());
						p_rootWidget.UnsetParent();
						p_rootWidget.SetRootRecursive(null);
					}
					p_rootWidget = value;
					if (p_rootWidget != null)
					{
						_renderTree.Insert(0, p_rootWidget.GetRenderNode());
						p_rootWidget.SetRootRecursive(this);
						p_rootWidget.SetParent(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets an override for this gui's UI scale.
		/// If set to null, the global UIScale value is used instead.
		/// </summary>
		public float? OverrideUIScale
		{
			get
			{
				if (p_overrideUIScale)
					return UIScale;
				else
					return null;
			}
			set
			{
				if (value == null)
				{
					p_overrideUIScale = false;
					UIScale = GuiRoot.GlobalUIScale;
				}
				else
				{
					p_overrideUIScale = true;
					UIScale = value.Value;
				}
			}
		}

		/// <summary>
		/// Gets the UI scale of the current gui.
		/// </summary>
		public float UIScale
		{
			get => p_uiScale;
			private set
			{
				// a ui scale of zero will cause the UI to become divided by zero
				if (value <= 0.0f)
					throw new ArgumentOutOfRangeException("value");

				// invalidate surrounding data in the event that the ui scale
				// actually changes
				if (value.Equals(p_uiScale) == false)
				{
					float prev = p_uiScale;
					p_uiScale = value;
					InverseUIScale = 1f / value;
					UIToPixelMatrix = Matrix.Scaling(value, value);
					PixelToUIMatrix = Matrix.Scaling(1f / value, 1f / value);
					_scaledRectProvider.Scale = new Vector2D(InverseUIScale, InverseUIScale);

					RootWidget?.OnUIScaleChanged(value);
					foreach (IChildWidget widget in _dropTargets)
						widget.OnUIScaleChanged(value);

					UIScaleChanged?.Invoke(null, new ValueChangedEventArgs<float>(prev, value));
				}
			}
		}

		/// <summary>
		/// Gets the inverse of the ui scale value (1 / UIScale).
		/// Multiplying a vector by this value will transform it from pixels to UI coordinates.
		/// </summary>
		public float InverseUIScale
		{
			get => p_inverseUIScale;
			private set => p_inverseUIScale = value;
		}

		/// <summary>
		/// Gets the matrix that transforms coordinates from the UI space to the
		/// pixel space.
		/// </summary>
		public Matrix UIToPixelMatrix
		{
			get => p_uiToPixelMatrix;
			private set => p_uiToPixelMatrix = value;
		}

		/// <summary>
		/// Gets the matrix that transforms coordinates from the pixel space to the
		/// UI space.
		/// </summary>
		public Matrix PixelToUIMatrix
		{
			get => p_pixelToUIMatrix;
			private set => p_pixelToUIMatrix = value;
		}

		/// <summary>
		/// Gets or sets an IInputFilter for this GuiRoot. The filter will be 
		/// applied whenever the GuiRoot has focus.
		/// </summary>
		public IInputFilter InputFilter
		{
			get => p_inputFilter;
			set
			{
				if (object.ReferenceEquals(value, p_inputFilter) == false)
				{
					if (_isActivated)
						App.Input.InputFilter = value;
					p_inputFilter = value;
				}
			}
		}

		/// <summary>
		/// Transforms the given UI coordinate by this screen's UI scale into
		/// pixel coordinates.
		/// </summary>
		/// <param name="ui">The value to transform.</param>
		/// <returns>The pixel value.</returns>
		public float TransformToPixels(float ui) => ui * UIScale;

		/// <summary>
		/// Transforms the given UI coordinate by this screen's UI scale into
		/// pixel coordinates.
		/// </summary>
		/// <param name="uiVector">The vector to transform.</param>
		/// <returns>The pixel vector.</returns>
		public Vector2D TransformToPixels(Vector2D uiVector) =>
			uiVector * UIScale;

		/// <summary>
		/// Transforms the given UI coordinate by this screen's UI scale into
		/// pixel coordinates.
		/// </summary>
		/// <param name="uiVector">The vector to transform.</param>
		/// <returns>The pixel vector.</returns>
		public Vector3D TransformToPixels(Vector3D uiVector) =>
			new Vector3D(uiVector.X * UIScale, uiVector.Y * UIScale, uiVector.Z);

		/// <summary>
		/// Transforms the given UI rect by this screen's UI scale into a pixel rect.
		/// </summary>
		/// <param name="uiRect">The rect to transform.</param>
		/// <returns>The pixel rect.</returns>
		public Rect TransformToPixels(Rect uiRect) =>
			new Rect(uiRect.X * UIScale, uiRect.Y * UIScale, uiRect.Width * UIScale, uiRect.Height * UIScale);

		/// <summary>
		/// Transforms the given UI quad by this screen's UI scale into a pixel quad.
		/// </summary>
		/// <param name="uiQuad">The quad to transform.</param>
		/// <returns>The pixel quad.</returns>
		public Quad TransformToPixels(Quad uiQuad)
		{
			uiQuad.V1.Location = TransformToPixels(uiQuad.V1.Location);
			uiQuad.V2.Location = TransformToPixels(uiQuad.V2.Location);
			uiQuad.V3.Location = TransformToPixels(uiQuad.V3.Location);
			uiQuad.V4.Location = TransformToPixels(uiQuad.V4.Location);
			return uiQuad;
		}

		/// <summary>
		/// Transforms the given pixel coordinate by this screen's UI scale into
		/// UI coordinates.
		/// </summary>
		/// <param name="pixel">The value to transform.</param>
		/// <returns>The converted UI value.</returns>
		public float TransformToUI(float pixel) => pixel * InverseUIScale;

		/// <summary>
		/// Transforms the given pixel coordinate by this screen's UI scale into
		/// UI coordinates.
		/// </summary>
		/// <param name="pixelVector">The vector to transform.</param>
		/// <returns>The UI vector.</returns>
		public Vector2D TransformToUI(Vector2D pixelVector) =>
			pixelVector * InverseUIScale;

		/// <summary>
		/// Transforms the given pixel coordinate by this screen's UI scale into
		/// UI coordinates.
		/// </summary>
		/// <param name="pixelVector">The vector to transform.</param>
		/// <returns>The UI vector.</returns>
		public Vector3D TransformToUI(Vector3D pixelVector) =>
			new Vector3D(pixelVector.X * InverseUIScale, pixelVector.Y * InverseUIScale, pixelVector.Z);

		/// <summary>
		/// Transforms the given pixel rect by this screen's UI scale into a UI rect.
		/// </summary>
		/// <param name="pixelRect">The pixel rect to transform.</param>
		/// <returns>The UI rect.</returns>
		public Rect TransformToUI(Rect pixelRect) =>
			new Rect(pixelRect.X * InverseUIScale, pixelRect.Y * InverseUIScale, pixelRect.Width * InverseUIScale, pixelRect.Height * InverseUIScale);

		/// <summary>
		/// Transforms the given pixel quad by this screen's UI scale into a UI quad.
		/// </summary>
		/// <param name="pixelQuad">The quad to transform.</param>
		/// <returns>The UI quad.</returns>
		public Quad TransformToUI(Quad pixelQuad)
		{
			pixelQuad.V1.Location = TransformToUI(pixelQuad.V1.Location);
			pixelQuad.V2.Location = TransformToUI(pixelQuad.V2.Location);
			pixelQuad.V3.Location = TransformToUI(pixelQuad.V3.Location);
			pixelQuad.V4.Location = TransformToUI(pixelQuad.V4.Location);
			return pixelQuad;
		}

		IChildWidget IGuiRoot.RootWidget => RootWidget;

		IRectProvider IWidgetParent.RectProvider => _scaledRectProvider;

		IWidgetStatus IWidgetParent.WidgetStatus => _widgetStatus;

		IFrameEvents IWidgetParent.FrameEvents => this;

		Widget IWidgetParent.Widget => null;

		/// <summary>
		/// Gets an enumerable of all the widgets under a certain pixel point.
		/// </summary>
		/// <param name="uiPoint">The point to pick for.</param>
		/// <param name="inputActiveOnly">
		/// True if only input-active widgets should be selected; otherwise, false
		/// if all candidates should be selected regardless of input activity.
		/// </param>
		/// <param name="frontOccludesBack">
		/// True if widgets in front should occlude widgets in back; otherwise, false
		/// if all widgets should be presented regardless of layering.
		/// This is kind of like hit-testing in WPF.
		/// </param>
		/// <param name="condition">A condition to filter the widgets by. This can be null.</param>
		/// <returns>An enumerator that iterates over all widgets in the specified pixel point.</returns>
		public IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
		{
			// iterate drop targets
			for (int i = _dropTargets.Count - 1; i >= 0; i--)
			{
				IChildWidget widget = _dropTargets[i];
				if (widget is Widget w)
				{
					foreach (var wid in w.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
						yield return wid;
					if (frontOccludesBack && w.IsActive)
					{
						Rect r = w.ScreenRect;
						if (r.Contains(uiPoint))
							yield break;
					}
				}
			}

			// iterate root widget
			if (RootWidget is Widget w2)
			{
				foreach (var wid in w2.GetWidgetsUnderPoint(uiPoint, inputActiveOnly, frontOccludesBack, condition))
					yield return wid;
			}
		}

		bool IWidgetParent.SuppressChildAutoWidth(Widget widget) => false;

		bool IWidgetParent.SuppressChildAutoHeight(Widget widget) => false;

		void IChildRaiseable.RaiseToFront(IChildWidget child)
		{
			if (child == null)
				throw new ArgumentNullException("child");

			// this is a drop target
			int index = _dropTargets.IndexOf(child);
			if (index >= 0)
			{
				_renderTree.Remove(child.GetRenderNode());
				_dropTargets.Remove(child);
				_renderTree.Add(child.GetRenderNode());
				_dropTargets.Add(child);
			}
		}

		void IGuiRoot.OnDragAndDropStarted(Widget source, Widget target, object data)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			DragAndDropStarted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		void IGuiRoot.OnDragAndDropMoved(Widget source, Widget target, object data)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			DragAndDropMoved?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		void IGuiRoot.OnDragAndDropCompleted(Widget source, Widget target, object data)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (target == null)
				throw new ArgumentNullException("target");

			DragAndDropCompleted?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		void IGuiRoot.OnDragAndDropCanceled(Widget source, object data)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			DragAndDropCanceled?.Invoke(this, new DragAndDropEventArgs(source, null, data));
		}

		void IGuiRoot.OnDragAndDropEnded(Widget source, Widget target, object data)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			DragAndDropEnded?.Invoke(this, new DragAndDropEventArgs(source, target, data));
		}

		bool ISimultaneousClickPreventer.AlreadyClickedThisFrame { get => _alreadyClickedThisFrame; set => _alreadyClickedThisFrame = value; }
		#endregion

		#region impl
		/// <summary>
		/// Called after this state has been activated.
		/// </summary>
		protected override void ActivatedDelayed()
		{
			_isActivated = true;
			if (InputFilter != null)
				App.Input.InputFilter = InputFilter;
		}

		/// <summary>
		/// Called after this state has been deactivated.
		/// </summary>
		protected override void DeactivatedDelayed()
		{
			_isActivated = false;
			if (InputFilter != null)
				App.Input.InputFilter = null;
		}

		/// <summary>
		/// Notifies this GuiRoot that the global UI scale has changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		private void OnGlobalUIScaleChanged(object sender, ValueChangedEventArgs<float> e)
		{
			if (OverrideUIScale == null)
				UIScale = GuiRoot.GlobalUIScale;
		}

		/// <summary>
		/// Draws to the graphics device according to the state and/or state group.
		/// </summary>
		/// <param name="drawParent">The state method invoker from the state group, 
		/// or null if this call is direct from the application. You don't want to
		/// mess with this.</param>
		protected override void Draw(StateMethodInvoker drawParent)
		{
			this.Draw(); // just call child method...
		}

		/// <summary>
		/// Handles input as needed for the the state and/or state group.
		/// </summary>
		/// <param name="inputParent">The state method invoker from the state group,
		/// or null if this call is direct from the application. You don't want
		/// to mess with this.</param>
		protected override void Input(StateMethodInvoker inputParent)
		{
			this.Input();
		}

		/// <summary>
		/// Processes callbacks from the two queues.
		/// </summary>
		/// <param name="queue1">The first queue.</param>
		/// <param name="queue2">The second queue.</param>
		private void ProcessCallbacks(
			MinQueue<CallbackWrapper<GuiRootCallback>> queue1,
			MinQueue<CallbackWrapper<GuiRootCallback>> queue2)
		{
			// process until both queues are exhausted
			while (queue1.Count > 0 || queue2.Count > 0)
			{
				if (queue1.Count > 0 &&
					(queue2.Count == 0 || queue1.Peek().CallOrder <= queue2.Peek().CallOrder))
					queue1.Dequeue().Callback(this);
				else
					queue2.Dequeue().Callback(this);
			}
		}
		#endregion

		#region impl struct
		private partial struct CallbackWrapper<T>
		{
			public CallbackWrapper(T callback, int callOrder)
			{
				Callback = callback;
				CallOrder = callOrder;
			}

			public int CompareTo(CallbackWrapper<T> other) =>
				CallOrder.CompareTo(other.CallOrder);
		}
		#endregion
	}
}
