namespace Halfling.Graphics.Text
{
	/// <summary>
	/// Replaces each character of a text before it is shown (e.g. c => '*' for password fields).
	/// </summary>
	public delegate char CharacterMask(char c);
}
