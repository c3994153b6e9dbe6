/*
 * File-system open modes, mount partitions and return codes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum AfsOpenModesV1 : int
    {
        None = 0x0,
        Read = 0x1,
        Write = 0x2,
        Inactive = 0x4,
        /// <summary>
        /// ReadInactive equals Read | Inactive (0x1 | 0x4 = 0x5), but without [Flags], ToString on
        /// an unlisted combination prints the bare number.
        /// </summary>
        ReadInactive = 0x5,
        WriteInactive = 0x6,
    }

    public enum AfsMountPartitionsV1 : int
    {
        Inactive = 0x3,
    }

    public enum AfsReturnCodes : int
    {
        Success = 0x0,
        UnsupportedPartition = 0x5,
        PartitionNotFound = 0x6,
        NotFactoryMode = 0x7,
    }
}
