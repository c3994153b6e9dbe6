using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

namespace PRINOZO.CalteVo.FirmwareControl
{
#pragma warning disable CA1034
    /// <summary>
    /// A <see cref="IParameterDefinitionStorage"/> that offers active BLE application image and active BLE parameter section.
    /// </summary>
    public class SimulationParameterDefinitionStorage : IParameterDefinitionStorage
    {
        #region Constants

        /// <summary>
        /// Constant representing the Memory Bank Name
        /// </summary>
        private const String BankName = "BLE_RAM";

        /// <summary>
        /// Constant representing the Memory Block Name
        /// </summary>
        private const String BleRamNvmInformationBlockName = "BLE_RAM_NVMInformation";

        /// <summary>
        /// Constant representing the Active BLE Application Image Parameter Name
        /// </summary>
        private const String ActiveBleApplicationImageParameterName = "BLE_In_Use_Image";

        /// <summary>
        /// Constant representing the Active BLE Parameter Section Parameter Name
        /// </summary>
        private const String ActiveBleParameterSectionParameterName = "BLE_In_Use_Parameters";
        #endregion Constants

        #region Private members

        /// <summary>
        /// Active BLE application image.
        /// </summary>
        private readonly Int32 _activeBleApplicationImage;

        /// <summary>
        /// Active BLE parameter section.
        /// </summary>
        private readonly Int32 _activeBleParameterSection;

        /// <summary>
        /// The wrapped parameter definition storage.
        /// </summary>
        private readonly IParameterDefinitionStorage _parameterDefinitionStorage;

        /// <summary>
        /// The parameter key for the active BLE application image parameter.
        /// </summary>
        private readonly ParameterKey _activeBleApplicationImageParameterKey;

        /// <summary>
        /// The parameter key for the active BLE parameter section parameter.
        /// </summary>
        private readonly ParameterKey _activeBleParameterSectionParameterKey;
        #endregion Private members

        #region Constructors

        /// <summary>
        ///	Initializes a new instance of the <see cref = "SimulationParameterDefinitionStorage" /> class.
        /// </summary>
        /// <param name="parameterDefinitionStorage">The Parameter Definition Storage that holds the actual definitions.</param>
        /// <param name="activeBleApplicationImage">Active BLE application image.</param>
        /// <param name="activeBleParameterSection">Active BLE parameter section.</param>
        public SimulationParameterDefinitionStorage(IParameterDefinitionStorage parameterDefinitionStorage,
                                                    Int32 activeBleApplicationImage,
                                                    Int32 activeBleParameterSection)
        {
            //Do null checking
            _parameterDefinitionStorage = parameterDefinitionStorage.ThrowIfNull(nameof(parameterDefinitionStorage));
            // Only 1 or 2 are accepted, which is checked through ThrowIfOutOfBounds with the
            // bounds 1 and 2. Any other value throws at construction time, so the forced decoded
            // value is always either 1 or 2.
            _activeBleApplicationImage = activeBleApplicationImage.ThrowIfOutOfBounds(nameof(activeBleApplicationImage), 1, 2);
            _activeBleParameterSection = activeBleParameterSection.ThrowIfOutOfBounds(nameof(activeBleParameterSection), 1, 2);
            // Both keys live in the same bank and block and differ only in the parameter name.
            // They are built once here so that DefinitionFor<T> can compare against them on every
            // call without rebuilding them.
            _activeBleApplicationImageParameterKey = new ParameterKey(BankName, BleRamNvmInformationBlockName, ActiveBleApplicationImageParameterName);
            _activeBleParameterSectionParameterKey = new ParameterKey(BankName, BleRamNvmInformationBlockName, ActiveBleParameterSectionParameterName);
        }

        /// <summary>
        ///	Initializes a new instance of the <see cref = "SimulationParameterDefinitionStorage" /> class.
        /// </summary>
        /// <param name="parameterDefinitionStorage">The Parameter Definition Storage that holds the actual definitions.</param>
        /// <param name="activeBleApplicationImage">Active BLE application image.</param>
        /// <param name="activeBleParameterSection">Active BLE parameter section.</param>
        public SimulationParameterDefinitionStorage(IParameterDefinitionStorage parameterDefinitionStorage,
                                                    SimulatorDefaultImageSelectSize activeBleApplicationImage,
                                                    SimulatorDefaultSupportSize activeBleParameterSection)
            : this(parameterDefinitionStorage, (Int32)activeBleApplicationImage, (Int32)activeBleParameterSection)
        {
        }
        #endregion Constructors

        #region Public members

        /// <inheritdoc />
        public Int32 MemoryBankCount => _parameterDefinitionStorage.MemoryBankCount;

        /// <inheritdoc />
        public IEnumerable<MirroredParameterPair> MirroredParameterPairs => _parameterDefinitionStorage.MirroredParameterPairs;

        /// <inheritdoc />
        public Int32 AvailableParameterCount => _parameterDefinitionStorage.AvailableParameterCount;

        /// <inheritdoc />
        public IEnumerable<MirroredBufferArea> MirroredBuffers => _parameterDefinitionStorage.MirroredBuffers;

        /// <inheritdoc />
        public IDictionary<String, String> DualImageBlockRelationships => _parameterDefinitionStorage.DualImageBlockRelationships;

        /// <inheritdoc />
        public IDictionary<String, AddressRangeCollection> TransientAddressRanges => _parameterDefinitionStorage.TransientAddressRanges;

