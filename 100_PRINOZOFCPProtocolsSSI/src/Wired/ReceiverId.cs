using System;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    /// <summary>
    /// Represents an immediate SSI receiver identifier.
    /// </summary>
    public class ReceiverId : IEquatable<ReceiverId>
    {        
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverId"/> class.
        /// </summary>
        /// <param name="a2DCount1">The A2D count1.</param>
        /// <param name="a2DCount2">The A2D count2.</param>
        public ReceiverId(int a2DCount1, int a2DCount2)
        {
            // Both counts are read-only after construction, so equality and the hash code stay
            // stable while an instance is a dictionary key or set member.
            this.A2DCount1 = a2DCount1;
            this.A2DCount2 = a2DCount2;
        }

        /// <summary>
        /// Gets the A2D count 1.
        /// </summary>
        /// <value>
        /// The A2D count 1.
        /// </value>
        public int A2DCount1 { get; }

        /// <summary>
        /// Gets the A2D count 2.
        /// </summary>
        /// <value>
        /// The A2D count 2.
        /// </value>
        public int A2DCount2 { get; }

        /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
        public bool Equals(ReceiverId other)
        {
            // Null is never equal; because of this check, "this == null" cannot recurse into the
            // operator.
            if(other == null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            // Two identifiers are equal exactly when both A2D counts match, whatever the
            // instances.
            return A2DCount1.Equals(other.A2DCount1) && A2DCount2.Equals(other.A2DCount2);
        }

        /// <summary>Determines whether the specified <see cref="System.Object" /> is equal to this instance.</summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance.; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj))
            {
                return false;
            }

            if(ReferenceEquals(this, obj))
            {
                return true;
            }
            
            // An exact type check, so a subclass instance never equals a base instance, and the
            // result is the same in both directions.
            if(obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ReceiverId)obj);
        }

        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>A hash code for the current <see cref="ReceiverId" />.</returns>
        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR makes (1,2) and (2,1) hash differently. This must
            // stay in line with Equals, which compares the same two fields.
            return (A2DCount1.GetHashCode() * 397) ^ A2DCount2.GetHashCode();
        }

        /// <summary>Implements the operator ==.</summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(ReceiverId left, ReceiverId right)
        {
            // object.Equals handles null on either side before calling the overridden Equals, so
            // comparing two nulls gives true.
            return object.Equals(left, right);
        }

        /// <summary>Implements the operator !=.</summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(ReceiverId left, ReceiverId right)
        {
            return !object.Equals(left, right);
        }
    }
}
