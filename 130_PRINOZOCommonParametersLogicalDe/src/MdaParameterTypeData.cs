namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Sizes of the manufacturer data area record.
    /// </summary>
    internal static class MdaParameterTypeData
    {
        /// <summary>The bits of the bytes the logical interface reserves for the record.</summary>
        public const int MaximumMdaRecordBitCount = FirmwareDefinitionState.ByteCountReservedForMda * 8;
    }
}
