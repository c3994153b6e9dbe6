using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
   /// <summary>
   /// This class defines a usigned integer element.
   /// </summary>
   public class UnsignedIntegerElementDefinition : ElementDefinition<uint>
   {
      /// <summary>
      /// Creates a new instance of the 'UnsignedIntegerElementDefinition' class.
      /// </summary>
      /// <param name="contextIndex">The context index of the element.</param>
      /// <param name="groupIndex">The group index of the element.</param>
      /// <param name="parameterIndex">The parameter index of the element.</param>
      /// <param name="elementIndex">The element index of the element.</param>
      /// <param name="bitCount">
      /// The count of bits that are used for the element (this count is not necessarily equal to the natural octet size of the parameter,
      /// bit-support like used in the Mda is considered).
      /// For a sign-bit neccessary on signed integers, include it in the bit count.
      /// </param>
      /// <param name="minValue">The minimum value of the element.</param>
      /// <param name="maxValue">The maximum value of the element.</param>
      /// <param name="isReadOnly">Tells whether the element is read-only (this flag expresses 'read-only' in the rest of the API).</param>
      public UnsignedIntegerElementDefinition(int contextIndex,
                                              int groupIndex,
                                              int parameterIndex,
                                              int elementIndex,
                                              byte bitCount,
                                              uint minValue,
                                              uint maxValue,
                                              bool isReadOnly = false)
         : base(isReadOnly)
      {
         // Stored without validation; no range check against MinValue and MaxValue is done here.
         BitCount = bitCount;
         MinValue = minValue;
         MaxValue = maxValue;

         // The indices are narrowed to UInt16; values above 65535 wrap silently.
         DefinitionKey = new ElementKey((UInt16)contextIndex, (UInt16)groupIndex, (UInt16)parameterIndex, elementIndex);
      }

      /// <summary>
      /// Gets the element key of the element.
      /// </summary>
      public override ElementKey DefinitionKey  { get; }

      /// <summary>
      /// Gets the count of bits that are used for the element (this count is not necessarily equal to the natural octet size of the parameter,
      /// bit-support like used in the Mda is considered).
      /// For a sign-bit neccessary on signed integers, include it in the bit count.
      /// </summary>
      public override int          BitCount     { get; }

      /// <summary>
      /// Gets the minimum value of the element.
      /// </summary>
      public override uint         MinValue     { get; }

      /// <summary>
      /// Gets the maximum value of the element.
      /// </summary>
      public override uint         MaxValue     { get; }

      /// <summary>
      /// Decodes the buffer and returns the value of the element.
      /// </summary>
      /// <param name="buffer">Buffer which in turn contains the whole parameter bit pile (i.e. all element values of it).</param>
      /// <param name="outOfRange">Callback that is used for out of range values.</param>
      /// <returns>The value of the element.</returns>
      public override uint DecodeValue(byte[] buffer, OutOfRangeCallback outOfRange)
      {
         // The whole buffer is read as a big-endian unsigned integer before clipping. Out-of-range
         // raw values are reported and then clamped, so callers never receive a value outside
         // MinValue..MaxValue.
         return Clip(buffer.ToUIntBigEndian(), outOfRange, OutOfRangeOperation.Read);
      }

      /// <summary>
      /// Encodes the value and sets it in the buffer.
      /// </summary>
      /// <param name="value">Value to encode.</param>
      /// <param name="outOfRange">Callback that is used for out of range values.</param>
      /// <returns>A 32-Bit-Big-Endian interger buffer.</returns>
      public override byte[] EncodeValue(uint value, OutOfRangeCallback outOfRange)
      {
         // Clipped before encoding, so the bytes written always hold MinValue..MaxValue and the
         // callback is raised on any clamp.
         value = Clip(value, outOfRange, OutOfRangeOperation.Set);

         // GetBytes gives four bytes in machine order; they are reversed on little-endian hosts so
         // the result is always big-endian, e.g. 0x0102 becomes 00 00 01 02.
         var bytes = BitConverter.GetBytes(value);

         if(BitConverter.IsLittleEndian == true) Array.Reverse(bytes);

         return bytes;
      }

      /// <summary>
      /// Casts the object to the value-type of the element.
      /// </summary>
      /// <param name="obj">The object that shall be casted.</param>
      /// <returns>The element value.</returns>
      public override uint Cast(object obj)
      {
         // Invariant culture keeps string input parsed the same on every host; negative or
         // too-large input throws OverflowException.
         return Convert.ToUInt32(obj, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Casts the object to the value-type of the element.
      /// The cast was performed.
      /// </summary>
      /// <param name="obj">The object that shall be casted.</param>
      /// <returns>The element value.</returns>
      public override object CastAsObject(object obj)
      {
         return Cast(obj);
      }

      /// <summary>
      /// Determines whether the specified object is equal to this object.
      /// </summary>
      /// <param name="obj">The object to compare.</param>
      /// <returns>Value that tells whether the specified object is equal to this object.</returns>
      public override bool Equals(object obj)
      {
         // Resolves to the operator == overload, which ends up calling the typed Equals.
         if (this == obj) return true;

         if (!(obj is UnsignedIntegerElementDefinition other)) return false;

         return this == other;
      }

      /// <summary>
      /// This function is inherited from object. GetHashCode returns the HashCode for this object. HashCodes are needed by Hashtable and aren't particularly useful in this context.
      /// </summary>
      /// <returns>Returns the HashCode for this object.</returns>
      public override int GetHashCode()
      {
         // Each term is multiplied by the same constant before XOR, so the multiplication does not
         // help to tell the fields apart. Values above int.MaxValue become negative when cast,
         // which only changes the hash.
         return (DefinitionKey.ContextIndex * 397) ^ (DefinitionKey.GroupIndex * 397) ^ (DefinitionKey.ElementIndex * 397) ^ ((int)MaxValue * 397) ^ ((int)MinValue * 397) ^ (DefinitionKey.ParameterIndex * 397);
      }

      /// <summary>
      /// This function returns a value denoting whether this obejct is equal to the given object
      /// </summary>
      /// <param name="other">The obejct which should be compared to this obejct</param>
      /// <returns>Returns the value denoting whether this obejct is equal to the specified obejct</returns>
      public bool Equals(UnsignedIntegerElementDefinition other)
      {
         // A null argument is never equal.
         if(ReferenceEquals(other, null)) return false;

         return DefinitionKey == other.DefinitionKey
                && MaxValue   == other.MaxValue
                && MinValue   == other.MinValue
                && BitCount   == other.BitCount;
      }

      /// <summary>
      /// This function is for the comarison of the equality of two objects of the same type class
      /// </summary>
      /// <param name="left">The obejct which is on the left side of the corresponding equality symbol</param>
      /// <param name="right">The obejct which is on the right side of the corresponding equality symbol</param>
      /// <returns>Returns the value denoting whether the left obejct is equal to the right obejct</returns>
      public static bool operator ==(UnsignedIntegerElementDefinition left, UnsignedIntegerElementDefinition right)
      {
         // Two null operands compare equal; a null operand against a non-null one does not.
         if(Object.ReferenceEquals(left, null) == true)
         {
            return Object.ReferenceEquals(right, null);
         }
         else
         {  // All other values as defined by Equals extension method
            return left.Equals(right);
         }
      }

      /// <summary>
      /// This function is for the comarison of the inequality of two objects of the same type class
      /// </summary>
      /// <param name="a">The obejct which is on the left side of the corresponding inequality symbol</param>
      /// <param name="b">The obejct which is on the right side of the corresponding inequality symbol</param>
      /// <returns>Returns the value denoting whether the left obejct is not equal to the right obejct</returns>
      public static bool operator !=(UnsignedIntegerElementDefinition a, UnsignedIntegerElementDefinition b)
      {
         //Let the == operator handle whether the objects are equal
         return !(a == b);
      }

      /// <summary>
      /// Creates an instance of the <see cref="UnsignedIntegerElementDefinition"/> class.
      /// </summary>
      /// <param name="contextIndex">The context index the element.</param>
      /// <param name="groupIndex">The group index the element.</param>
      /// <param name="parameter">The 'logical' or 'transmission cache' parameter.</param>
      /// <param name="elementIndex">The index of the element within the 'logical' or 'transmission cache' parameter.</param>
      /// <returns>An instance of the <see cref="UnsignedIntegerElementDefinition"/> class.</returns>
      /// <exception cref="ArgumentNullException">parameter</exception>
      public static UnsignedIntegerElementDefinition Create(ushort contextIndex,
                                                            ushort groupIndex,
                                                            ILogicalParameter parameter,
                                                            int elementIndex)
      {
         // Properties is checked as well, because the Min and Max values are read from it below.
         if(parameter == null || parameter.Properties == null) throw new ArgumentNullException(nameof(parameter));

         return new UnsignedIntegerElementDefinition(contextIndex,
                                                     groupIndex,
                                                     parameter.Index,
                                                     elementIndex,
                                                     (byte)(parameter.GetBitCount() / parameter.ElementCount),
                                                     parameter.Properties.Min.ToMobileCompliantUInt(),
                                                     parameter.Properties.Max.ToMobileCompliantUInt(),
                                                     parameter.IsReadOnly);
      }

      /// <summary>
      /// MinValue is checked first, so if MinValue &gt; MaxValue a low value becomes MinValue. The
      /// callback is raised once before clamping and must not be null when a clamp happens.
      /// </summary>
      private uint Clip(uint value, OutOfRangeCallback outOfRange, OutOfRangeOperation outOfRangeOperation)
      {
         if(value < MinValue)
         {
            outOfRange(this, outOfRangeOperation, value, MinValue, MaxValue);
            value = MinValue;
         }
         else if(value > MaxValue)
         {
            outOfRange(this, outOfRangeOperation, value, MinValue, MaxValue);
            value = MaxValue;
         }

         return value;
      }
   }
}
