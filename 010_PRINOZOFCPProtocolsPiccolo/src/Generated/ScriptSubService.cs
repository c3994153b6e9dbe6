namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Logging;
    using System;
    using static PRINOZO.Common.Extensions.System.ThreadSafe;
    
    /// <summary>
    /// Hands out one shared command object per script command, each created the first time its
    /// property is read and returned unchanged on every later read. The instance serves both the
    /// public and the internal script interfaces, so a caller of either sees the same command
    /// objects.
    /// </summary>
    internal class ScriptSubService : IScriptSubService, IInternalScriptSubService
    {
        /// <summary>
        /// Kept but never read in this class: every command is built whatever the version, so
        /// choosing between V1, V1a and V2 variants is left to the caller.
        /// </summary>
        private readonly Version _protocolVersion;

        /// <summary>
        /// Every command built here gets this same processor and logger, so all of them send
        /// through one processor and log to one category.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        /// <summary>
        /// Each cache field starts null and is filled by LazyInit on first access. Only the getter
        /// should set it: assigning one directly would replace the instance that earlier callers
        /// already hold.
        /// </summary>
        private IInternalScriptEndV1Command _internalEndV1Command;
        private IInternalScriptRestoreContextsV1Command _internalRestoreContextsV1Command;
        /// <summary>
        /// V1 and V2 of a command are cached in separate fields and built as separate objects.
        /// Asking for one never creates or touches the other.
        /// </summary>
        private IInternalScriptRestoreContextsV2Command _internalRestoreContextsV2Command;
        private IInternalScriptRestoreFileV1Command _internalRestoreFileV1Command;
        private IInternalScriptRestoreGroupsV1Command _internalRestoreGroupsV1Command;
        private IInternalScriptRestoreGroupV1Command _internalRestoreGroupV1Command;
        private IInternalScriptRestoreParametersV1Command _internalRestoreParametersV1Command;
        /// <summary>
        /// The V1a variants sit beside their V1 counterparts as independent commands with their own
        /// cache fields, not as wrappers around the V1 instance.
        /// </summary>
        private IInternalScriptRestoreParametersV1aCommand _internalRestoreParametersV1aCommand;
        private IInternalScriptSaveContextsV1Command _internalSaveContextsV1Command;
        private IInternalScriptSaveContextsV2Command _internalSaveContextsV2Command;
        private IInternalScriptSaveContextV1Command _internalSaveContextV1Command;
        private IInternalScriptSaveFileV1Command _internalSaveFileV1Command;
        private IInternalScriptSaveGroupsV1Command _internalSaveGroupsV1Command;
        private IInternalScriptSaveGroupV1Command _internalSaveGroupV1Command;
        private IInternalScriptSaveParameterArrayV1Command _internalSaveParameterArrayV1Command;
        private IInternalScriptSaveParametersV1Command _internalSaveParametersV1Command;
        private IInternalScriptSaveParametersV1aCommand _internalSaveParametersV1aCommand;
        private IInternalScriptSaveParameterV1Command _internalSaveParameterV1Command;
        /// <summary>
        /// Compressed and plain parameter commands are distinct objects even when the operation is
        /// the same, so callers must pick the variant matching the data they send.
        /// </summary>
        private IInternalScriptStoreCompressedParametersV1Command _internalStoreCompressedParametersV1Command;
        private IInternalScriptStoreCompressedParametersV1aCommand _internalStoreCompressedParametersV1aCommand;
        private IInternalScriptStoreParameterArrayV1Command _internalStoreParameterArrayV1Command;
        private IInternalScriptStoreParametersV1Command _internalStoreParametersV1Command;
        private IInternalScriptStoreParameterV1Command _internalStoreParameterV1Command;
        private IInternalScriptUpdateCompressedParametersV1Command _internalUpdateCompressedParametersV1Command;
        private IInternalScriptUpdateCompressedParametersV1aCommand _internalUpdateCompressedParametersV1aCommand;
        private IInternalScriptUpdateParameterArrayV1Command _internalUpdateParameterArrayV1Command;
        private IInternalScriptUpdateParametersV1Command _internalUpdateParametersV1Command;
        private IInternalScriptUpdateParameterV1Command _internalUpdateParameterV1Command;
        
        /// <summary>
        /// Nothing is checked here. A null processor or logger is not rejected now and only reaches
        /// each command when that command is first built.
        /// </summary>
        public ScriptSubService(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            // Stored as given, with no copy and no validation.
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _logger = logger;
        }
        
        /// <summary>
        /// Vanilla implementation of command END V1
        /// </summary>
        public IInternalScriptEndV1Command InternalEndV1 => LazyInit(ref _internalEndV1Command,() => new InternalScriptEndV1Command(_commandProcessor,_logger));
        
        /// <summary>
        /// Vanilla implementation of command RESTORE CONTEXTS V1
        /// </summary>
        public IInternalScriptRestoreContextsV1Command InternalRestoreContextsV1 => LazyInit(ref _internalRestoreContextsV1Command, () => new InternalScriptRestoreContextsV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command RESTORE CONTEXTS V2
        /// </summary>
        public IInternalScriptRestoreContextsV2Command InternalRestoreContextsV2 => LazyInit(ref _internalRestoreContextsV2Command, () => new InternalScriptRestoreContextsV2Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command RESTORE FILE V1
        /// </summary>
        public IInternalScriptRestoreFileV1Command InternalRestoreFileV1 => LazyInit(ref _internalRestoreFileV1Command, () => new InternalScriptRestoreFileV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command RESTORE GROUPS V1
        /// </summary>
        public IInternalScriptRestoreGroupsV1Command InternalRestoreGroupsV1 => LazyInit(ref _internalRestoreGroupsV1Command, () => new InternalScriptRestoreGroupsV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command RESTORE GROUP V1
        /// </summary>
        public IInternalScriptRestoreGroupV1Command InternalRestoreGroupV1 => LazyInit(ref _internalRestoreGroupV1Command, () => new InternalScriptRestoreGroupV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command RESTORE PARAMETERS V1
        /// </summary>
        public IInternalScriptRestoreParametersV1Command InternalRestoreParametersV1 => LazyInit(ref _internalRestoreParametersV1Command, () => new InternalScriptRestoreParametersV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command RESTORE PARAMETERS V1a
        /// </summary>
        public IInternalScriptRestoreParametersV1aCommand InternalRestoreParametersV1a => LazyInit(ref _internalRestoreParametersV1aCommand, () => new InternalScriptRestoreParametersV1aCommand(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE CONTEXTS V1
        /// </summary>
        public IInternalScriptSaveContextsV1Command InternalSaveContextsV1 => LazyInit(ref _internalSaveContextsV1Command, () => new InternalScriptSaveContextsV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE CONTEXTS V2
        /// </summary>
        public IInternalScriptSaveContextsV2Command InternalSaveContextsV2 => LazyInit(ref _internalSaveContextsV2Command, () => new InternalScriptSaveContextsV2Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE CONTEXT V1
        /// </summary>
        public IInternalScriptSaveContextV1Command InternalSaveContextV1 => LazyInit(ref _internalSaveContextV1Command, () => new InternalScriptSaveContextV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE FILE V1
        /// </summary>
        public IInternalScriptSaveFileV1Command InternalSaveFileV1 => LazyInit(ref _internalSaveFileV1Command, () => new InternalScriptSaveFileV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE GROUPS V1
        /// </summary>
        public IInternalScriptSaveGroupsV1Command InternalSaveGroupsV1 => LazyInit(ref _internalSaveGroupsV1Command, () => new InternalScriptSaveGroupsV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE GROUP V1
        /// </summary>
        public IInternalScriptSaveGroupV1Command InternalSaveGroupV1 => LazyInit(ref _internalSaveGroupV1Command, () => new InternalScriptSaveGroupV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE PARAMETER ARRAY V1
        /// </summary>
        public IInternalScriptSaveParameterArrayV1Command InternalSaveParameterArrayV1 => LazyInit(ref _internalSaveParameterArrayV1Command, () => new InternalScriptSaveParameterArrayV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE PARAMETERS V1
        /// </summary>
        public IInternalScriptSaveParametersV1Command InternalSaveParametersV1 => LazyInit(ref _internalSaveParametersV1Command, () => new InternalScriptSaveParametersV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE PARAMETERS V1a
        /// </summary>
        public IInternalScriptSaveParametersV1aCommand InternalSaveParametersV1a => LazyInit(ref _internalSaveParametersV1aCommand, () => new InternalScriptSaveParametersV1aCommand(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command SAVE PARAMETER V1
        /// </summary>
        public IInternalScriptSaveParameterV1Command InternalSaveParameterV1 => LazyInit(ref _internalSaveParameterV1Command, () => new InternalScriptSaveParameterV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command STORE COMPRESSED PARAMETERS V1
        /// </summary>
        public IInternalScriptStoreCompressedParametersV1Command InternalStoreCompressedParametersV1 => LazyInit(ref _internalStoreCompressedParametersV1Command, () => new InternalScriptStoreCompressedParametersV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command STORE COMPRESSED PARAMETERS V1a
        /// </summary>
        public IInternalScriptStoreCompressedParametersV1aCommand InternalStoreCompressedParametersV1a => LazyInit(ref _internalStoreCompressedParametersV1aCommand, () => new InternalScriptStoreCompressedParametersV1aCommand(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command STORE PARAMETER ARRAY V1
        /// </summary>
        public IInternalScriptStoreParameterArrayV1Command InternalStoreParameterArrayV1 => LazyInit(ref _internalStoreParameterArrayV1Command, () => new InternalScriptStoreParameterArrayV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command STORE PARAMETERS V1
        /// </summary>
        public IInternalScriptStoreParametersV1Command InternalStoreParametersV1 => LazyInit(ref _internalStoreParametersV1Command, () => new InternalScriptStoreParametersV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command STORE PARAMETER V1
        /// </summary>
        public IInternalScriptStoreParameterV1Command InternalStoreParameterV1 => LazyInit(ref _internalStoreParameterV1Command, () => new InternalScriptStoreParameterV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command UPDATE COMPRESSED PARAMETERS V1
        /// </summary>
        public IInternalScriptUpdateCompressedParametersV1Command InternalUpdateCompressedParametersV1 => LazyInit(ref _internalUpdateCompressedParametersV1Command, () => new InternalScriptUpdateCompressedParametersV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command UPDATE COMPRESSED PARAMETERS V1a
        /// </summary>
        public IInternalScriptUpdateCompressedParametersV1aCommand InternalUpdateCompressedParametersV1a => LazyInit(ref _internalUpdateCompressedParametersV1aCommand, () => new InternalScriptUpdateCompressedParametersV1aCommand(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command UPDATE PARAMETER ARRAY V1
        /// </summary>
        public IInternalScriptUpdateParameterArrayV1Command InternalUpdateParameterArrayV1 => LazyInit(ref _internalUpdateParameterArrayV1Command, () => new InternalScriptUpdateParameterArrayV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command UPDATE PARAMETERS V1
        /// </summary>
        public IInternalScriptUpdateParametersV1Command InternalUpdateParametersV1 => LazyInit(ref _internalUpdateParametersV1Command, () => new InternalScriptUpdateParametersV1Command(_commandProcessor, _logger));

        /// <summary>
        /// Vanilla implementation of command UPDATE PARAMETER V1
        /// </summary>
        public IInternalScriptUpdateParameterV1Command InternalUpdateParameterV1 => LazyInit(ref _internalUpdateParameterV1Command, () => new InternalScriptUpdateParameterV1Command(_commandProcessor, _logger));
    }
}
