namespace Zennovik.Ships.Commands
{
    enum MicroCommandType
    {
        None,
        PartTarget
    }
}