        /// <inheritdoc />
        public IReadOnlyDictionary<String, AddressRangeCollection> PresetChangeModifiedRanges => _parameterDefinitionStorage.PresetChangeModifiedRanges;
        #endregion Public members

        #region Protected members

        /// <inheritdoc />
        public Int32 ElementCountFor(ParameterKey key) => _parameterDefinitionStorage.ElementCountFor(key);

        /// <inheritdoc />
        public IDictionary<ParameterKey, Object> GetDefaultValuesFor(IEnumerable<ParameterKey> parameters) => _parameterDefinitionStorage.GetDefaultValuesFor(parameters);

        /// <inheritdoc />
        public IDictionary<ParameterKey, Object> GetMaxValuesFor(IEnumerable<ParameterKey> parameters) => _parameterDefinitionStorage.GetMaxValuesFor(parameters);

        /// <inheritdoc />
        public IDictionary<ParameterKey, Object> GetMinValuesFor(IEnumerable<ParameterKey> parameters) => _parameterDefinitionStorage.GetMinValuesFor(parameters);

        /// <inheritdoc />
        public Boolean IsReadOnly(ParameterKey parameter) => _parameterDefinitionStorage.IsReadOnly(parameter);

        /// <inheritdoc />
        public IReadOnlyList<int> AvailablePresetIndices => _parameterDefinitionStorage.AvailablePresetIndices;

        /// <inheritdoc />
        public event EventHandler<ParameterValueIsOutOfRangeEventArgs> ParameterValueIsOutOfRange
        {
            // The event accessors forward subscriptions directly to the wrapped storage. As a
            // result, handlers are attached to that storage and the sender raised with the event
            // is whatever that storage passes, not this wrapper.
            add => _parameterDefinitionStorage.ParameterValueIsOutOfRange += value;
            remove => _parameterDefinitionStorage.ParameterValueIsOutOfRange -= value;
        }
        #endregion Protected members

        #region Internal members

        /// <inheritdoc />
        public IEnumerable<ParameterKey> AvailableParameters() => _parameterDefinitionStorage.AvailableParameters();

        /// <inheritdoc />
        public IDictionary<ParameterKey, Object> DecodeParameters(IRandomAccessBuffer buffer, IEnumerable<ParameterKey> parameters) => _parameterDefinitionStorage.DecodeParameters(buffer, parameters);

        /// <inheritdoc />
        public ParameterDefinition<T>? DefinitionFor<T>(String memoryType, String memoryBlock, String parameterName) =>
            _parameterDefinitionStorage.DefinitionFor<T>(memoryType, memoryBlock, parameterName);

        /// <inheritdoc />
        public ParameterDefinition<T>? DefinitionFor<T>(ParameterKey parameter)
        {
            // Only this typed overload forces values. The non-generic DefinitionFor,
            // DecodeParameters, and the DefinitionFor overload that takes separate strings all
            // forward unchanged, so lookups made through those paths still see the real decoded
            // values.
            if (parameter == _activeBleApplicationImageParameterKey)
            {
                var paramDefinition = _parameterDefinitionStorage.DefinitionFor<T>(parameter);
                // When the key matches, the decoded memory is ignored and the configured image
                // number is returned instead. That number is boxed as Int32, so the cast inside
                // the wrapper only succeeds when T is Int32. If the wrapped storage has no
                // definition for the key, the method returns null and no wrapper is created.
                return paramDefinition != null ? new ForcedDecodingParameterDefinition<T>(paramDefinition, _ => _activeBleApplicationImage) : null;
            }

            // This handles the second forced key, the active parameter section. It works the same
            // way as the image branch above, but forces the parameter section number instead.
            if (parameter == _activeBleParameterSectionParameterKey)
            {
                var paramDefinition = _parameterDefinitionStorage.DefinitionFor<T>(parameter);
                return paramDefinition != null ? new ForcedDecodingParameterDefinition<T>(paramDefinition, _ => _activeBleParameterSection) : null;
            }

            // Any key that is neither of the two forced ones gets the wrapped storage's definition
            // unchanged.
            return _parameterDefinitionStorage.DefinitionFor<T>(parameter);
        }

        /// <inheritdoc />
        public ParameterDefinition? DefinitionFor(ParameterKey parameter) => _parameterDefinitionStorage.DefinitionFor(parameter);

        /// <inheritdoc />
        public IBufferSegment[] EncodeParameter(KeyValuePair<ParameterKey, Object> parameterValue) => _parameterDefinitionStorage.EncodeParameter(parameterValue);

        /// <inheritdoc />
        public UInt32 MemoryBankAddress(String memoryBankName) => _parameterDefinitionStorage.MemoryBankAddress(memoryBankName);

        /// <inheritdoc />
        public IEnumerable<String> MemoryBanks() => _parameterDefinitionStorage.MemoryBanks();

        /// <inheritdoc />
        public Int32 MemoryBankSizeInBytes(String memoryBankName) => _parameterDefinitionStorage.MemoryBankSizeInBytes(memoryBankName);

        /// <inheritdoc />
        public IEnumerable<String> MemoryBlocksInMemoryBank(String memoryBank) => _parameterDefinitionStorage.MemoryBlocksInMemoryBank(memoryBank);

        /// <inheritdoc />
        public IEnumerable<ParameterKey> ParameterKeysFor(String parameterName) => _parameterDefinitionStorage.ParameterKeysFor(parameterName);

        /// <inheritdoc />
        public Object QuantizeValue(ParameterKey parameter, Object value) => _parameterDefinitionStorage.QuantizeValue(parameter, value);

        #endregion Internal members
    }
#pragma warning restore CA1034
}
