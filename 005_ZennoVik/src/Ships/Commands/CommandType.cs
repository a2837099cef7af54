namespace Zennovik.Ships.Commands
{
    enum CommandType
    {
        None,
        Move,
        Attack
    }
}
