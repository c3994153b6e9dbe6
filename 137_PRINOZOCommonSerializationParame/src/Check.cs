using System;

namespace PRINOZO.Common.Serialization.Parameters.Compiled
{
    /// <summary>
    /// Argument checks of the compiled parameter serializers.
    /// </summary>
    internal static class Check
    {
        /// <summary>
        /// Throws unless <paramref name="obj"/> is an instance of <paramref name="type"/>.
        /// </summary>
        public static void Type(object obj, Type type)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (!type.IsInstanceOfType(obj))
            {
                throw new ArgumentException($"Expected an object of type {type}, but got one of type {obj.GetType()}.", nameof(obj));
            }
        }
    }
}
