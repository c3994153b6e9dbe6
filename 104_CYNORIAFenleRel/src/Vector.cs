/*
 * Defines the base for typed vectors, which keeps its elements in the public Value array and reads
 * and writes them through an int indexer. It provides filling, range copy, an overlap-safe move, a
 * sliding-buffer update, rotation, resizing and swapping, while subclasses supply the text form,
 * accumulation and cloning. ReverseOrder and Resize replace Value with a new array, so an array
 * taken earlier through the implicit TValue[] conversion no longer tracks the vector after those
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CYNORIA.FenleRel
{
    public abstract class Vector<TValue> : IVector<TValue>, IEnumerable<TValue>, ICloneable where TValue : new()
    {
        public TValue[] Value { get; protected set; }

        public abstract string Text { get; }

        public abstract void Accumulate(int numberOfElements, int firstElementDestination, int firstElementSource,
            Vector<TValue> source);

        public abstract Vector<TValue> Clone();

        /// <summary>
        /// Stores the given array by reference, without copying it.
        /// </summary>
        protected Vector(TValue[] array)
        {
            if (array == null)
                throw new ArgumentNullException(nameof(array));
            Value = array;
        }

        public int Length => Value.Length;

        public TValue this[int index]
        {
            get => Value[index];
            set => Value[index] = value;
        }

        public void Set(TValue value)
        {
            for (var index = 0; index < Length; index++) this[index] = value;
        }

        public void Copy(int numberOfElements, int firstElementDestination, int firstElementSource,
            Vector<TValue> source)
        {
            // A zero count returns before any offset check, so even out-of-range offsets are
            // accepted then.
            if (numberOfElements == 0) return;
            if (firstElementDestination >= Length)
                throw new ArgumentOutOfRangeException(nameof(firstElementDestination));
            if (firstElementSource >= source.Length)
                throw new ArgumentOutOfRangeException(nameof(firstElementSource));
            // Each range must fit inside its own vector's length. For example, Length 8, count 3,
            // offsets 5 and 2 fits, since 3 + 5 = 8.
            if (numberOfElements + firstElementDestination > Length ||
                numberOfElements + firstElementSource > source.Length)
                throw new ArgumentOutOfRangeException(nameof(numberOfElements));
            for (uint index = 0; index < numberOfElements; index++)
                this[(int) (index + firstElementDestination)] = source[(int) (index + firstElementSource)];
        }

        /// <summary>
        /// Moves a range within this vector. The copy runs in a direction chosen so overlapping
        /// ranges are read before they are overwritten.
        /// </summary>
        public void Move(int numberOfElements, int firstElementDestination, int firstElementSource)
        {
            // With destination below source, copying forward is safe: moving 3 elements from 2 to
            // 0 reads index 2 before writing it.
            if (firstElementDestination < firstElementSource)
            {
                for (var index = 0; index < numberOfElements; index++)
                    this[index + firstElementDestination] = this[index + firstElementSource];
            }
            else
            {
                // With destination at or above source, copying goes backward, so moving 3 elements
                // from 0 to 2 writes index 4 first and reads index 2 before it is overwritten.
                for (var index = numberOfElements - 1; index >= 0; index--)
                    this[index + firstElementDestination] = this[index + firstElementSource];
            }
        }

        public void CopyFrom(Vector<TValue> vector)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));
            if (vector.Length != Length)
                throw new ArgumentOutOfRangeException(nameof(vector), "vector must be the same length as this one.");

            // Only this[0] is tested, and only when the vector has elements. If it implements
            // ICloneable, every element of the source is cloned; otherwise elements are assigned
            // directly.
            if (Length > 0 && this[0] is ICloneable)
                for (var index = 0; index < Length; index++)
                    this[index] = (TValue) ((ICloneable) vector[index]).Clone();
            else
                for (var index = 0; index < Length; index++) this[index] = vector[index];
        }

        /// <summary>
        /// Keeps the newest samples in a fixed-length buffer. For Length 8 and a block of 3,
        /// elements 3..7 move to 0..4, and the first 3 input elements fill 5..7.
        /// </summary>
        public void UpdateBuffer(int blockLength, Vector<TValue> inputBlock)
        {
            var bufferLength = Length;
            if (blockLength < bufferLength)
            {
                // shift buffered samples left
                Move(bufferLength - blockLength, 0, blockLength);
                Copy(blockLength, bufferLength - blockLength, 0, inputBlock);
            }
            else
            {
                // When the block is at least as long as the buffer, only its last Length elements
                // are kept: for Length 4 and a block of 6, input 2..5 fills the buffer.
                Copy(bufferLength, 0, blockLength - bufferLength, inputBlock);
            }
        }

        public void ReverseOrder()
        {
            Value = Value.Reverse().ToArray();
        }

        /// <summary>
        /// A positive shift rotates right and a negative shift rotates left. Both are turned into a
        /// left rotation by the computed amount.
        /// </summary>
        public void CircularShift(int shift)
        {
            if (shift == 0) return;
            if (shift > 0)
                shift = Length - (shift % Length);
            else
                shift = ((-shift) % Length);

            if (shift == 0) return;

            var buffer = new TValue[shift];

            for (var index = 0; index < shift; index++)
                buffer[index] = this[index];

            for (var index = 0; index < (Length - shift); index++)
                this[index] = this[index + shift];

            for (var index = 0; index < shift; index++)
                this[Length - shift + index] = buffer[index];
        }

        /// <summary>
        /// Keeps the first min(size, Length) elements and fills the rest with new TValue(), so
        /// growing [1,2] to 4 gives [1,2,0,0] for numeric types.
        /// </summary>
        public void Resize(int size)
        {
            var newValue = new TValue[size];
            var minSize = Math.Min(size, Length);
            for (var index = 0; index < size; index++)
                newValue[index] = index < minSize ? this[index] : new TValue();
            Value = newValue;
        }

        /// <summary>
        /// Returns the backing array itself, so writes to it change the vector.
        /// </summary>
        public static implicit operator TValue[](Vector<TValue> vector)
        {
            return vector.Value;
        }

        protected static TValue[] Allocate(int length)
        {
            return new TValue[length];
        }

        /// <summary>
        /// Swaps elements across two vectors, or within one vector when both arguments are the same
        /// instance.
        /// </summary>
        public static void Swap<TVector>(TVector vector1, int index1, TVector vector2, int index2)
            where TVector : class, IVector<TValue>
        {
            var temp = vector1[index1];
            vector1[index1] = vector2[index2];
            vector2[index2] = temp;
        }

        public void Swap(int index1, int index2)
        {
            var temp = Value[index1];
            Value[index1] = this[index2];
            Value[index2] = temp;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            // Enumerates a List copy of the array, so element writes made during enumeration do
            // not show up in it.
            return Value.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
