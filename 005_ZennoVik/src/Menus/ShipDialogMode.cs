namespace Zennovik.Menus
{
    enum ShipDialogMode
    {
        Load,
        Save
    }
}
