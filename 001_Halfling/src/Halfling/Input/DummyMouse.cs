using Halfling.Geometry;

namespace Halfling.Input
{
   /// <summary>
   /// Implementation of a Mouse that does nothing; it is always in the same position, reports that no buttons are pressed,
   /// and doesn't support trapping.  Useful for games that do not actually support a mouse input device.  You give a game
   /// a mouse using IGameBase.Mouse.
   /// </summary>
   public class DummyMouse : Mouse
   {
      /// <summary>
      /// Gets or sets the location of the mouse.  Because this is a dummy mouse, this simply stores the last location
      /// that was set, starting at (0, 0).
      /// </summary>
      public override IntVector2D Location { get; set; }

      /// <summary>
      /// Gets the amount the mouse has moved since the last poll.  Because this is a dummy mouse, this will always simply
      /// return (0, 0).
      /// </summary>
      public override IntVector2D Velocity { get { return IntVector2D.Zero; } }

      /// <summary>
      /// Gets the amount the mouse wheel has moved since the last poll.  Because this is a dummy mouse, this will always
      /// simply return 0.
      /// </summary>
      public override int WheelVelocity { get { return 0; } }

      /// <summary>
      /// Does nothing.
      /// </summary>
      public override void Poll() { }

      /// <summary>
      /// Returns false, indicating that the specified button is up.
      /// </summary>
      /// <param name="b">Ignored.</param>
      /// <returns>Always false.</returns>
      public override bool ButtonIsDown(MouseButton b) { return false; }

      /// <summary>
      /// Returns false, indicating that the specified button is up.
      /// </summary>
      /// <param name="b">Ignored.</param>
      /// <returns>Always false.</returns>
      public override bool ButtonWasDown(MouseButton b) { return false; }

      /// <summary>
      /// Does nothing.
      /// </summary>
      public override void Trap() { }

      /// <summary>
      /// Does nothing.
      /// </summary>
      /// <param name="area">Ignored.</param>
      public override void Trap(IntRect area) { }

      /// <summary>
      /// Does nothing.
      /// </summary>
      public override void Untrap() { }

      /// <summary>
      /// Returns a string with a brief debug message.
      /// </summary>
      /// <returns>{TypeName}\n</returns>
      public override string GetDebugText()
      {
         return string.Format("{0}\n", this.GetType().Name);
      }

      /// <summary>
      /// Does nothing.
      /// </summary>
      /// <param name="emulatedButton">Ignored.</param>
      /// <param name="substituteButton">Ignored.</param>
      /// <param name="kb">Ignored.</param>
      /// <param name="exclusiveModifiers">Ignored.</param>
      /// <param name="keys">Ignored.</param>
      public override void EmulateButtonWithKey(MouseButton emulatedButton, MouseButton substituteButton,
         Keyboard kb, bool exclusiveModifiers, params Key[] keys)
      {
      }
   }
}
