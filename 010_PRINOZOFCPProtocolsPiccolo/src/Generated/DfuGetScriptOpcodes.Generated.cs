namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Script opcodes as sent on the wire, one byte each. The values are sparse, so a cast from an
    /// unknown byte gives an unnamed member and must be checked with Enum.IsDefined.
    /// </summary>
    public enum DfuGetScriptOpcodes : byte
    {
        ScriptEndV1 = 0x00,
        ScriptSaveContextV1 = 0x02,
        ScriptUpdateParametersV1 = 0x44,
        ScriptUpdateCompressedParametersV1 = 0x46,
        ScriptUpdateParameterV1 = 0x50,
        ScriptSaveParameterV1 = 0x51,
        ScriptUpdateParameterArrayV1 = 0x52,
        ScriptSaveParameterArrayV1 = 0x53,
        ScriptSaveGroupV1 = 0x61,
        ScriptSaveContextsV1 = 0x64,
        ScriptSaveGroupsV1 = 0x65,
        ScriptSaveParametersV1 = 0x66,
        ScriptSaveContextsV2 = 0x67,
        ScriptRestoreFileV1 = 0x82,
        ScriptStoreParametersV1 = 0xC4,
        ScriptStoreCompressedParametersV1 = 0xC6,
        ScriptStoreParameterV1 = 0xD0,
        ScriptStoreParameterArrayV1 = 0xD2,
        ScriptRestoreGroupV1 = 0xE1,
        ScriptRestoreContextsV1 = 0xE4,
        ScriptRestoreGroupsV1 = 0xE5,
        ScriptRestoreParametersV1 = 0xE6,
        ScriptRestoreContextsV2 = 0xE7,

        // Opcodes of another generation that the DFU parameter scripts (022) name. Where the name gives the meaning they
        // are the generated opcodes the script elements write (the file save as SaveFileByIdScriptElement's, the context
        // saves by target index V1 with one-byte and V2 with two-byte indices).
        Afs_SaveFileById = ScriptSaveContextV1,
        DfuGetScriptOpcodeSaveFileById = ScriptSaveContextV1,
        SaveParameterInContextById = ScriptSaveParameterV1,
        SaveParameterArrayInContextById = ScriptSaveParameterArrayV1,
        CompressedWriteLpiContext = ScriptUpdateCompressedParametersV1,
        SaveVectorsWithOpID = ScriptSaveContextsV1,
        SaveVectorsWithOpIDv2 = ScriptSaveContextsV2,
        Context_SaveByTargetIndexEx = ScriptSaveContextsV1,
        CreateCheckPointToResumeSourceContextByIds = ScriptSaveContextsV2,
        UserConfigurationBlockCrc = 0xE8,
        MemorySet32Bit = 0xE9,
        RestartCalculationsAndAudio = 0xEA,
        Nop = 0xEB,
        GetParameterValueAddressAndSize = 0xEC,
        WriteParameterValuesWithShifts = 0xED,
        WriteParameterValues = 0xEE,
        StartImage = 0xEF,
        ToneGlideMultiChannel = 0xF0,
        ToneSteadyStateMultiChannel = 0xF1,
    }
}
