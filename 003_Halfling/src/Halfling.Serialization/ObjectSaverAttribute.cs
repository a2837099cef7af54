/*
 * Marks an instance field that holds an IObjectSaver, and gets or sets that field on an object by
 * reflection. Both accessors look up the first marked field on the given type. When no field
 * carries the mark they quietly return null or do nothing.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Halfling.Serialization {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ObjectSaverAttribute : Attribute {
        public static FieldInfo GetObjectSaverField(Type type) {
            if(type == null) throw new ArgumentNullException("type");

            // Private fields declared only in base classes are not returned by GetFields, so a
            // marked field there is not found.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(field => field.IsDefined(typeof(ObjectSaverAttribute)));
        }

        public static IObjectSaver GetObjectSaver(object obj, Type type) {
            if(obj == null) throw new ArgumentNullException("obj");

            var field = GetObjectSaverField(type);
            // This cast throws if the marked field holds something that is not an IObjectSaver.
            if(field != null) return (IObjectSaver)field.GetValue(obj);

            return null;
        }

        public static void SetObjectSaver(object obj, Type type, IObjectSaver saver) {
            if(obj == null) throw new ArgumentNullException("obj");

            var field = GetObjectSaverField(type);
            if(field != null) field.SetValue(obj, saver);
        }
    }
}
