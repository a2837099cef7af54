using System;
using System.Collections.Generic;
using System.Linq;

using Halfling;
using Halfling.Geometry;
using Halfling.Geometry.Containers;

public static class Extensions
{
    public static IEnumerable<TObj> GetObjects<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos)
        where
            TPos : IShape
    {
        foreach (var geo in geos) yield return geo.Object;
    }

    public static IEnumerable<TPos> GetPositions<TObj, TPos>(this IEnumerable<Geo<TObj, TPos>> geos)
        where
            TPos : IShape
    {
        foreach (var geo in geos) yield return geo.Position;
    }

    
}

namespace JetBrains.Annotations
{
    /// <summary>
    /// Should be used on attributes and causes ReSharper to not mark symbols marked with such attributes
    /// as unused (as well as by other usage inspections)
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="UsedImplicitlyAttribute" /> class.</summary>
        public UsedImplicitlyAttribute() : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="UsedImplicitlyAttribute" /> class.</summary>
        /// <param name="useKindFlags">Use kind flags.</param>
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags) : this(useKindFlags, ImplicitUseTargetFlags.Default)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="UsedImplicitlyAttribute" /> class.</summary>
        /// <param name="targetFlags">Target flags.</param>
        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="UsedImplicitlyAttribute" /> class.</summary>
        /// <param name="useKindFlags">Use kind flags.</param>
        /// <param name="targetFlags">Target flags.</param>
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        /// <summary>Gets value indicating what is meant to be used</summary>
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        /// <summary>Gets value indicating what parts of the symbol should be used.</summary>
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Can be applied to attributes, type parameters, and parameters of a type assignable from <see cref="Type"/> .
    /// When applied to an attribute, the decorated attribute behaves the same as <see cref="UsedImplicitlyAttribute"/>.
    /// When applied to a type parameter or to a parameter of type <see cref="Type"/>,
    /// indicates that the corresponding type is used implicitly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="MeansImplicitUseAttribute" /> class.</summary>
        public MeansImplicitUseAttribute() : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="MeansImplicitUseAttribute" /> class.</summary>
        /// <param name="useKindFlags">Use kind flags.</param>
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags) : this(useKindFlags, ImplicitUseTargetFlags.Default)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="MeansImplicitUseAttribute" /> class.</summary>
        /// <param name="targetFlags">Target flags.</param>
        public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="MeansImplicitUseAttribute" /> class.</summary>
        /// <param name="useKindFlags">Use kind flags.</param>
        /// <param name="targetFlags">Target flags.</param>
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        [UsedImplicitly]
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        [UsedImplicitly]
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }
}
