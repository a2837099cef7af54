/*
 * Two modes, Load and Save; Load is zero and therefore the default value.
 */
namespace ZennoVik.Menus
{
    enum ShipDialogMode
    {
        Load,
        Save
    }
}
