using System;

namespace Halfling.Input
{
	/// <summary>
	/// An InputButton that uses delegates to get its values.
	/// </summary>
	public class DelegatedInputButton : InputButton
	{
		#region Public data members


		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether this instance is down.
		/// </summary>
		/// <value>bool</value>
		public override bool IsDown
		{
			get
			{
				return _isDown();
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance was down.
		/// </summary>
		/// <value>bool.</value>
		public override bool WasDown
		{
			get
			{
				return _wasDown();
			}
		}
		#endregion

		#endregion
		#region Private data members


		#region Private fields

		private Func<bool> _wasDown;
		#endregion
		#region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="DelegatedInputButton"/> class.
		/// </summary>
		/// <param name="im">The controling InputManager.</param>
		/// <param name="isDown">A delegate that is used to get whether this instance is down.</param>
		/// <param name="wasDown">A delegate that is used to get whether this instance was down.</param>
		public DelegatedInputButton(InputManager im, Func<bool> isDown, Func<bool> wasDown)
		{
			if (im == null)
			{
				throw new ArgumentNullException("im");
			}
			if (isDown == null)
			{
				throw new ArgumentNullException("isDown");
			}
			if (wasDown == null)
			{
				throw new ArgumentNullException("wasDown");
			}

			_im = im;
			_isDown = isDown;
			_wasDown = wasDown;
		}
		protected override InputManager GetInputManager()
		{
			return _im;
		}
		#endregion
		#region Private fields

		private Func<bool> _isDown;

		private InputManager _im;
		#endregion

		#endregion
	}
}
