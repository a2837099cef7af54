using System;
using System.Collections.Generic;
using System.Reflection;

namespace Halfling.Serialization
{
    /// <summary>
    /// Allows a class or struct to be in the list of possible serializers/deserializers.
    /// Even if the class is not public or is in another private assembly.
    /// </summary>
    [System.AttributeUsage( System.AttributeTargets.Class | System.AttributeTargets.Struct )]
    public partial class DefaultSerializerAttribute : Attribute
    {
        static IEnumerable<KeyValuePair<int,TInterface>> GetDefaultSerializerInterfaceInstances<TInterface>()
        {
            //For all assemblies already loaded in the AppDomain
            foreach ( var a in AppDomain.CurrentDomain.GetAssemblies() )
            {
                //For all types defined in an assembly.
                foreach ( var t in GetLoadableTypes( a ) )
                {
                    //Get the interface serializer attribute.
                    var attrib = Attribute.GetCustomAttribute( t, typeof( DefaultSerializerAttribute ) ) as DefaultSerializerAttribute;
                    //If this type has a serializer/deserializer attribute attached
                    if ( attrib != null && typeof( TInterface ).IsAssignableFrom( t ) )
                    {
                        //Get the serializer instance (one each) from the dictionary guarded by an object level lock.
                        object o;
                        lock ( _serializerInstances )
                        {
                            if ( !_serializerInstances.TryGetValue( t, out o ) )
                            {
                                //Otherwise create and cache a serializer instance.
                                o = Activator.CreateInstance( t );
                                _serializerInstances.Add( t, o );
                            }
                        }

                        //Then yield them as an ordered pair.
                        yield return new KeyValuePair<int, TInterface>( attrib.Order, (TInterface)o );
                    }
                }
            }
        }
    }
}
