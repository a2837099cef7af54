namespace Zennovik.Ships.Commands
{
    enum CommandUpdateType
    {
        Replace,
        Remove
    }
}
