namespace Halfling.Serialization.Generic
{
    public partial class GenericSerializer
    {
    }
}
