/*
 * Base for types whose values are identified by a string Name. The constructors reject null and
 * intern the name. Equality needs the same runtime type and an equal name, while the hash depends
 * on Name alone. CreateStringPosition builds an instance with the parameterless constructor and
 * then sets Name directly.
 */
using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public abstract class StringEnumerationBase : IEquatable<StringEnumerationBase>
    {
        protected StringEnumerationBase()
            : this(string.Empty)
        {
        }

        protected StringEnumerationBase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name), $"Setting {GetType().Name} to null is not allowed.");
            }

            // Interning makes equal names share one string instance, and an empty name becomes
            // string.Empty.
            Name = name.GetInternedReference();
        }

        public string Name { get; private set; }

        public bool Equals(StringEnumerationBase? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two different subclasses with the same name are not equal, even though they get the
            // same hash.
            if (other.GetType() != GetType())
                return false;

            return Name == other.Name;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as StringEnumerationBase);
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// object.Equals(a, b) handles nulls and then calls the virtual Equals, so two nulls
        /// compare equal and one null does not.
        /// </summary>
        public static bool operator ==(StringEnumerationBase left, StringEnumerationBase right) => Equals(left, right);

        public static bool operator !=(StringEnumerationBase left, StringEnumerationBase right) => !Equals(left, right);

        /// <summary>
        /// A null instance converts to null instead of throwing.
        /// </summary>
        public static implicit operator string(StringEnumerationBase position)
        {
            return position?.ToString();
        }

        public static T CreateStringPosition<T>(string positionString)
            where T : StringEnumerationBase, new()
        {
            if (positionString == null)
            {
                throw new ArgumentNullException(nameof(positionString));
            }

            // Name is set after construction, so this value is not interned, unlike names passed
            // to the constructor. The parameterless constructor first sets Name to string.Empty.
            return new T { Name = positionString };
        }
    }
}
