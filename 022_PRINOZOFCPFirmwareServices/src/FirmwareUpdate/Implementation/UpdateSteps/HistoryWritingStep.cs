/*
 * Records the firmware version being replaced, together with the current UTC date, in an
 * eight-slot ring of history entries kept in device parameters. It reads the slot pointer and the
 * current version and date lists from the target access, overwrites one slot in each list and
 * advances the pointer. It then stages every change and commits them together. Devices without the
 * history pointer parameter are left untouched. Devices with a branch release parameter store the
 * version across three lists instead of two.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// This firmware update step writes firmware update history information to the device. If the device does not
    /// support firmware update history parameters writing of this information is skipped.
    /// </summary>
    public class HistoryWritingStep : FirmwareUpdateStepBase
    {
        private readonly ParameterIdentifier _dayParameter = "FFUDay";
        private readonly ParameterIdentifier _yearParameter = "FFUYear";
        private readonly ParameterIdentifier _monthParameter = "FFUMonth";
        private readonly ParameterIdentifier _historyPointerParameter = "FFUHistoryPointer";
        private readonly ParameterIdentifier _majorReleaseNumberParameter = "FFUMajorReleaseNumber";
        private readonly ParameterIdentifier _minorReleaseNumberParameter = "FFUMinorReleaseNumber";
        private readonly ParameterIdentifier _branchReleaseNumberParameter = "FFUBranchReleaseNumber";
        /// <summary>
        /// Supplies the current time; the constructor falls back to CurrentTimeAccess.Common when
        /// none is given.
        /// </summary>
        private readonly ICurrentTimeAccess _currentTimeAccess;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Initializes an instance of the <see cref="HistoryWritingStep"/> class.
        /// </summary>
        /// <param name="currentTimeAccess">An interface to get the current date and time. If set to null, the common default
        /// implementation will be used.</param>
        public HistoryWritingStep(ICurrentTimeAccess currentTimeAccess = null)
        {
            _currentTimeAccess = currentTimeAccess ?? CurrentTimeAccess.Common;
        }

        public override bool CanBeSkippedOnRecovery => true;

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            var parameterAccess = updateState.TargetParameterAccess;

            if (!parameterAccess.Contains(_historyPointerParameter))
            {
                _logger.Debug("No history parameters found.");
                return;
            }

            _logger.Info("Updating firmware update history parameters");

            var sourceFirmwareVersion = updateState.SourceVersion;
            var historyPointer = await parameterAccess.ReadValueAsync<int>(_historyPointerParameter).ConfigureAwait(false);
            // Slots run from 0 to 7. A pointer outside that range, such as 12 or -1, restarts the
            // ring at slot 0 instead of indexing past the lists.
            var elementIndex = historyPointer;

            if (elementIndex < 0 || elementIndex > 7)
            {
                elementIndex = 0;
            }

            var deviceValues = new DigitalInstrumentValues();
            var majorReleaseNumber = await parameterAccess.ReadValueAsync<List<byte>>(_majorReleaseNumberParameter).ConfigureAwait(false);
            var minorReleaseNumber = await parameterAccess.ReadValueAsync<List<byte>>(_minorReleaseNumberParameter).ConfigureAwait(false);

            if (parameterAccess.Contains(_branchReleaseNumberParameter))
            {
                var branchReleaseNumber = await parameterAccess.ReadValueAsync<List<byte>>(_branchReleaseNumberParameter).ConfigureAwait(false);
                // Convert.ToByte throws when a version part does not fit in a byte, which ends the
                // step before anything is written or committed.
                branchReleaseNumber[elementIndex] = Convert.ToByte(sourceFirmwareVersion.Program);
                deviceValues.Add(_branchReleaseNumberParameter, branchReleaseNumber);
                majorReleaseNumber[elementIndex] = Convert.ToByte(sourceFirmwareVersion.Milestone, CultureInfo.InvariantCulture);
                deviceValues.Add(_majorReleaseNumberParameter, majorReleaseNumber);
                minorReleaseNumber[elementIndex] = Convert.ToByte(sourceFirmwareVersion.Revision);
                deviceValues.Add(_minorReleaseNumberParameter, minorReleaseNumber);
            }
            else
            {
                // Without a branch list, the program goes into slot elementIndex of the major list
                // and the milestone into slot elementIndex + 8, so that list needs at least 16
                // entries; for example, slot 3 uses indices 3 and 11.
                majorReleaseNumber[elementIndex] = Convert.ToByte(sourceFirmwareVersion.Program);
                majorReleaseNumber[elementIndex + 8] = Convert.ToByte(sourceFirmwareVersion.Milestone, CultureInfo.InvariantCulture);
                deviceValues.Add(_majorReleaseNumberParameter, majorReleaseNumber);
                minorReleaseNumber[elementIndex] = Convert.ToByte(sourceFirmwareVersion.Revision);
                deviceValues.Add(_minorReleaseNumberParameter, minorReleaseNumber);
            }

            var year = await parameterAccess.ReadValueAsync<List<int>>(_yearParameter).ConfigureAwait(false);
            var month = await parameterAccess.ReadValueAsync<List<int>>(_monthParameter).ConfigureAwait(false);
            var day = await parameterAccess.ReadValueAsync<List<int>>(_dayParameter).ConfigureAwait(false);
            
            // The date comes from UtcNow, so near midnight it can differ from the local calendar
            // day.
            var today = _currentTimeAccess.UtcNow;

            day[elementIndex] = today.Day;
            month[elementIndex] = today.Month;
            // Only the last two digits of the year are stored, using the remainder after dividing
            // by 100.
            year[elementIndex] = today.Year % 100;

            deviceValues.Add(_dayParameter, day);
            deviceValues.Add(_yearParameter, year);
            deviceValues.Add(_monthParameter, month);

            // The pointer names the next slot to fill: writing slot 3 leaves it at 4, and writing
            // slot 7 wraps it back to 0.
            historyPointer = elementIndex + 1;
            
            if (historyPointer > 7)
            {
                historyPointer = 0;
            }

            deviceValues.Add(_historyPointerParameter, historyPointer);
            // The pointer, version and date values are staged together and then sent in a single
            // CommitWritesAsync call.
            parameterAccess.WriteValues(deviceValues);
            await parameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }
    }
}
