/*
 * Declares checks of whether a hearing aid can work with another unit: a binaural partner, given
 * its configuration and firmware version, and virtual session data, for session connect or swap
 * fit.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Framework.Communications.Interfaces
{
    public interface ICheckHearingAidCompatibility
    {
        /// <summary>
        /// Returns the verdict and also reports details through result; the two optional flags
        /// describe the other unit.
        /// </summary>
        bool IsBinauralPairCompatible(
            IHearingAidConfiguration otherHearingAidConfig,
            FirmwareConfigurationVersion otherFirmwareConfig,
            out BinauralCompatibilityResult result,
            bool otherIsDemoUnit = false,
            bool otherIsScifAllowed = false);

        bool IsSessionConnectCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData);

        bool IsSwapFitCompatibleWith(IVirtualHearingAidCompatibilityData sessionCompatibilityData, bool includeSessionConnectCompatible = true);
    }
}
