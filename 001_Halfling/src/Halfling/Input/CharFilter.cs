/*
 * Delegate that maps a typed character to the character to use.
 */
namespace Halfling.Input
{
	public delegate char CharFilter(char typedChar);
}
