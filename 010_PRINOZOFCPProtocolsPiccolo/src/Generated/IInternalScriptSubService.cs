/*
 * Groups the script commands into one internal interface, with one read-only property per
 * versioned command. The twenty-eight properties span ending a script, saving and restoring files,
 * contexts, groups and parameters, and storing or updating parameters in plain or compressed form.
 * Unlike the Lpi, Mm, Ric and Sys commands, none of these command interfaces extends
 * IIsSupportedCommand, and each of their async methods returns a plain Task.
 */
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalScriptSubService
    {
        IInternalScriptEndV1Command InternalEndV1 { get; }
        /// <summary>
        /// Where both V1 and V2 exist, as for restoring and saving contexts, the two differ only in
        /// the width of the context indices: bytes in V1 and 16-bit values in V2.
        /// </summary>
        IInternalScriptRestoreContextsV1Command InternalRestoreContextsV1 { get; }
        IInternalScriptRestoreContextsV2Command InternalRestoreContextsV2 { get; }
        IInternalScriptRestoreFileV1Command InternalRestoreFileV1 { get; }
        IInternalScriptRestoreGroupsV1Command InternalRestoreGroupsV1 { get; }
        IInternalScriptRestoreGroupV1Command InternalRestoreGroupV1 { get; }
        IInternalScriptRestoreParametersV1Command InternalRestoreParametersV1 { get; }
        /// <summary>
        /// Each V1a form sits beside its V1 form with an identical signature, so the property
        /// chosen is the only thing that selects the version.
        /// </summary>
        IInternalScriptRestoreParametersV1aCommand InternalRestoreParametersV1a { get; }
        IInternalScriptSaveContextsV1Command InternalSaveContextsV1 { get; }
        IInternalScriptSaveContextsV2Command InternalSaveContextsV2 { get; }
        IInternalScriptSaveContextV1Command InternalSaveContextV1 { get; }
        IInternalScriptSaveFileV1Command InternalSaveFileV1 { get; }
        IInternalScriptSaveGroupsV1Command InternalSaveGroupsV1 { get; }
        IInternalScriptSaveGroupV1Command InternalSaveGroupV1 { get; }
        IInternalScriptSaveParameterArrayV1Command InternalSaveParameterArrayV1 { get; }
        IInternalScriptSaveParametersV1Command InternalSaveParametersV1 { get; }
        IInternalScriptSaveParametersV1aCommand InternalSaveParametersV1a { get; }
        IInternalScriptSaveParameterV1Command InternalSaveParameterV1 { get; }
        IInternalScriptStoreCompressedParametersV1Command InternalStoreCompressedParametersV1 { get; }
        IInternalScriptStoreCompressedParametersV1aCommand InternalStoreCompressedParametersV1a { get; }
        IInternalScriptStoreParameterArrayV1Command InternalStoreParameterArrayV1 { get; }
        IInternalScriptStoreParametersV1Command InternalStoreParametersV1 { get; }
        IInternalScriptStoreParameterV1Command InternalStoreParameterV1 { get; }
        IInternalScriptUpdateCompressedParametersV1Command InternalUpdateCompressedParametersV1 { get; }
        IInternalScriptUpdateCompressedParametersV1aCommand InternalUpdateCompressedParametersV1a { get; }
        IInternalScriptUpdateParameterArrayV1Command InternalUpdateParameterArrayV1 { get; }
        IInternalScriptUpdateParametersV1Command InternalUpdateParametersV1 { get; }
        IInternalScriptUpdateParameterV1Command InternalUpdateParameterV1 { get; }
    }
}
