using System;
using System.Linq;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True when a component of componentType can stand where this type is asked for, e.g.
        /// IEnumerable&lt;IFoo&gt; accepts List&lt;IFoo&gt; and IFoo accepts any class implementing it.
        /// </summary>
        public static bool IsCompatibleComponentType(this Type requestedType, Type componentType)
        {
            return requestedType.IsAssignableFrom(componentType);
        }

        /// <summary>
        /// A public constructor that has parameters, all of them optional; null when there is none.
        /// </summary>
        public static ConstructorInfo GetCtorWithOnlyOptionalParams(this Type type)
        {
            return type.GetConstructors()
                       .FirstOrDefault(ctor => ctor.GetParameters().Length > 0 && ctor.GetParameters().All(p => p.IsOptional));
        }
    }
}
