using Halfling.Serialization;


namespace ZennoVik
{
    /// <summary>
    /// A wrapper used to mark that an item should be serialized "by value" instead of "by reference" in a serialized scene.
    /// </summary>
    /// <remarks>
    /// Whenever an IResource is serialized in a scene, a slightly different serialization mode is used: by default, the referenced
    /// resource is serialized "by reference", rather than "by full object". In order to specify that the full object should be serialized 
    /// and then deserialzed as a standalone resource (i.e. resource-in-scene), use this wrapper.
    /// </remarks>
    [ReflectiveSerializable(Explicit = true)]
    public struct ByValue<T>
    {
        [Serial(Alias = "")]
        readonly T _obj;

        ByValue(T obj)
        {
            _obj = obj;
        }

        public static implicit operator T(ByValue<T> sbv) =>
            sbv._obj;

        public static implicit operator ByValue<T>(T obj) =>
            new ByValue<T>(obj);
    }
}
