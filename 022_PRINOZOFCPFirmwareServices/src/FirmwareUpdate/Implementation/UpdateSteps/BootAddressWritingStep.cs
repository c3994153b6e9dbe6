using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps {
    /// <summary>
    /// This firmware update step writes the boot address and, if the device supports it, the new checksum
    /// of the settings memory block to the device parameters.
    /// </summary>
    public class BootAddressWritingStep : FirmwareUpdateStepBase {
        private readonly ParameterIdentifier _checksumParameter = "SDA Checksum";
        private readonly ParameterIdentifier _bootAddressParameter = "Boot Address";
        private readonly ParameterIdentifier _checksumContributorsParameter = "SDA Checksum Contributors";

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [NeedsDependency]
        private readonly IBootAddressProvider _bootAddressProvider;
        private readonly uint? _bootAddress;

        /// <summary>Initializes a firmware update step that will write the boot word address to the device.</summary>
        /// <param name="bootAddress">Boot address to write, or <c>null</c> to use the value from the boot address provider.</param>
        public BootAddressWritingStep(uint? bootAddress = null) {
            _bootAddress = bootAddress;
        }

        public override bool CanBeSkippedOnRecovery => true;

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState) {
            // The constructor value wins over the provider, so the provider is consulted only when
            // no address was passed in.
            var writtenBootAddress = _bootAddress ?? _bootAddressProvider.BootAddress;
            var instrumentValues = new DigitalInstrumentValues { [_bootAddressParameter] = writtenBootAddress };
            var parameterAccess = updateState.SourceParameterAccess;
            // The boot address is staged before the checksum branch so it is written even on
            // devices without a checksum parameter.
            parameterAccess.WriteValues(instrumentValues);

            // S1 devices do not have a checksum for the settings memory block, so calculating and writing this value is unnecessary:
            if (parameterAccess.Contains(_checksumParameter)) {
                // the checksum is a plain sum of the contributors, masked to the 16 bits that are written
                long checksumLong = (await parameterAccess.ReadValueAsync<List<int>>(_checksumContributorsParameter).ConfigureAwait(false)).Sum(x => x);
                // Only the low 16 bits of the sum are kept, e.g. contributors 40000 and 30000 sum
                // to 70000, which is written as 4464.
                instrumentValues[_checksumParameter] = checksumLong & 0xFFFF;
                // The same value set is written again, so it still carries the boot address
                // alongside the checksum.
                parameterAccess.WriteValues(instrumentValues);
            }
            
            _logger.Info(FormattableString.Invariant($"Writing device boot word address: {writtenBootAddress}"));
            // Nothing staged above takes effect on the device until this commit.
            await parameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }
    }
}
