/*
 * Holds the keys a BLE peripheral shares when bonding, and serializes them with both protobuf-net
 * and Newtonsoft JSON. The public constructor stores the key material. Unless the caller states
 * the pairing type, it also infers IsLESecureConnection from the diversifier and the random value.
 * Equals and GetHashCode compare the byte collections element by element, so two instances built
 * from separate arrays with the same contents are equal and hash alike.
 */
namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    /// <summary>
    /// The ProtoMember numbers identify each field in the protobuf payload. Under OptIn, only
    /// members marked JsonProperty are written to JSON. Renumbering or unmarking a property changes
    /// how bond data that is already stored reads back.
    /// </summary>
    [ProtoBuf.ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class BleDeviceBondKeys : IBleDeviceBondKeys, IEquatable<IBleDeviceBondKeys>
    {
        /// <summary>Peripheral's connection signature resolving key.</summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(1)]
        public IReadOnlyCollection<byte> ConnectionSignatureResolvingKey { get; private init; }

        /// <summary>Peripheral's long term key (LTK), for encryption.</summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(2)]
        public IReadOnlyCollection<byte> LongTermKey { get; private init; }

        /// <summary>Peripheral's encrypted diversifier for the LTK.</summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(3)]
        public ushort? EncryptedDiversifier { get; private init; }

        /// <summary>Peripheral's random value for the LTK.</summary>
        [JsonProperty]
        [ProtoBuf.ProtoMember(4)]
        public IReadOnlyCollection<byte> RandomValue { get; private init; }

        /// <summary>Is the connection thought to use LE Secure Connections, as opposed to LE Legacy Pairing?</summary>
        /// <remarks>
        /// The type of pairing determines some connection parameters, which the host needs to be aware of.
        /// </remarks>
        [JsonProperty]
        [ProtoBuf.ProtoMember(5)]
        public bool IsLESecureConnection { get; private init; }

        /// <summary>
        /// The four key values are stored before any check, so the inference below reads the
        /// properties rather than the parameters. Passing isKnownToBeLESecureConnection skips both
        /// the consistency check and the inference.
        /// </summary>
        public BleDeviceBondKeys(
            IReadOnlyCollection<byte> connectionSignatureResolvingKey,
            IReadOnlyCollection<byte> longTermKey,
            ushort? peripheralEncryptedDiversifier = null,
            IReadOnlyCollection<byte> peripheralRandomValue = null,
            bool? isKnownToBeLESecureConnection = null)
        {
            LongTermKey = longTermKey;
            ConnectionSignatureResolvingKey = connectionSignatureResolvingKey;
            EncryptedDiversifier = peripheralEncryptedDiversifier;
            RandomValue = peripheralRandomValue;

            if (isKnownToBeLESecureConnection == null)
            {
                // Only when an LTK is present must the diversifier and random value be both null
                // or both set. For example, LTK set, diversifier 0x1234 and random value null
                // throws. With no LTK, any combination passes.
                if(LongTermKey != null && (EncryptedDiversifier == null) != (RandomValue == null))
                    throw new ArgumentException("The encrypted diversifier and random value must both be null (LE Secure Connections was used) or non-null (LE Legacy Pairing was used)", nameof(peripheralEncryptedDiversifier));

                // A null or zero diversifier counts as compatible with Secure Connections.
                var isAnyEdiv = EncryptedDiversifier == null || EncryptedDiversifier == 0;
                var isProbablyLESecureConn = RandomValue == null;
                // A random value also counts as Secure Connections when its first eight bytes are
                // zero, or all of its bytes if it is shorter. An empty collection equals an empty
                // sequence, so it counts too.
                if (RandomValue != null)
                {
                    int numberOfBytes = Math.Min(RandomValue.Count, 8);
                    if (RandomValue.Take(numberOfBytes).SequenceEqual(Enumerable.Repeat(0, numberOfBytes).Select(x => (byte)x)))
                        isProbablyLESecureConn = true;
                }

                // Both tests must hold. Diversifier 0 with eight zero random bytes gives true.
                // Diversifier 0x1234 with the same bytes gives false. Non-zero random bytes give
                // false whatever the diversifier.
                IsLESecureConnection = isProbablyLESecureConn && isAnyEdiv;
            }
            else
            {
                IsLESecureConnection= isKnownToBeLESecureConnection.Value;
            }
        }

        // Protobuf-net needs a constructor
        [Obsolete("For protobuf-net deserialization purposes only.")]
        private BleDeviceBondKeys()
        { }

        public override bool Equals(object obj)
        {
            return Equals(obj as IBleDeviceBondKeys);
        }

        /// <summary>
        /// Byte collections are compared in order with SequenceEqual, and a null collection matches
        /// only another null. Any IBleDeviceBondKeys implementation can compare equal, not just
        /// this class.
        /// </summary>
        public virtual bool Equals(IBleDeviceBondKeys other)
        {
            return ReferenceEquals(this, other) || (other is not null
                && (this.ConnectionSignatureResolvingKey is null ? other.ConnectionSignatureResolvingKey is null : this.ConnectionSignatureResolvingKey.SequenceEqual(other.ConnectionSignatureResolvingKey))
                && (this.LongTermKey is null ? other.LongTermKey is null : this.LongTermKey.SequenceEqual(other.LongTermKey))
                && this.EncryptedDiversifier == other.EncryptedDiversifier
                && (this.RandomValue is null ? other.RandomValue is null : this.RandomValue.SequenceEqual(other.RandomValue))
                && this.IsLESecureConnection == other.IsLESecureConnection);
        }

        public override int GetHashCode()
        {
            // Bytes are added in order, matching the ordered comparison in Equals, so equal
            // instances give equal hashes. A null collection adds nothing.
            var hash = new HashCode();
            if (this.ConnectionSignatureResolvingKey is not null)
                foreach (var x in this.ConnectionSignatureResolvingKey)
                    hash.Add(x);
            if (this.LongTermKey is not null)
                foreach (var x in this.LongTermKey)
                    hash.Add(x);
            hash.Add(this.EncryptedDiversifier);
            if (this.RandomValue is not null)
                foreach (var x in this.RandomValue)
                    hash.Add(x);
            hash.Add(this.IsLESecureConnection);
            return hash.ToHashCode();
        }
    }
}
