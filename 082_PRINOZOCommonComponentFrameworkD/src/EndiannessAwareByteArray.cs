using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using MathNet.Numerics;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    /// A collection of bytes, along with a specified word length and endianness.
    /// Please use ReSharper to optimize usings when adding imports.
    /// </summary>
    public class EndiannessAwareByteArray : IReadOnlyList<byte>, IEquatable<EndiannessAwareByteArray> {
        /// <summary>
        /// Holds a private copy of the caller's bytes, so later changes to the source do not show
        /// here.
        /// </summary>
        private readonly IReadOnlyList<byte> _buffer;
        public readonly int? WordSize;
        public readonly Endianness ArrayEndianness;

        public EndiannessAwareByteArray(IEnumerable<byte> buffer, int? wordSize, Endianness endianness = Endianness.None) {

            // Static wordsize must be supplied if the endianness is not user input
            if (!wordSize.HasValue && endianness != Endianness.TargetPlatform) {
                throw new ArgumentException("Word size must be specified if endianness is not TargetPlatform.");
            }

            // All wordsize types must be valid
            if (wordSize.HasValue && wordSize.Value <= 0) {
                throw new ArgumentOutOfRangeException(
                    string.Format(CultureInfo.InvariantCulture, "Word size {0} is invalid.", wordSize));
            }

            _buffer = buffer.ThrowIfNull(nameof(buffer)).ToArray();
            WordSize = wordSize;
            ArrayEndianness = endianness;

            // The buffer must be word aligned (e.g. we're an array of words)
            if (wordSize.HasValue && _buffer.Count % wordSize.Value != 0) {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                        "Buffer size {0} is not word aligned with word size {1}", _buffer.Count, wordSize));
            }
        }

        /// <summary>
        /// Skips all validation and copying; callers must pass an aligned buffer they no longer
        /// write to.
        /// </summary>
        private EndiannessAwareByteArray(Endianness endianness, IReadOnlyList<byte> internalBuffer, int wordSize) {
            _buffer = internalBuffer;
            WordSize = wordSize;
            ArrayEndianness = endianness;
        }

        public Endianness EffectiveEndianness => ArrayEndianness.EffectiveEndianness();

        /// <summary>
        /// An array without a word size counts as a single word.
        /// </summary>
        public int LengthInWords => WordSize.HasValue ? Count / WordSize.GetValueOrDefault() : 1;

        /// <summary>
        /// Converts a byte array instance from the original arrangement, to a target arrangement.
        /// An unspecified target arrangement is resolved to the host's endianness.
        /// </summary>
        public EndiannessAwareByteArray ConvertTo(Endianness targetEndianness) {

            // This type of conversion is illegal because a TargetPlatform type will be mutable.
            if (ArrayEndianness == Endianness.TargetPlatform ||
                targetEndianness == Endianness.TargetPlatform) {
                throw new InvalidOperationException(
                    "Unable to convert endianness from or to TargetPlatform. TargetPlatform endianness may vary.");
            }

            // If we provide an endian name that is badly named, we'll fix our pants for the user.
            Endianness currentEffectiveEndianness = EffectiveEndianness;
            // None resolves to the host's order, so it is compared as a concrete endianness.
            if (targetEndianness == Endianness.None) {
                targetEndianness = targetEndianness.EffectiveEndianness();
            }

            // Return same instance if the endian state did not change.
            if (currentEffectiveEndianness == targetEndianness) {
                // No copy is made when nothing changes, so callers may get the same instance back.
                return this;
            }

            return ReverseEndianness();
        }

        /// <summary>
        /// A more explicit reversal of endianness for specified words.
        /// </summary>
        public EndiannessAwareByteArray ReverseEndianness() {
            // EffectiveEndianness maps TargetPlatform to itself, so this blocks TargetPlatform
            // arrays. Such arrays may also lack a word size, which the next line needs.
            if (EffectiveEndianness == Endianness.TargetPlatform) {
                throw new InvalidOperationException(
                    $"Unable to convert endianness from or to {nameof(Endianness.TargetPlatform)}. {nameof(Endianness.TargetPlatform)} endianness may vary.");
            }

            return new EndiannessAwareByteArray(
                ArrayEndianness.ReverseEndianness(), 
                ReverseEndianness(_buffer, WordSize!.Value), 
                WordSize.Value);
        }

        public static byte[] ReverseEndianness(IReadOnlyList<byte> input, int wordSize) {
            wordSize.ThrowIfLessThan(nameof(wordSize), 1);
            if (input.Count % wordSize != 0) {
                throw new System.DataMisalignedException(
                    $"Buffer size {input.Count} is not word aligned with word size {wordSize}");
            }

            // Copy the value in the buffer, word by word
            var returnValue = new byte[input.Count];
            for (var ix = 0; ix < returnValue.Length; ix += wordSize) {
                for (var jx = 0; jx < wordSize; jx++) {
                    // Each word is mirrored in place, e.g. with a word size of 2, bytes 01 02 03
                    // 04 become 02 01 04 03.
                    returnValue[ix + jx] = input[ix + wordSize - jx - 1];
                }
            }

            return returnValue;
        }

        #region Array Functions
        public int Count => _buffer.Count;

        public IEnumerator<byte> GetEnumerator() => _buffer.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _buffer.GetEnumerator();

        public byte this[int index] => _buffer[index];
        #endregion Array Functions

        #region Equality
        public bool Equals(EndiannessAwareByteArray? other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // The byte array must have the same buffer, the same word size, and be in the same endian format.
            return
                _buffer.Compare(other._buffer) == 0 &&
                WordSize == other.WordSize &&
                ArrayEndianness == other.ArrayEndianness;
        }

        public override bool Equals(object? obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // An exact type check, so a derived instance never equals a base one.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((EndiannessAwareByteArray)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // ReSharper disable once NonReadonlyMemberInGetHashCode
                return (((_buffer != null ? EnumerableExtensions.GetHashCode(_buffer) : 0) * 397) ^ WordSize.GetHashCode()) * 397 ^ (int)ArrayEndianness;
            }
        }
        #endregion Equality
    }
}
