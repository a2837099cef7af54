using Halfling.Components;
using Halfling.Game.Ships;
using Halfling.ObjectModel;
using Halfling.Pooling;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Halfling.Serialization
{
    /// <summary>
    /// Attribute that indicates that a field of a component should be saved automatically by SaveComponentsFromEntity methods.
    /// The object saver class calls SaveObject on each field with this attribute within component.
    /// Warning: Don't use this for objects that need to load after the component has been added to an entity, e.g.
    /// GameDatabaseLink or other fields that refer to entities. They'll be null during preInit and init.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ObjectSaverAttribute : Attribute { }
    /// <summary>
    /// Defines a singleton pattern. When working with Object Savers,
    /// If there is a serializer that uses this type as base, then it should 
    /// always return this object instead of calling it's default constructor.
    /// Useful for SIngleton objects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    [MeansImplicitUse]
    public partial class DefaultSerializerAttribute : Attribute
    {
        /// <summary>
        /// Gets the default serializer instance and its order for every type marked with this attribute
        /// for <typeparamref name="TInterface"/>.
        /// </summary>
        internal static IEnumerable<(TInterface Value, int Order)> GetDefaultSerializers<TInterface>()
        {
            foreach (var (type, att) in Util.GetTypesWithAttribute<DefaultSerializerAttribute>(typeof(TInterface)))
            {
                var val = (TInterface)SerializerCache.Get(type);
                yield return (val, att.Order);
            }
        }
    }

    /// <summary>
    /// This class is used to track progress during long-running operations, such as file loads or save. Note that
    /// this class is not thread safe.
    /// </summary>
    public partial class ProgressTracker : IDisposable
    {
        /// <summary>
        /// A Subscribable type that is used to end a subOperation without calling ProgressTracker.EndSubOperation.
        /// Suitable for using clauses.
        /// </summary>
        public partial class SubOperationEnder : IDisposable
        {
            /// <summary>
            /// Creates a new instance of this class, tracking progress in the last subOperation of <paramref name="pt"/>.
            /// </summary>
            /// <param name="pt"></param>
            public SubOperationEnder(ProgressTracker pt)
            {
                if (pt == null)
                    throw new ArgumentNullException("pt");
                _pt = pt;
            }
            /// <summary>
            /// Ends the current sub-operation.
            /// </summary>
            public void Dispose()
            {
                _pt.EndSubOperation();
            }
        }
        /// <summary>
        /// A single chunk of operation that can itself have an operatoin within.
        /// </summary>
        private partial class SubOperation : IDisposable
        {
            static SubOperation()
            {
                ObjectPool<SubOperation>.Allocator = new Allocator<SubOperation>(() => new SubOperation());
                ObjectPool<SubOperation>.NewBatchCount = 32;
            }
            private SubOperation()
            {
            }
            public static SubOperation Alloc(float steps, float stepsInParent, string name)
            {
                var ret = ObjectPool<SubOperation>.Alloc();
                ret.StepsInParent = stepsInParent;
                ret.MaxSteps = steps;
                ret.Name = name;
                ret.CurSteps = 0;
                return ret;
            }
            public void Dispose()
            {
                ObjectPool<SubOperation>.Recycle(this);
            }
        }
    }

}
