/*
 * Wraps a 16-byte identity resolving key so that it behaves like a value: equality and the hash
 * code are computed from the bytes, and enumerating the object yields the bytes. The public
 * constructor and FromBytes enforce the 16-byte length. The two private constructors exist only
 * for protobuf-net and Newtonsoft.Json, both of which read and write the single KeyValue member.
 * IgnoreListHandling keeps protobuf-net from treating the class as a byte list just because it
 * implements IEnumerable<byte>, so the class is serialized as a contract with field 1 instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Contains the IRK bytes.
    /// It's wrapped in a collection class with value-type semantics.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract(IgnoreListHandling = true)]
    public class IdentityResolvingKeyCollection : IIdentityResolvingKeyCollection
    {
        /// <summary>
        /// Indicates the number of bytes the IRK is.
        /// </summary>
        public const int IdentityResolvingKeyLengthInBytes = 16;

        private static IdentityResolvingKeyCollection? _allZeroIrk;

        /// <summary>
        /// An IRK collection that contains sixteen zero bytes.
        /// </summary>
        public static IdentityResolvingKeyCollection AllZeroIrk => ThreadSafe.LazyInit(ref _allZeroIrk, () => new IdentityResolvingKeyCollection(Enumerable.Repeat<byte>(0, IdentityResolvingKeyLengthInBytes)));

        /// <summary>
        /// KeyValue is the only state, and Count, enumeration, equality, hashing and ToString all
        /// read it. It is private, so the serializers find it through these attributes.
        /// </summary>
        [JsonProperty, ProtoMember(1)]
        private byte[] KeyValue { get; }

        /// <summary>
        /// Length of the identity resolving key (16 bytes)
        /// </summary>
        public int Count => this.KeyValue.Length;

        /// <summary>
        /// Container class for identity resolve key.
        /// </summary>
        /// <param name="identityResolvingKey">Identity resolving key</param>
        public IdentityResolvingKeyCollection(IEnumerable<byte> identityResolvingKey)
        {
            identityResolvingKey.ThrowIfNull(nameof(identityResolvingKey));
            // Count() walks the sequence, and walks it again when building the message. For
            // example, a 15-byte input throws ArgumentOutOfRangeException reporting that 15 bytes
            // were received.
            if (identityResolvingKey.Count() != IdentityResolvingKeyLengthInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(identityResolvingKey), $"An IRK must be {IdentityResolvingKeyLengthInBytes} bytes long, received {identityResolvingKey.Count()} bytes.");
            }

            this.KeyValue = identityResolvingKey.AsArray(IdentityResolvingKeyLengthInBytes);
        }

        /// <summary>
        /// Serialization constructor, please do not use.
        /// </summary>
        [Obsolete("For protobuf-net deserialization purposes only.")]
        private IdentityResolvingKeyCollection()
        {
        }

        /// <summary>
        /// For unit/integration tests deserialization
        /// </summary>
        [Obsolete("For Newtonsoft.Json deserialization purposes only.")]
        [JsonConstructor]
        private IdentityResolvingKeyCollection(byte[] keyValue)
        {
            // Takes the deserialized array as given, without the null or length check that the
            // public constructor applies.
            this.KeyValue = keyValue;
        }



        /// <summary>
        /// Creates an IRK from the provided bytes.
        /// </summary>
        public static IIdentityResolvingKeyCollection FromBytes(IEnumerable<byte> exactlySixteenBytes)
        {
            exactlySixteenBytes.ThrowIfNull(nameof(exactlySixteenBytes));
            return new IdentityResolvingKeyCollection(exactlySixteenBytes);
        }

        /// <inheritdoc />
        public IEnumerator<byte> GetEnumerator()
        {
            // The cast is needed because an array's own GetEnumerator is non-generic.
            return ((IEnumerable<byte>)this.KeyValue).GetEnumerator();
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.KeyValue.GetEnumerator();
        }

        /// <inheritdoc />
        public int CompareTo(IIdentityResolvingKeyCollection? other)
        {
            return this.KeyValue.Compare(other);
        }

        /// <inheritdoc />
        [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity")]
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public override bool Equals(object? obj)
        {
            // Any IIdentityResolvingKeyCollection with the same bytes counts as equal, whatever
            // its concrete type.
            return obj is IIdentityResolvingKeyCollection other && this.Equals(other);
        }

        /// <inheritdoc />
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Defaults to above")]
        public bool Equals(IIdentityResolvingKeyCollection? other)
        {
            // Enumerates other and compares it byte by byte with KeyValue. A null other gives
            // false through the null-coalescing fallback.
            return ReferenceEquals(this, other) || (other?.SequenceEqual(this.KeyValue) ?? false);
        }

        /// <inheritdoc />
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Defaults to above")]
        public override int GetHashCode()
        {
            unchecked
            {
                // Each byte is folded in as hash = hash + ((hash * multiplier) ^ byte), since *
                // binds tighter than ^. The unchecked block lets the products wrap instead of
                // throwing. Equal byte sequences always produce equal hashes, which keeps this
                // consistent with Equals.
                var hash = 668265263;

                foreach (var num in this.KeyValue)
                {
                    hash += hash * 374761393 ^ num;
                }

                return hash;
            }
        }

        /// <inheritdoc />
        public override string? ToString()
        {
            // The null-conditional returns null instead of throwing when KeyValue is unset.
            return this.KeyValue?.ToHexString(" ");
        }
    }
}
