namespace Halfling.Network.Rpc
{
}
