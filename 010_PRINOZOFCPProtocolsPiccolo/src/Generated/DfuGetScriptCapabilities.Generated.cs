namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Capability codes a device can report for script operations. The numbers differ from the
    /// opcodes in DfuGetScriptOpcodes, so the two must never be converted by cast.
    /// </summary>
    public enum DfuGetScriptCapabilities
    {
        ScriptEndV1 = 0x00,
        ScriptRestoreFileV1 = 0x01,
        ScriptSaveParameterV1 = 0x03,
        ScriptSaveParameterArrayV1 = 0x04,
        ScriptUpdateParameterV1 = 0x05,
        ScriptUpdateParameterArrayV1 = 0x06,
        ScriptRestoreGroupV1 = 0x07,
        ScriptStoreParameterArrayV1 = 0x08,
        ScriptRestoreContextsV1 = 0x09,
        ScriptRestoreGroupsV1 = 0x0A,
        ScriptRestoreParametersV1 = 0x0B,
        ScriptStoreParametersV1 = 0x0C,
        ScriptStoreCompressedParametersV1 = 0x0D,
        ScriptStoreCompressedParametersV1a = 0x0E,
        ScriptRestoreParametersV1a = 0x0F,
        ScriptRestoreContextsV2 = 0x10,

        // Capabilities of another generation that the DFU parameter scripts (022) name: the capability of the generated
        // opcode their script element writes (a save's capability is its restore half, as ScriptRestoreFileV1 for the
        // file save; an update's its store half); the one no opcode gives has a value of its own.
        SaveFileById = ScriptRestoreFileV1,
        SaveParameterToAfs = ScriptSaveParameterV1,
        SaveParameterInContextById = ScriptSaveParameterV1,
        SaveParameterArrayByIdToAfs = ScriptSaveParameterArrayV1,
        SaveParameterArrayInContextById = ScriptSaveParameterArrayV1,
        SaveArrayUnencoded = ScriptSaveParameterArrayV1,
        SaveParameterListToAfs = ScriptRestoreParametersV1,
        SaveParameters = ScriptRestoreParametersV1,
        SaveGroupByIdToAfs = ScriptRestoreGroupV1,
        SaveGroupListToAfsByContextId = ScriptRestoreGroupsV1,
        SaveContextToAfsByTargetIndex = ScriptRestoreContextsV1,
        SaveContextListToAfsByTargetIndices = ScriptRestoreContextsV2,
        UpdateDevicePropertyValue = ScriptUpdateParameterV1,
        UpdateDevicePropertyWithElementIndex = ScriptUpdateParameterArrayV1,
        SetNextAfsBitstreamLpiScript = ScriptStoreParametersV1,
        SetNextAfsBitstreamLz4LpiScript = ScriptStoreCompressedParametersV1,
        CompressedWriteLpiContext = ScriptStoreCompressedParametersV1,
        UpdateParameterArrayByIdWithOrValue = 0x11,
    }
}
