namespace Halfling.Serialization.Binary
{
    public partial class BinarySerializer
    {
    }
}
