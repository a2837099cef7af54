namespace Halfling.Serialization.DefaultSerializers
{
    /// <summary>
    /// The type that <see cref="ObjectSerializer"/> writes for a null value, whose type is not known.
    /// </summary>
    public sealed class NullType
    {
        private NullType()
        {
        }
    }
}
