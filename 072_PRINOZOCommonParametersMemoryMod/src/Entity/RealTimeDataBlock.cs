using PRINOZO.Common.ComponentFramework.Utils;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// The data needed to create a real time data block description via script
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    [ProtoContract]
    [YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
    public record RealTimeDataBlock : IDeepCloneable<RealTimeDataBlock>
    {
        /// <summary>
        /// Empy Constructor
        /// </summary>
        public RealTimeDataBlock()
        {

        }

        /// <summary>Initializes a new instance of the <see cref="RealTimeDataBlock"/> class.</summary>
        /// <param name="realTimeDataFirmwareMetadata">The various metadata needed to construct the real time data block</param>
        public RealTimeDataBlock(FirmwareMetadata realTimeDataFirmwareMetadata)
        {
            this.RealTimeDataFirmwareMetadata = realTimeDataFirmwareMetadata;
        }

        /// <summary>The data needed to create a real time data block</summary>
        [ProtoMember(1)]
        [Newtonsoft.Json.JsonProperty]
        public FirmwareMetadata RealTimeDataFirmwareMetadata { get; set; } = default!;

        /// <summary>
        /// Compares the metadata of two real time data blocks
        /// </summary>
        /// <param name="other">The block to compare with</param>
        public virtual bool Equals(RealTimeDataBlock? other)
        {
            // Equality depends only on the metadata, compared with its own == operator.
            // GetHashCode must hash the same field to stay consistent.
            return ReferenceEquals(this, other) || (other is not null && RealTimeDataFirmwareMetadata == other.RealTimeDataFirmwareMetadata);
        }

        /// <summary>
        /// Hash code based on the metadata
        /// </summary>
        public override int GetHashCode()
        {
            // A null metadata hashes to 0.
            return RealTimeDataFirmwareMetadata?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Deep clone all the pieces of the real time data block
        /// </summary>
        public RealTimeDataBlock DeepClone()
        {
            // The with expression runs the copy constructor, which shares the metadata reference.
            // The reference is then replaced with a deep clone, so the copy owns its own metadata.
            return this with
            {
                RealTimeDataFirmwareMetadata = RealTimeDataFirmwareMetadata?.DeepClone(),
            };
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        protected RealTimeDataBlock(RealTimeDataBlock original)
        {
            // This copies the reference only; DeepClone depends on overwriting it afterwards.
            RealTimeDataFirmwareMetadata = original.RealTimeDataFirmwareMetadata;
        }
    }
}
