/*
 * Checks binaural pairing for a CROS transmitter and an aid. Compatibility is asked of
 * ReadabilityRules for both argument orders, so pairing does not depend on which aid is held
 * first.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Xunit;

namespace ProFit.Tests.Toast
{
    /// <summary>
    /// The toast pairs detected aids by their binaural compatibility (DetectedAidViewModel asks
    /// ReadabilityRules), whichever of the two it holds first.
    /// </summary>
    public class ToastTests
    {
        [Fact]
        public void ACrosTransmitterDoesNotPairWithAnAidThatCannotReceiveItInEitherOrder()
        {
            // Both configurations use the same firmware version, so version does not decide the
            // result.
            var version = new FirmwareConfigurationVersion(10, 3, 7, 1, 0);
            // The transmitter has ear-to-ear audio streaming. The aid has no connectivity
            // capabilities set.
            var transmitter = new HearingAidConfiguration { CrosDeviceType = CrosDeviceType.Transmitter, ProductProfile = "Profile", ConnectivityCapabilities = ConnectivityCapabilities.EarToEarAudioStreaming, CircuitConfiguration = CircuitConfiguration.NoFeatures };
            var aid = new HearingAidConfiguration { CrosDeviceType = CrosDeviceType.None, ProductProfile = "Profile", CircuitConfiguration = CircuitConfiguration.NoFeatures };

            // The result is IncompatibleProductProfile even though both configurations name the
            // same profile string.
            Assert.Equal(BinauralCompatibilityResult.IncompatibleProductProfile, ReadabilityRules.IsBinauralCompatible(transmitter, version, aid, version));
            Assert.Equal(BinauralCompatibilityResult.IncompatibleProductProfile, ReadabilityRules.IsBinauralCompatible(aid, version, transmitter, version));
        }
    }
}
