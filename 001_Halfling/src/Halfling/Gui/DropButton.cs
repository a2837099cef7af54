using System;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Geometry;
using Halfling.Audio;
using Halfling.Serialization;

namespace Halfling.Gui {
	/// <summary>
	/// Represents a basic toggle button. The DropButton will show its drop menu when clicked.
	/// </summary>
	/// <typeparam name="TTarget">The type of target that this drop button displays.</typeparam>
	public class DropButton<TTarget> : Button, IDropButton
		where TTarget : class, IGui, IDroppable {
		#region Events

		/// <summary>
		/// Invoked whenever the dropper is visibility changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ShowDropperChanged;

		/// <summary>
		/// Invoked whenever the dropper's position has changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> DropperPositionChanged;

		/// <summary>
		/// Invoked whenever the TargetPositionMode is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TargetPositionModeChanged;

		/// <summary>
		/// Invoked whenever the MinTargetSize is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> MinTargetSizeChanged;

		/// <summary>
		/// Invoked whenever the ShowOnMouseOver is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> ShowOnMouseOverChanged;

		/// <summary>
		/// Invoked whenever the AutoHide is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> AutoHideChanged;

		/// <summary>
		/// Invoked whenever the TargetClickedHide is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TargetClickedHideChanged;

		/// <summary>
		/// Invoked whenever the HideTargetWhenDisabled is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> HideTargetWhenDisabledChanged;

		/// <summary>
		/// Invoked whenever the Target is changed.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> TargetChanged;

		#endregion

		#region Fields

		private bool _needPosition = false;
		private IntRect _prevAbsPos = IntRect.Zero;
		private IntVector2D _screenSize;

		// Properties
		private bool p_showDropper = true;
		private DropperPosition p_dropperPosition = DropperPosition.Right;
		private DropTargetPositionMode p_targetPosMode = DropTargetPositionMode.AutoPositionTopBottom;
		private IntVector2D p_minTargetSize = IntVector2D.Zero;
		private bool p_showOnMouseOver = false;
		private bool p_autoHide = true;
		private bool p_targetClickedHide = false;
		private bool p_hideTargetWhenDisabled = true;

		// Target
		private TTarget p_target;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets whether or not the dropper graphic will be visible. This is
		/// serializable.
		/// </summary>
		[Serial(Optional = true)]
		public bool ShowDropper {
			get { return p_showDropper; }
			set { this.SetShowDropper(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the side of the button that the dropper is drawn. This is
		/// serializable.
		/// </summary>
		[Serial(Optional = true)]
		public DropperPosition DropperPosition {
			get { return p_dropperPosition; }
			set { this.SetDropperPosition(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the TargetPositionMode. This determines how the Target gui
		/// will be placed. This is serializable.
		/// </summary>
		[Serial(Optional = true)]
		public DropTargetPositionMode TargetPositionMode {
			get { return p_targetPosMode; }
			set { this.SetTargetPositionMode(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the minimum size for a target. This is serializable.
		/// </summary>
		[Serial(Optional = true)]
		public IntVector2D MinTargetSize {
			get { return p_minTargetSize; }
			set { this.SetMinTargetSize(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether this drop button will show its drop menu when mouse is
		/// placed over, or when clicked. This greatly changes the functionality of
		/// this button. This is serializable.
		/// </summary>
		[Serial(Optional = true)]
		public bool ShowOnMouseOver {
			get { return p_showOnMouseOver; }
			set { this.SetShowOnMouseOver(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether or not the dropper's Target Gui should automatically
		/// be hidden when the user clicks outside the Target and Dropper. This is serializable.
		/// </summary>
		[Serial(Optional = true)]
		public bool AutoHide {
			get { return p_autoHide; }
			set { this.SetAutoHide(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether or not clicking inside the target's AutoHideZone will
		/// hide the target. This is serializable.
		/// </summary>
		[Serial(Optional = true)]
		public bool TargetClickedHide {
			get { return p_targetClickedHide; }
			set { this.SetTargetClickedHide(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets whether or not the target is automatically hidden when
		/// this DropButton is disabled. This is serializable.
		/// </summary>
		[Serial(Optional = true)]
		public bool HideTargetWhenDisabled {
			get { return p_hideTargetWhenDisabled; }
			set { this.SetHideTargetWhenDisabled(value, PropertyChangedSource.API); }
		}

		/// <summary>
		/// Gets or sets the target Gui that this drop button is showing.
		/// </summary>
		public TTarget Target {
			get { return p_target; }
			set { this.SetTarget(value, PropertyChangedSource.API); }
		}

		IGui IDropButton.Target {
			set {
				if (!(value is TTarget)) {
					throw new ArgumentException("The specified target is of the incorrect type.", "value");
				}
				this.Target = (TTarget) value;
			}
		}

		/// <summary>
		/// Gets the drop button settings.
		/// </summary>
		[Serial(Read = false)]
		public DropButton.DropButtonSettings Settings { get; private set; }

		#endregion

		#region Constructors

		public DropButton()
			: this(DropButton.DropButtonSettings.Default) {
		}

		/// <summary>
		/// Creates a new DropButton.
		/// </summary>
		/// <param name="settings">Settings for this button.</param>
		public DropButton(DropButton.DropButtonSettings settings)
			: base(settings.ButtonSettings) {
			this.Settings = settings;

			_screenSize = App.Window.Size;

			this.EnabledChanged += OnStatusChanged;
			this.VisibleChanged += OnStatusChanged;
			this.Clicked += OnClicked;
			this.MouseEnter += OnMouseEnter;
		}
		#endregion

		#region Methods - Overrides

		public override void Input(Vector2D scale, float volume) {
			PositionTarget();

			base.Input(scale, volume);
		}

		public override void Draw(Vector2D scale) {
			RefreshScreenSize(scale);
			PositionTarget();

			base.Draw(scale);
		}

		protected override void Draw(Vector2D scale, IntRect pos, IntRect innerPos) {
			base.Draw(scale, pos, innerPos);

			if (this.ShowDropper) {
				DrawDropper(scale, pos, innerPos);
			}
		}

		/// <summary>
		/// Refreshes the current size of the screen.
		/// </summary>
		protected virtual void RefreshScreenSize(Vector2D scale) {
			IntVector2D oldSize = _screenSize;

			_screenSize.X = (int) (App.Window.Size.X / scale.X);
			_screenSize.Y = (int) (App.Window.Size.Y / scale.Y);

			if (oldSize != _screenSize) {
				_needPosition = true;
			}
		}

		/// <summary>
		/// Draws the dropper using the current position and sprite.
		/// </summary>
		protected virtual void DrawDropper(Vector2D scale, IntRect pos, IntRect innerPos) {
			DrawDropper(this.GetCurDropperSprite(), scale, GetCurDropperPos(scale, innerPos));
		}

		/// <summary>
		/// Draws the dropper with the specified sprite and position.
		/// </summary>
		protected virtual void DrawDropper(ISprite sprite, Vector2D scale, IntRect pos) {
			DrawTile(sprite, scale, pos, 10);
		}

		/// <summary>
		/// Gets the current dropper's sprite based on the associated target Gui, input state, and settings.
		/// </summary>
		private ISprite GetCurDropperSprite() {
			if (this.Target != null && this.Target.Visible) {
				switch (this.InputState) {
					case InputState.Normal:
						return this.Settings.StateNoneHideSprite;
					case InputState.Over:
						return this.Settings.StateOverHideSprite;
					case InputState.Down:
						return this.Settings.StateDownHideSprite;
					case InputState.Disabled:
						return this.Settings.StateDisabledHideSprite;
					default:
						throw new NotSupportedException("Unknown input state '" + this.InputState + "'.");
				}
			} else {
				switch (this.InputState) {
					case InputState.Normal:
						return this.Settings.StateNoneShowSprite;
					case InputState.Over:
						return this.Settings.StateOverShowSprite;
					case InputState.Down:
						return this.Settings.StateDownShowSprite;
					case InputState.Disabled:
						return this.Settings.StateDisabledShowSprite;
					default:
						throw new NotSupportedException("Unknown input state '" + this.InputState + "'.");
				}
			}
		}

		/// <summary>
		/// Gets the dropper's position, taking into account the current DropperPosition and scale.
		/// </summary>
		protected virtual IntRect GetCurDropperPos(Vector2D scale, IntRect innerPos) {
			IntVector2D size = (this.ShowDropper ?
				new IntVector2D((int) (this.Settings.DropperSize.X * scale.X), (int) (this.Settings.DropperSize.Y * scale.Y))
				: IntVector2D.Zero);

			switch (this.DropperPosition) {
				case DropperPosition.Left:
					return new IntRect(innerPos.Left, innerPos.Top + (innerPos.Height - size.Y) / 2, size.X, size.Y);
				case DropperPosition.Top:
					return new IntRect(innerPos.Left + (innerPos.Width - size.X) / 2, innerPos.Top, size.X, size.Y);
				case DropperPosition.Right:
					return new IntRect(innerPos.Right - size.X, innerPos.Top + (innerPos.Height - size.Y) / 2, size.X, size.Y);
				case DropperPosition.Bottom:
					return new IntRect(innerPos.Left + (innerPos.Width - size.X) / 2, innerPos.Bottom - size.Y, size.X, size.Y);
				default:
					throw new NotSupportedException("Unknown dropper position '" + this.DropperPosition + "'.");
			}
		}

		/// <summary>
		/// Gets the current text position.
		/// </summary>
		protected override IntRect GetCurTextPos(Vector2D scale, IntRect innerPos) {
			IntVector2D size = (this.ShowDropper ?
				new IntVector2D((int) (this.Settings.DropperSize.X * scale.X), (int) (this.Settings.DropperSize.Y * scale.Y))
				: IntVector2D.Zero);
			switch (this.DropperPosition) {
				case DropperPosition.Left:
					return IntRect.FromEdges(innerPos.Left + size.X, innerPos.Top, innerPos.Right, innerPos.Bottom);
				case DropperPosition.Top:
					return IntRect.FromEdges(innerPos.Left, innerPos.Top + size.Y, innerPos.Right, innerPos.Bottom);
				case DropperPosition.Right:
					return IntRect.FromEdges(innerPos.Left, innerPos.Top, innerPos.Right - size.X, innerPos.Bottom);
				case DropperPosition.Bottom:
					return IntRect.FromEdges(innerPos.Left, innerPos.Top, innerPos.Right, innerPos.Bottom - size.Y);
				default:
					throw new NotSupportedException("Unknown dropper position '" + this.DropperPosition + "'.");
			}
		}

		/// <summary>
		/// Updates the current input state, along with the associated target Gui's visibility.
		/// </summary>
		protected override void UpdateState(Vector2D scale, IntRect pos, IntRect innerPos, float volume, out InputState inputState, out bool reacted) {
			if (this.Target != null && this.Target.Reacted) {
				inputState = InputState.Normal;
				reacted = true;
			} else {
				base.UpdateState(scale, pos, innerPos, volume, out inputState, out reacted);
			}

			CheckAutoHide(scale, pos, innerPos, reacted);
		}

		/// <summary>
		/// Based upon the current settings for this drop button, hides or shows the drop
		/// button's target gui.
		/// </summary>
		protected virtual void CheckAutoHide(Vector2D scale, IntRect pos, IntRect innerPos, bool reacted) {
			if (this.Target != null && this.Target.Visible) {
				if (this.AutoHide) {
					if (this.ShowOnMouseOver) {
						if (!reacted && !this.Target.Reacted) {
							this.Target.Visible = false;
						}
					} else {
						if (App.Mouse.ButtonWasPressed(MouseButton.Left) && !reacted) {
							this.Target.Visible = false;
						}
					}
				}

				if (this.TargetClickedHide && App.Mouse.ButtonWasReleased(MouseButton.Left)) {
					if (Scaling.Scaled(this.Target.AutoHideZone, scale).Contains(App.Mouse.Location)) {
						this.Target.Visible = false;
					}
				}
			}
		}

		/// <summary>
		/// Based upon the settings, positions the target and attempts to size it automatically.
		/// </summary>
		protected virtual void PositionTarget() {
			IntRect curPos = this.AbsolutePosition;
			if ((!_needPosition && curPos == _prevAbsPos) || this.Target == null) {
				return;
			}
			IntRect pos = this.AbsolutePosition;

			switch (this.TargetPositionMode) {
				case DropTargetPositionMode.AutoLocateLeftRight:
					if (_screenSize.X - pos.Right >= this.Target.Position.Width || _screenSize.X - pos.Right > pos.Left) {
						IntRect newPos = this.Target.Position;
						newPos.Location = new IntVector2D(pos.Right, Math.Min(pos.Top, _screenSize.Y - newPos.Height));
						this.Target.Position = newPos;
					} else {
						IntRect newPos = this.Target.Position;
						newPos.Location = new IntVector2D(pos.Left - newPos.Width, Math.Min(pos.Top, _screenSize.Y - newPos.Height));
						this.Target.Position = newPos;
					}
					break;

				case DropTargetPositionMode.AutoLocateTopBottom:
					if (_screenSize.Y - pos.Bottom >= this.Target.Position.Height || _screenSize.Y - pos.Bottom > pos.Top) {
						IntRect newPos = this.Target.Position;
						newPos.Location = new IntVector2D(Math.Min(pos.Left, _screenSize.X - newPos.Width), pos.Bottom);
						this.Target.Position = newPos;
					} else {
						IntRect newPos = this.Target.Position;
						newPos.Location = new IntVector2D(Math.Min(pos.Left, _screenSize.X - newPos.Width), pos.Top - newPos.Height);
						this.Target.Position = newPos;
					}
					break;

				case DropTargetPositionMode.AutoPositionLeftRight:
					if (_screenSize.X - pos.Right >= this.MinTargetSize.X || _screenSize.X - pos.Right > pos.Left) {
						IntRect newPos = this.Target.Position;
						newPos.Location = new IntVector2D(pos.Right, pos.Top);
						newPos.Size = new IntVector2D(Math.Max(_screenSize.X - pos.Right, this.MinTargetSize.X), Math.Max(pos.Height, this.MinTargetSize.Y));
						this.Target.Position = newPos;
					} else {
						IntRect newPos = this.Target.Position;
						newPos.Size = new IntVector2D(Math.Max(pos.Left, this.MinTargetSize.X), Math.Max(pos.Height, this.MinTargetSize.Y));
						newPos.Location = new IntVector2D(pos.Left - newPos.Width, pos.Top);
						this.Target.Position = newPos;
					}
					if (this.Target is IAutoSizeable) {
						IAutoSizeable autoSizeable = this.Target as IAutoSizeable;
						autoSizeable.Bounds = new IntRect(IntVector2D.Zero, _screenSize);
						if (autoSizeable.AutoWidth || autoSizeable.AutoHeight) {
							autoSizeable.DoAutoSize(autoSizeable.AutoWidth, autoSizeable.AutoHeight);
						}
					}
					break;

				case DropTargetPositionMode.AutoPositionTopBottom:
					if (_screenSize.Y - pos.Bottom >= this.MinTargetSize.Y || _screenSize.Y - pos.Bottom > pos.Top) {
						IntRect newPos = this.Target.Position;
						newPos.Location = new IntVector2D(pos.Left, pos.Bottom);
						newPos.Size = new IntVector2D(Math.Max(pos.Width, this.MinTargetSize.X), Math.Max(_screenSize.Y - pos.Bottom, this.MinTargetSize.Y));
						this.Target.Position = newPos;
					} else {
						IntRect newPos = this.Target.Position;
						newPos.Size = new IntVector2D(Math.Max(pos.Width, this.MinTargetSize.X), Math.Max(pos.Top, this.MinTargetSize.Y));
						newPos.Location = new IntVector2D(pos.Left, pos.Top - newPos.Height);
						this.Target.Position = newPos;
					}
					if (this.Target is IAutoSizeable) {
						IAutoSizeable autoSizeable = this.Target as IAutoSizeable;
						autoSizeable.Bounds = new IntRect(IntVector2D.Zero, _screenSize);
						if (autoSizeable.AutoWidth || autoSizeable.AutoHeight) {
							autoSizeable.DoAutoSize(autoSizeable.AutoWidth, autoSizeable.AutoHeight);
						}
					}
					break;

				case DropTargetPositionMode.None:
					break;

				default:
					throw new NotSupportedException("Unknown TargetPositionMode '" + this.TargetPositionMode + "'.");
			}

			_needPosition = false;
			_prevAbsPos = curPos;
		}

		#endregion

		#region Methods - Protected

		private void OnPositionForced(object sender, EventArgs e) {
			this.OnPositionForced();
		}

		/// <summary>
		/// Called whenever the target's position is changed.
		/// </summary>
		protected virtual void OnPositionForced() {
			_needPosition = true;
		}

		private void OnStatusChanged(object sender, EventArgs e) {
			this.OnStatusChanged();
		}

		/// <summary>
		/// If the target needs to be hidden, based upon whether or not the Gui is visible or
		/// enabled, then hides the target.
		/// </summary>
		protected virtual void OnStatusChanged() {
			if (this.Target != null) {
				if (!this.Visible || !this.Enabled) {
					if (this.HideTargetWhenDisabled) {
						this.Target.Visible = false;
					}
				}
			}
		}

		private void OnClicked(object sender, EventArgs e) {
			this.OnClicked();
		}
		/// <summary>
		/// If ShowOnMouseOver is false, this toggles the target's visibility.
		/// </summary>
		protected virtual void OnClicked() {
			if (!this.ShowOnMouseOver && this.Target != null) {
				this.Target.Visible = !this.Target.Visible;
			}
		}

		private void OnMouseEnter(object sender, EventArgs e) {
			this.OnMouseEnter();
		}
		/// <summary>
		/// If ShowOnMouseOver is true, this shows the target if it is not already visible.
		/// </summary>
		protected virtual void OnMouseEnter() {
			if (this.ShowOnMouseOver && this.Target != null) {
				this.Target.Visible = true;
			}
		}

		#endregion

		#region Methods - Invoking

		private void InvokeShowDropperChanged(PropertyChangedSource source) {
			if (this.ShowDropperChanged != null) {
				this.ShowDropperChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeDropperPositionChanged(PropertyChangedSource source) {
			if (this.DropperPositionChanged != null) {
				this.DropperPositionChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeTargetPositionModeChanged(PropertyChangedSource source) {
			if (this.TargetPositionModeChanged != null) {
				this.TargetPositionModeChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeMinTargetSizeChanged(PropertyChangedSource source) {
			if (this.MinTargetSizeChanged != null) {
				this.MinTargetSizeChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeShowOnMouseOverChanged(PropertyChangedSource source) {
			if (this.ShowOnMouseOverChanged != null) {
				this.ShowOnMouseOverChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeAutoHideChanged(PropertyChangedSource source) {
			if (this.AutoHideChanged != null) {
				this.AutoHideChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeTargetClickedHideChanged(PropertyChangedSource source) {
			if (this.TargetClickedHideChanged != null) {
				this.TargetClickedHideChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeHideTargetWhenDisabledChanged(PropertyChangedSource source) {
			if (this.HideTargetWhenDisabledChanged != null) {
				this.HideTargetWhenDisabledChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		private void InvokeTargetChanged(PropertyChangedSource source) {
			if (this.TargetChanged != null) {
				this.TargetChanged(this, new PropertyChangedEventArgs(source));
			}
		}

		#endregion

		#region Methods - Setting

		/// <summary>
		/// Sets the ShowDropper, invoking ShowDropperChanged if it was changed.
		/// </summary>
		protected void SetShowDropper(bool value, PropertyChangedSource source) {
			bool oldValue = p_showDropper;
			p_showDropper = value;
			if (oldValue != p_showDropper) {
				this.InvokeShowDropperChanged(source);
			}
		}

		/// <summary>
		/// Sets the DropperPosition, invoking DropperPositionChanged if it was changed.
		/// </summary>
		protected void SetDropperPosition(DropperPosition value, PropertyChangedSource source) {
			DropperPosition oldValue = p_dropperPosition;
			p_dropperPosition = value;
			if (oldValue != p_dropperPosition) {
				this.InvokeDropperPositionChanged(source);
			}
		}

		/// <summary>
		/// Sets the TargetPositionMode, invoking TargetPositionModeChanged if it was changed.
		/// </summary>
		protected void SetTargetPositionMode(DropTargetPositionMode value, PropertyChangedSource source) {
			DropTargetPositionMode oldValue = p_targetPosMode;
			p_targetPosMode = value;
			if (oldValue != p_targetPosMode) {
				if (p_targetPosMode != DropTargetPositionMode.None) {
					_needPosition = true;
				}
				this.InvokeTargetPositionModeChanged(source);
			}
		}

		/// <summary>
		/// Sets the MinTargetSize, invoking MinTargetSizeChanged if it was changed.
		/// </summary>
		protected void SetMinTargetSize(IntVector2D value, PropertyChangedSource source) {
			IntVector2D oldValue = p_minTargetSize;
			p_minTargetSize = value;
			if (oldValue != p_minTargetSize) {
				if (p_targetPosMode == DropTargetPositionMode.AutoPositionLeftRight || p_targetPosMode == DropTargetPositionMode.AutoPositionTopBottom) {
					_needPosition = true;
				}
				this.InvokeMinTargetSizeChanged(source);
			}
		}

		/// <summary>
		/// Sets the ShowOnMouseOver, invoking ShowOnMouseOverChanged if it was changed.
		/// </summary>
		protected void SetShowOnMouseOver(bool value, PropertyChangedSource source) {
			bool oldValue = p_showOnMouseOver;
			p_showOnMouseOver = value;
			if (oldValue != p_showOnMouseOver) {
				this.InvokeShowOnMouseOverChanged(source);
			}
		}

		/// <summary>
		/// Sets the AutoHide, invoking AutoHideChanged if it was changed.
		/// </summary>
		protected void SetAutoHide(bool value, PropertyChangedSource source) {
			bool oldValue = p_autoHide;
			p_autoHide = value;
			if (oldValue != p_autoHide) {
				this.InvokeAutoHideChanged(source);
			}
		}

		/// <summary>
		/// Sets the TargetClickedHide, invoking TargetClickedHideChanged if it was changed.
		/// </summary>
		protected void SetTargetClickedHide(bool value, PropertyChangedSource source) {
			bool oldValue = p_targetClickedHide;
			p_targetClickedHide = value;
			if (oldValue != p_targetClickedHide) {
				this.InvokeTargetClickedHideChanged(source);
			}
		}

		/// <summary>
		/// Sets the HideTargetWhenDisabled, invoking HideTargetWhenDisabledChanged if it was changed.
		/// </summary>
		protected void SetHideTargetWhenDisabled(bool value, PropertyChangedSource source) {
			bool oldValue = p_hideTargetWhenDisabled;
			p_hideTargetWhenDisabled = value;
			if (oldValue != p_hideTargetWhenDisabled) {
				this.InvokeHideTargetWhenDisabledChanged(source);
			}
		}

		/// <summary>
		/// Sets the Target, invoking TargetChanged if it was changed.
		/// </summary>
		protected void SetTarget(TTarget value, PropertyChangedSource source) {
			TTarget oldValue = p_target;
			p_target = value;
			if (oldValue != p_target) {
				this.InvokeTargetChanged(source);
				if (this.TargetPositionMode != DropTargetPositionMode.None) {
					_needPosition = true;
				}
				if (oldValue != null) {
					OnOldTargetRemoved(oldValue);
				}
				if (p_target != null) {
					OnNewTargetAdded(p_target);
				}
			}
		}

		/// <summary>
		/// Called after the target has been changed, after the event has been invoked, and allows
		/// for any cleanup with the old target.
		/// </summary>
		protected virtual void OnOldTargetRemoved(TTarget oldTarget) {
			((IArrangeable) oldTarget).PositionChanged -= OnPositionForced;
		}

		/// <summary>
		/// Called after the target has been changed, after the event has been invoked, and allows
		/// for preparing the new target.
		/// </summary>
		protected virtual void OnNewTargetAdded(TTarget newTarget) {
			newTarget.Visible = false;
			((IArrangeable) newTarget).PositionChanged += OnPositionForced;
		}

		#endregion
	}
}
