/*
 * Selects whether the dialog loads or saves a game.
 */
namespace ZennoVik.Menus
{
	enum LoadSaveGameDialogMode
	{
		Load,
		Save
	}
}
