/*
 * Provides a clickable, draggable handle for a command, drawn as a rotated sprite near a world
 * location. Each frame, Input tests the mouse against the sprite and tracks hover and press state.
 * While the button is held, drag edits go to a clone of the command; on release that clone is
 * handed back through replacementCommand. A right-click can delete the command instead, and Draw
 * picks the sprite that matches the current state. Subclasses supply the location, rotation and
 * drag or click reactions, while serialized rules give the sprites, offset and size cap.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Serialization;

namespace ZennoVik.Ships.Commands {
	internal abstract class CommandWidget {
		private bool _isOver;
		private bool _isDown;

		private Vector2D _startWorldMouseLoc;

		public CommandWidgetRules Rules { get; private set; }
		public Command Command { get; private set; }

		protected CommandWidget(CommandWidgetRules rules, Command command) {
			if(rules == null)
				throw new ArgumentNullException("rules");
			if(command == null)
				throw new ArgumentNullException("command");
			this.Rules = rules;
			this.Command = command;
		}

		public bool Input(float pixelToWorldScale, Vector2D origin, Vector2D worldMouseLoc, ref Command replacementCommand) {
			Rect unrotatedRect = GetUnrotatedRect(GetSprite().Size, pixelToWorldScale, origin);
			// Turning the mouse by the negative widget rotation about the rect centre lets an
			// axis-aligned Contains test hit a rotated sprite.
			Vector2D mouseLoc = worldMouseLoc.RotateAround(unrotatedRect.Center, -(float)GetWorldRotation(origin));

			_isOver = unrotatedRect.Contains(mouseLoc) && !Inputs.AdjustCommandWidget;
			// A press stays held only while the button is down and a drag clone exists; a new
			// press counts only inside the rect.
			_isDown = (Inputs.AdjustCommandWidget && _isDown && Command.AdjustmentCommand != null) ||
					  (Inputs.AdjustCommandWidget.WasPressed && unrotatedRect.Contains(mouseLoc));

			if(_isDown) {
				if(Inputs.AdjustCommandWidget.WasPressed) {
					// The clone takes the drag edits, so the live Command stays unchanged until
					// release.
					Command.AdjustmentCommand = Command.Clone();
					_startWorldMouseLoc = worldMouseLoc;
					OnStartDragging(origin, worldMouseLoc);
				} else {
					OnDragging(origin, _startWorldMouseLoc, worldMouseLoc);
				}
			} else if(Command.AdjustmentCommand != null && !Inputs.AdjustCommandWidget) {
				OnEndDragging(origin, _startWorldMouseLoc, worldMouseLoc);
				replacementCommand = Command.AdjustmentCommand;
				Command.AdjustmentCommand = null;
			}

			if(_isOver && Inputs.DeleteCommandWidget.WasPressed) {
				bool delete;
				OnRightClick(origin, worldMouseLoc, out delete);
				// Only a delete request overwrites replacementCommand, here with null; otherwise
				// the caller's value stays as it was.
				if(delete)
					replacementCommand = null;
			}

			return _isOver || _isDown;
		}

		public void Draw(float pixelToWorldScale, Vector2D origin) {
			ISprite sprite = GetSprite();
			Rect rect = GetUnrotatedRect(sprite.Size, pixelToWorldScale, origin);
			Quad quad = new Quad(rect, (float)GetWorldRotation(origin), sprite);

			App.Graphics.SetToMaterial((IMaterial)sprite);
			App.Graphics.Draw(ref quad);
		}

		private ISprite GetSprite() {
			if(_isDown) return Rules.StateDownSprite;
			if(_isOver) return Rules.StateOverSprite;
			return Rules.StateNoneSprite;
		}

		private Rect GetUnrotatedRect(Vector2D size, float pixelToWorldScale, Vector2D origin) {
			size *= pixelToWorldScale * GuiRoot.GlobalUIScale;
			float rotation = (float)GetWorldRotation(origin);
			Vector2D worldOffset;
			Vector2D pixelOffset = Rules.PixelOffset;

			// A zero MaxWorldSize means no cap. Capping scales the offset by the same ratio, so a
			// width of 4 capped to 2 halves offset X.
			if(Rules.MaxWorldSize != Vector2D.Zero) {
				Vector2D newSize = size;

				newSize.X = Math.Min(newSize.X, Rules.MaxWorldSize.X);
				newSize.Y = Math.Min(newSize.Y, Rules.MaxWorldSize.Y);

				pixelOffset.X *= (newSize.X / size.X);
				pixelOffset.Y *= (newSize.Y / size.Y);

				size = newSize;
			}

			// Rotating the offset with the widget keeps the sprite's position fixed relative to
			// its own rotation.
			worldOffset = pixelOffset.Rotate(rotation) * pixelToWorldScale * GuiRoot.GlobalUIScale;

			return new Rect(Vector2D.Zero, size) { Center = GetWorldLocation(origin) + worldOffset };
		}

		#region Abstracts

		protected abstract Vector2D GetWorldLocation(Vector2D origin);
		protected abstract Direction GetWorldRotation(Vector2D origin);

		protected virtual void OnStartDragging(Vector2D origin, Vector2D worldMouseLoc) { }
		protected virtual void OnDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc) { }
		protected virtual void OnEndDragging(Vector2D origin, Vector2D startWorldMouseLoc, Vector2D curWorldMouseLoc) { }
		/// <summary>
		/// By default a right-click never deletes.
		/// </summary>
		protected virtual void OnRightClick(Vector2D origin, Vector2D worldMouseLoc, out bool delete) { delete = false; }

		#endregion
	}

	[ReflectiveSerializable(Explicit = true)]
	internal class CommandWidgetRules {
		[Serial]
		public ISprite StateNoneSprite;

		[Serial]
		public ISprite StateOverSprite;

		[Serial]
		public ISprite StateDownSprite;

		[Serial(Optional = true)]
		public Vector2D PixelOffset;

		[Serial(Optional = true)]
		public Vector2D MaxWorldSize;
	}
}
