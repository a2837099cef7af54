namespace Zennovik.Ships.Parts
{
    enum BuiltStatus
    {
        NotBuilt,
        Building,
        Built
    }
}
