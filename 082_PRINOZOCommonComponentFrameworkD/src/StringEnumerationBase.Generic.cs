/*
 * Adds typed comparison and equality to StringEnumerationBase for a derived type TImplementation.
 * CompareTo orders values by an ordinal comparison of Name. Equals uses the base rule, which
 * requires the same runtime type and the same Name.
 */
using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public abstract class StringEnumerationBase<TImplementation> 
        : StringEnumerationBase, 
            IComparable<TImplementation>, 
            IEquatable<TImplementation>
        where TImplementation : StringEnumerationBase<TImplementation>
    {
        protected StringEnumerationBase()
        {
        }

        protected StringEnumerationBase(string name) : base(name)
        {
        }

        public int CompareTo(TImplementation other)
        {
            return string.Compare(Name, other.Name, StringComparison.Ordinal);
        }

        public bool Equals(TImplementation? other)
        {
            return base.Equals(other);
        }
    }
}
