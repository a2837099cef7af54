/*
 * Three states valued 0, 1 and 2; NotBuilt is zero and the default.
 */
namespace ZennoVik.Ships.Parts
{
    enum BuiltStatus
    {
        NotBuilt,
        Building,
        Built
    }
}
