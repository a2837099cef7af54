using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Gui
{
	/// <summary>
	/// Gui transition renderer that transitions between gui positions.
	/// </summary>
	public class PositionTransitionGuiRenderer : IGuiRenderer
	{
		/// <summary>The RNG.</summary>
		private readonly IRand _rand;
		/// <summary>The duration of the transition.</summary>
		private readonly Time _transitionDuration;
		/// <summary>The maximum random duration to add or subtract from <see cref="_transitionDuration"/>.</summary>
		private readonly Time _timeVariance;
		/// <summary>The state of the guis that have been rendered.</summary>
		private readonly Dictionary<Control, GuiInfo> _renderedGuis = new Dictionary<Control, GuiInfo>();

		/// <summary>The set of guis that have been rendered this frame. Used to remove the dead guis at the end of the frame.</summary>
		private readonly HashSet<Control> _renderedThisFrame = new HashSet<Control>();

		/// <summary>
		/// The GUI renderer the position transition renderer is wrapping.
		/// </summary>
		private readonly IGuiRenderer _nextRenderer;

		/// <summary>
		/// Instantiates the position transition gui renderer.
		/// </summary>
		/// <param name="rand">The RNG to use for randomization. Can be null for no randomization.</param>
		/// <param name="transitionDuration">The duration of the transition.</param>
		/// <param name="timeVariance">The maximum random duration to add or subtract from <see cref="_transitionDuration"/>.</param>
		/// <param name="nextRenderer">The gui renderer to wrap.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="nextRenderer"/> is null.</exception>
		public PositionTransitionGuiRenderer(IRand rand, Time transitionDuration, Time timeVariance, IGuiRenderer nextRenderer)
		{
			if (nextRenderer == null)
			{
				throw new ArgumentNullException("nextRenderer");
			}
			_rand = rand;
			_transitionDuration = transitionDuration;
			_timeVariance = timeVariance;
			_nextRenderer = nextRenderer;
			App.Renderer.FrameEnding += OnFrameEnding;
		}
		
		/// <see cref="IGuiRenderer.DrawSprite"/>
		public virtual void DrawSprite(ISprite sprite, Vector2D scale, IntRect pos, IGui gui, int tileID, Rect? uvRectOverride = null)
		{
			if (gui == null)
			{
				throw new ArgumentNullException("gui");
			}
			pos = GetRectPos(scale, pos, gui, GetXInterpolateMode(tileID), GetYInterpolateMode(tileID));
			_nextRenderer.DrawSprite(sprite, scale, pos, gui, tileID, uvRectOverride);
		}

		/// <see cref="IGuiRenderer.DrawText"/>
		public virtual void DrawText(TextRenderer tr, GuiTextSettings textAppearance, Vector2D scale, IntRect pos, IGui gui)
		{
			if (gui == null)
			{
				throw new ArgumentNullException("gui");
			}
			pos = GetRectPos(scale, pos, gui, XInterpolateMode.MaintainMargins, YInterpolateMode.MaintainMargins);
			_nextRenderer.DrawText(tr, textAppearance, scale, pos, gui);
		}

		/// <see cref="IGuiRenderer.Clip"/>
		public virtual IntRect? Clip(Vector2D scale, IntRect pos, IGui gui)
		{
			if (gui == null)
			{
				throw new ArgumentNullException("gui");
			}
			pos = GetRectPos(scale, pos, gui, XInterpolateMode.MaintainMargins, YInterpolateMode.MaintainMargins);
			return _nextRenderer.Clip(scale, pos, gui);
		}

		/// <see cref="IGuiRenderer.Unclip"/>
		public virtual void Unclip(IntRect? clipper, IGui gui)
		{
			_nextRenderer.Unclip(clipper, gui);
		}
		/// <see cref="IGuiRenderer.OutOfView"/>
		public virtual void OutOfView(IGui gui)
		{
			_nextRenderer.OutOfView(gui);
		}
		/// <see cref="IGuiRenderer.Reset"/>
		public virtual void Reset()
		{
			_renderedGuis.Clear();
		}

		/// <summary>
		/// Determines the horizontal mode to use for the specified gui tile ID.
		/// </summary>
		/// <param name="tileID">The gui tile ID.</param>
		/// <returns>The horizontal mode to use.</returns>
		protected virtual XInterpolateMode GetXInterpolateMode(int tileID)
		{
			switch (tileID)
			{
				case 0:
				case 3:
				case 6:
					return XInterpolateMode.DockLeft;
				case 1:
				case 4:
				case 7:
				case 12:
					return XInterpolateMode.MaintainMargins;
				case 2:
				case 5:
				case 8:
					return XInterpolateMode.DockRight;
				default:
					return XInterpolateMode.TranslateAndScale;
			}
		}

		/// <summary>
		/// Determines the vertical mode to use for the specified gui tile ID.
		/// </summary>
		/// <param name="tileID">The gui tile ID.</param>
		/// <returns>The vertical mode to use.</returns>
		protected virtual YInterpolateMode GetYInterpolateMode(int tileID)
		{
			switch (tileID)
			{
				case 0:
				case 1:
				case 2:
					return YInterpolateMode.DockTop;
				case 3:
				case 4:
				case 5:
				case 12:
					return YInterpolateMode.MaintainMargins;
				case 6:
				case 7:
				case 8:
					return YInterpolateMode.DockBottom;
				default:
					return YInterpolateMode.TranslateAndScale;
			}
		}

		/// <summary>
		/// Gets the transitioned rectangle position.
		/// </summary>
		/// <param name="scale">The rendering scale factors.</param>
		/// <param name="pos">The position of the rectangle before transitioning.</param>
		/// <param name="gui">The gui object associated to the rectangle.</param>
		/// <param name="xMode">The horizontal transition mode to use.</param>
		/// <param name="yMode">The vertical transition mode to use.</param>
		/// <returns>The position after transitioning.</returns>
		protected virtual IntRect GetRectPos(Vector2D scale, IntRect pos, IGui gui, XInterpolateMode xMode, YInterpolateMode yMode)
		{
			var ctrl = gui as Control;
			if (ctrl != null)
			{
				IntRect parentPos = ctrl.AbsolutePosition.Scaled(scale),
						scaledPos = GetControlPos(scale, parentPos, ctrl);
				int newLeft, newRight, newTop, newBottom;
				switch (xMode)
				{
					// UL, UR, LL, and LR directions.
					case XInterpolateMode.TranslateAndScale:
						{
							float xScaleFactor = ((float)scaledPos.Width / (float)parentPos.Width);
							int xDiff = (int)((pos.X - parentPos.X) * xScaleFactor);
							newLeft = scaledPos.X + xDiff;
							newRight = newLeft + (int)(pos.Width * xScaleFactor);
							break;
						}
					// Margins L/R.
					case XInterpolateMode.MaintainMargins:
						{
							int leftDiff = pos.Left - parentPos.Left;
							int rightDiff = parentPos.Right - pos.Right;

							newLeft = scaledPos.Left + leftDiff;
							newRight = scaledPos.Right - rightDiff;
							break;
						}
					// UL and LL directions.
					case XInterpolateMode.DockLeft:
						{
							int leftDiff = pos.Left - parentPos.Left;

							newLeft = scaledPos.Left + leftDiff;
							newRight = newLeft + pos.Width;
							break;
						}
					// UR and LR directions.
					case XInterpolateMode.DockRight:
						{
							int rightDiff = parentPos.Right - pos.Right;

							newRight = scaledPos.Right - rightDiff;
							newLeft = newRight - pos.Width;
							break;
						}
					default:
						{
							throw new NotSupportedException("XInterpolateMode '" + xMode + "' not supported.");
						}
				}
				switch (yMode)
				{
					// UL, UR, LL, and LR directions.
					case YInterpolateMode.TranslateAndScale:
						{
							float yScaleFactor = ((float)scaledPos.Height / (float)parentPos.Height);
							int yDiff = (int)((pos.Y - parentPos.Y) * yScaleFactor);
							newTop = scaledPos.Y + yDiff;
							newBottom = newTop + (int)(pos.Height * yScaleFactor);
							break;
						}
					// Margins Y.
					case YInterpolateMode.MaintainMargins:
						{
							int topDiff = pos.Top - parentPos.Top;
							int bottomDiff = parentPos.Bottom - pos.Bottom;

							newTop = scaledPos.Top + topDiff;
							newBottom = scaledPos.Bottom - bottomDiff;
							break;
						}
					// UL and UR directions.
					case YInterpolateMode.DockTop:
						{
							int topDiff = pos.Top - parentPos.Top;

							newTop = scaledPos.Top + topDiff;
							newBottom = newTop + pos.Height;
							break;
						}
					// LL and LR directions.
					case YInterpolateMode.DockBottom:
						{
							int bottomDiff = parentPos.Bottom - pos.Bottom;

							newBottom = scaledPos.Bottom - bottomDiff;
							newTop = newBottom - pos.Height;
							break;
						}
					default:
						{
							throw new NotSupportedException("YInterpolateMode '" + yMode + "' not supported.");
						}
				}
				return IntRect.FromEdges(newLeft, newTop, newRight, newBottom);
			}
			return pos;
		}

		/// <summary>
		/// Gets the transitioned control position.
		/// </summary>
		/// <param name="scale">The rendering scale factors.</param>
		/// <param name="pos">The position of the control before transitioning.</param>
		/// <param name="ctrl">The control to get the position of.</param>
		/// <returns>The position of <paramref name="pos"/> after transitioning.</returns>
		protected virtual IntRect GetControlPos(Vector2D scale, IntRect pos, Control ctrl)
		{
			GuiInfo info = GetGuiInfo(scale, ctrl);
			if (info.Pos == null)
			{
				info.Pos = new GuiInfo.InterpolatedPosition((Rect)pos, (Rect)pos, (Time)0f, (Time)0f);
				return pos;
			}
			if ((Rect)pos != info.Pos.ScaledEndPosition)
			{
				Time randTime = (_rand != null) ? _rand.Time(-_timeVariance, _timeVariance) : default(Time);
				Time startTime = App.Clock.Time + randTime,
					 endTime = startTime + _transitionDuration;
				info.Pos.ScaledStartPosition = info.Pos.ScaledEndPosition;
				info.Pos.ScaledEndPosition = (Rect)pos;
				info.Pos.StartTime = startTime;
				info.Pos.EndTime = endTime;
			}
			float interpolant = Mathx.InverseLerp((float)info.Pos.StartTime, (float)info.Pos.EndTime, (float)App.Clock.Time);
			return (IntRect)Rect.Lerp(info.Pos.ScaledStartPosition, info.Pos.ScaledEndPosition, interpolant);
		}

		/// <summary>
		/// An internal helper class to store gui state.
		/// </summary>
		private class GuiInfo
		{
			public InterpolatedPosition Pos;
			public IntVector2D ChildOffset;

			/// <summary>
			/// An internal helper class to represent the current position of a GUI object.
			/// </summary>
			public class InterpolatedPosition
			{
				public Rect ScaledStartPosition;
				public Rect ScaledEndPosition;
				public Time StartTime;
				public Time EndTime;

				public InterpolatedPosition(Rect scaledStartPosition, Rect scaledEndPosition, Time startTime, Time endTime)
				{
					ScaledStartPosition = scaledStartPosition;
					ScaledEndPosition = scaledEndPosition;
					StartTime = startTime;
					EndTime = endTime;
				}
			}
		}

		/// <summary>
		/// Enumerates the specified gui and all gui descendents.
		/// </summary>
		/// <param name="gui">The gui whose descendants to enumerate, including the gui itself.</param>
		/// <returns>An enumeration of all of the descendant guis.</returns>
		private static IEnumerable<IGui> EnumerateSpecifiedAndAllDescendents(IGui gui)
		{
			yield return gui;
			var parent = gui as IParent;
			if (parent != null)
			{
				foreach (IGui child in parent.GetChildren())
				{
					foreach (IGui descendant in EnumerateSpecifiedAndAllDescendents(child))
					{
						yield return descendant;
					}
				}
			}
		}

		/// <summary>
		/// Gets the GUI information for the specified control.
		/// </summary>
		/// <param name="scale">The rendering scale factors.</param>
		/// <param name="gui">The control to get the GUI information for.</param>
		/// <returns>The control gui information.</returns>
		private GuiInfo GetGuiInfo(Vector2D scale, Control gui)
		{
			_renderedThisFrame.Add(gui);
			GuiInfo info;
			if (!_renderedGuis.TryGetValue(gui, out info))
			{
				info = new GuiInfo();
				if (gui is IParent)
				{
					info.ChildOffset = gui.Parent.GetRelativeChildOffset(gui).Scaled(scale);
				}
				_renderedGuis.Add(gui, info);
			}
			HandleModifiedChildOffset(scale, info, gui);
			return info;
		}

		/// <summary>
		/// Handles modifying the child offset for a gui that has been modified since the last frame.
		/// </summary>
		/// <param name="scale">The rendering scale factors.</param>
		/// <param name="info">The gui info.</param>
		/// <param name="gui">The gui to modify the child offset for.</param>
		private void HandleModifiedChildOffset(Vector2D scale, GuiInfo info, IGui gui)
		{
			IntVector2D offset = gui.SettableParent.GetRelativeChildOffset(gui).Scaled(scale);
			if (offset == info.ChildOffset)
			{
				return;
			}
			IntVector2D delta = new IntVector2D(offset.X - info.ChildOffset.X, offset.Y - info.ChildOffset.Y);
			foreach (Control c in EnumerateSpecifiedAndAllDescendents(gui))
			{
				GuiInfo i;
				if (_renderedGuis.TryGetValue(c, out i) && i.Pos != null)
				{
					IntVector2D sp = (IntVector2D)i.Pos.ScaledStartPosition.Location,
								ep = (IntVector2D)i.Pos.ScaledEndPosition.Location;
					sp = new IntVector2D(sp.X + delta.X, sp.Y + delta.Y);
					ep = new IntVector2D(ep.X + delta.X, ep.Y + delta.Y);
					Rect nsp = new Rect((Vector2D)sp, i.Pos.ScaledStartPosition.Size),
						 nep = new Rect((Vector2D)ep, i.Pos.ScaledEndPosition.Size);
					i.Pos = new GuiInfo.InterpolatedPosition(nsp, nep, i.Pos.StartTime, i.Pos.EndTime);
				}
			}
			info.ChildOffset = offset;
		}

		/// <summary>
		/// Called when a frame ends to remove old GUIs.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">Event arguments.</param>
		private void OnFrameEnding(object sender, EventArgs e)
		{
			// Remove guis that weren't drawn this frame.
			var remove = new List<IGui>();
			foreach (Control ctrl in _renderedGuis.Keys)
			{
				if(!_renderedThisFrame.Contains(ctrl))
				{
					remove.Add(ctrl);
				}
			}
			foreach (Control ctrl in remove)
			{
				_renderedGuis.Remove(ctrl);
			}
			// Clear this frame's rendered GUI list.
			_renderedThisFrame.Clear();
		}

		/// <summary>
		/// Interpolation modes for the X scale factored during position transition.
		/// </summary>
		protected enum XInterpolateMode
		{
			/// <summary>
			/// A direct translation with scale factoring.
			/// </summary>
			TranslateAndScale,
			/// <summary>
			/// Too complicated to explain, but margins are maintained.
			/// </summary>
			MaintainMargins,
			/// <summary>
			/// Translates the x axis starting point.
			/// </summary>
			DockLeft,
			/// <summary>
			/// Translates the x axis ending point.
			/// </summary>
			DockRight
		}

		/// <summary>
		/// Interpolation modes for the Y scale factored during position transition.
		/// </summary>
		protected enum YInterpolateMode
		{
			/// <summary>
			/// A direct translation with scale factoring.
			/// </summary>
			TranslateAndScale,
			/// <summary>
			/// Too complicated to explain, but margins are maintained.
			/// </summary>
			MaintainMargins,
			/// <summary>
			/// Translates the y axis starting point.
			/// </summary>
			DockTop,
			/// <summary>
			/// Translates the y axis ending point.
			/// </summary>
			DockBottom
		}
	}
}
