/*
 * Clears every entry of a hearing instrument's broadcast device list, unless the instrument is
 * configured as a CROS transmitter, in which case it only logs and returns. The list length is not
 * fixed. It is read from the firmware metadata for the device's LPI version, as the element count
 * of the descriptor-valid parameter in the broadcast device list group of the Monitor context. One
 * delete command is built per slot and all are sent in a single batch through the command
 * processor. Any non-success return code is logged with its position and raised as an
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using Generated = PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.CalteVo.FirmwareServices.BroadcastAccessories
{
    /// <summary>
    /// The two constructors differ only in where the hearing aid configuration factory comes from.
    /// The fields marked NeedsDependency are assigned by neither, so they must be set before
    /// DeleteBroadcastAccessoriesAsync runs.
    /// </summary>
    public class DeleteBroadcastAccessories : IDeleteBroadcastAccessories
    {
        /// <summary>
        /// ID of the broadcast device list group in the LPI metadata.
        /// </summary>
        private const int BroadcastDeviceListGroupId = 1120;
        /// <summary>
        /// ID of the broadcast device descriptor valid parameter in the broadcast device list group in the LPI metadata.
        /// </summary>
        private const int BroadcastDeviceDescriptorValidParameterId = 610;
        /// <summary>
        /// ID of the monitor context in the LPI data.
        /// </summary>
        private const int MonitorContextId = 50;

        /// <summary>
        /// Supplies the Piccolo metadata provider used to find the broadcast list group for the
        /// device's LPI version.
        /// </summary>
        [NeedsDependency]
        private readonly FirmwareControlCreationData _firmwareControlCreationData;

        /// <summary>
        /// Sends the whole batch of delete commands and returns their return codes as one list.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Component to read from the device
        /// </summary>
        [NeedsDependency] private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        /// <summary>
        /// Access to attributes about the instrument
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IInstrumentConfigurationProvider _instrumentProvider;

        #region Private fields

        /// <summary>
        /// Creates one delete command per list slot, given the slot index as a byte.
        /// </summary>
        private readonly Generated.IRfDeleteBroadcastDeviceV1Command _deleteBroadcastListCommand;

        /// <summary>
        /// Reads the LPI version, which selects the firmware metadata that applies.
        /// </summary>
        private readonly Generated.ILpiGetVersionV1Command _getLpiVersionV1Command;

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Turns the raw configuration key into a configuration whose CrosDeviceType decides
        /// whether clearing is skipped.
        /// </summary>
        private readonly IHearingAidConfigurationFactory _hearingAidConfigurationFactory;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteBroadcastAccessories"/> class.
        /// </summary>
        /// <param name="deleteBroadcastListCommand">Provides the command that deletes a broadcast device list entry.</param>
        /// <param name="getLpiVersionV1Command">Gets the LPI version</param>
        /// <param name="categorizedLogger">Logger to log execution information.</param>
        /// <exception cref="ArgumentNullException">Invalid arguments provided to the constructor</exception>
        public DeleteBroadcastAccessories(
            Generated.IRfDeleteBroadcastDeviceV1Command deleteBroadcastListCommand,
            Generated.ILpiGetVersionV1Command getLpiVersionV1Command,
            ICategorizedLogger categorizedLogger)
        {
            // ThrowIfNull both checks the argument and returns it, so each argument is validated
            // and stored in one step, giving the documented ArgumentNullException.
            _deleteBroadcastListCommand = deleteBroadcastListCommand.ThrowIfNull(nameof(deleteBroadcastListCommand));
            _getLpiVersionV1Command = getLpiVersionV1Command.ThrowIfNull(nameof(getLpiVersionV1Command));
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            // The shared HearingAidConfigurationFactory.Common instance is used here instead of an
            // injected one.
            _hearingAidConfigurationFactory = HearingAidConfigurationFactory.Common;
        }
        #endregion

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteBroadcastAccessories"/> class. Do not call this
        /// constructor in production code.
        /// </summary>
        /// <param name="deleteBroadcastListCommand">Provides the command that deletes a broadcast device list entry.</param>
        /// <param name="getLpiVersionV1Command">Gets the LPI version</param>
        /// <param name="categorizedLogger">Logger to log execution information.</param>
        /// <param name="testConfigurationFactory">Creates HearingAidConfiguration objects.</param>
        /// <exception cref="ArgumentNullException">Invalid arguments provided to the constructor</exception>
        public DeleteBroadcastAccessories(
            Generated.IRfDeleteBroadcastDeviceV1Command deleteBroadcastListCommand,
            Generated.ILpiGetVersionV1Command getLpiVersionV1Command,
            ICategorizedLogger categorizedLogger,
            IHearingAidConfigurationFactory testConfigurationFactory)
        {
            _deleteBroadcastListCommand = deleteBroadcastListCommand.ThrowIfNull(nameof(deleteBroadcastListCommand));
            _getLpiVersionV1Command = getLpiVersionV1Command.ThrowIfNull(nameof(getLpiVersionV1Command));
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            // Unlike the other constructor, the configuration factory is injected and
            // null-checked, which lets a test control the outcome of the CROS check.
            _hearingAidConfigurationFactory = testConfigurationFactory.ThrowIfNull(nameof(testConfigurationFactory));
        }
        #endregion

        #region IDeleteBroadcastAccessories methods

        /// <summary>
        /// Executes the operation to delete all entries of the broadcast device list.
        /// </summary>
        public async Task DeleteBroadcastAccessoriesAsync()
        {
            // The CROS check comes first, so a transmitter causes no LPI version read and no
            // delete commands.
            bool isCros = await IsCrosTransmitterAsync().ConfigureAwait(false);
            if (isCros)
            {
                _categorizedLogger.Info("The broadcast device list cannot be cleared on a WiCros transmitter.");
                return;
            }

            // The metadata depends on the LPI version, so the version must be read from the device
            // before any lookup.
            var lpiVersion = (await _getLpiVersionV1Command.GetVersionAsync(false).ConfigureAwait(false)).ToLpiVersion();
            ILogicalParameterGroup broadcastDeviceListGroup;
            // Single throws if the metadata has no context with MonitorContextId or has more than
            // one; only a missing group is reported with the custom message below.
            if (!_firmwareControlCreationData.PiccoloMetadataProvider
                .GetFirmwareMetadata(lpiVersion)
                .Contexts.Single(x => x.Id == MonitorContextId).Groups
                .TryGetValue(BroadcastDeviceListGroupId, out broadcastDeviceListGroup))
            {
                _categorizedLogger.Error($"The expected broadcast device list group ID {BroadcastDeviceListGroupId} did not exist in the LPI metadata in the Monitor context.");
                throw new InvalidOperationException($"The expected broadcast device list group ID {BroadcastDeviceListGroupId} did not exist in the LPI metadata in the Monitor context.");
            }

            ILogicalParameter broadcastDeviceDescriptorValid;
            // The descriptor-valid parameter is used only for its ElementCount, which gives the
            // number of list slots to delete.
            if (!broadcastDeviceListGroup.Parameters.TryGetValue(BroadcastDeviceDescriptorValidParameterId, out broadcastDeviceDescriptorValid))
            {
                _categorizedLogger.Error($"The expected broadcast device descriptor valid parameter ID {BroadcastDeviceDescriptorValidParameterId} did not exist in the broadcast device list group.");
                throw new InvalidOperationException($"The expected broadcast device descriptor valid parameter ID {BroadcastDeviceDescriptorValidParameterId} did not exist in the broadcast device list group.");
            }

            // Example: an ElementCount of 4 yields delete commands for slots 0, 1, 2 and 3, each
            // created with its slot index.
            int sizeOfList = broadcastDeviceDescriptorValid.ElementCount;
            var clearBroadcastDevicesCommandCompletions = new List<IPiccoloCommand<Generated.DevReturnCodes>>(sizeOfList);
            clearBroadcastDevicesCommandCompletions.AddRange(Enumerable.Range(0, sizeOfList).Select(x => _deleteBroadcastListCommand.CreateCommand((byte)x)));

            _categorizedLogger.Info("Clearing the broadcast device list");
            // All commands go out in one call; the error handling below works on positions in the
            // returned list.
            IList<Generated.DevReturnCodes> deleteResults = await _commandProcessor.ExecuteCommandsOfSameResponseTypeAsync(clearBroadcastDevicesCommandCompletions).ConfigureAwait(false);

            // Every non-success code is logged with its position in the result list, but the
            // exception carries only the first one found.
            if (deleteResults.Any(x => x != Generated.DevReturnCodes.Success))
            {
                var nonSuccessIndexes = deleteResults.IndexesWhere(x => x != Generated.DevReturnCodes.Success).ToList();
                var nonSuccessResultsBuilder = new StringBuilder(nonSuccessIndexes.Count * 32);
                foreach (var nonSuccessIndex in nonSuccessIndexes)
                {
                    nonSuccessResultsBuilder.AppendLine($"Index {nonSuccessIndex}; return code: {deleteResults[nonSuccessIndex]}");
                }

                _categorizedLogger.Error($"Received a return code other than success when clearing the broadcast device list.{Environment.NewLine}\t{nonSuccessResultsBuilder}");
                throw new InvalidOperationException($"Received a return code other than success when clearing the broadcast device list. First non-success command result: {deleteResults.First(x => x != Generated.DevReturnCodes.Success)}");
            }
        }

        /// <summary>
        /// Reads the configuration key from the device and builds a configuration from it;
        /// _instrumentProvider may be null here because its dependency is marked not required.
        /// </summary>
        private async Task<bool> IsCrosTransmitterAsync()
        {
            var hac = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            var hearingAidConfiguration = _hearingAidConfigurationFactory.CreateHearingAidConfiguration(hac, _instrumentProvider, null);
            // Only the Transmitter type suppresses clearing; any other CROS device type lets the
            // list be cleared.
            return hearingAidConfiguration.CrosDeviceType == CrosDeviceType.Transmitter;
        }

        #endregion

    }
}
