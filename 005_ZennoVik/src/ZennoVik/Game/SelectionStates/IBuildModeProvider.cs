/*
 * Exposes one flag telling whether blueprints are being edited.
 */
namespace ZennoVik.Game.SelectionStates
{
	interface IBuildModeProvider
	{
		bool IsEditingBlueprints { get; }
	}
}
