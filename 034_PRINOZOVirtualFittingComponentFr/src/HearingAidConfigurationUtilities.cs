/*
 * Builds a hearing aid configuration for a different receiver from an existing one.
 * CreateReceiverChangeSupportedConfiguration first picks a circuit configuration matching whether
 * the new receiver has an inward mic. It then looks up the configuration id for the new output and
 * gain. Finally it builds a key that keeps the existing CROS device type, side and hardware
 * parameter set style, and populates the configuration through the provider and factory. A failed
 * id lookup stops the whole process with an InvalidDataException.
 */
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
    public static class HearingAidConfigurationUtilities
    {
        /// <summary>
        /// Creates a new HearingAidConfiguration that is capable of supporting other Receivers.
        /// </summary>
        /// <param name="existingHearingAidConfiguration">The original Hearing Aid Configuration.</param>
        /// <param name="instrumentConfigurationProvider">An instance of IInstrumentConfigurationProvider suitable for populating the HearingAidConfiguration.</param>
        /// <param name="newReceiverMatrix">The Output and Gain for the new Receiver.</param>
        /// <param name="newReceiverHasInwardMic">True when the new Receiver includes Inward Mic; otherwise, False.</param>
        /// <returns>IHearingAidConfiguration instance</returns>
        public static IHearingAidConfiguration CreateReceiverChangeSupportedConfiguration(this IHearingAidConfiguration existingHearingAidConfiguration, IInstrumentConfigurationProvider instrumentConfigurationProvider, Matrix newReceiverMatrix, bool newReceiverHasInwardMic)
        {
            // Only the three reference arguments are checked; the inward mic flag is a bool and
            // needs no check.
            existingHearingAidConfiguration.ThrowIfNull("existingHearingAidConfiguration");
            instrumentConfigurationProvider.ThrowIfNull("instrumentConfigurationProvider");
            newReceiverMatrix.ThrowIfNull("newReceiverMatrix");

            // The circuit configuration is resolved first because its name feeds the id lookup on
            // the non-legacy path.
            CircuitConfiguration circuitConfiguration = GetReceiverChangeSupportedCircuitConfiguration(existingHearingAidConfiguration.CircuitConfiguration, newReceiverHasInwardMic);

            // Only the configuration id changes; CROS device type, side and hardware parameter set
            // style are copied from the existing configuration.
            IHearingAidConfigurationKey hearingAidConfigurationKey = new HearingAidConfigurationKey(GetReceiverChangeSupportedConfigurationId(instrumentConfigurationProvider, existingHearingAidConfiguration, circuitConfiguration.Name, newReceiverMatrix), existingHearingAidConfiguration.CrosDeviceType, existingHearingAidConfiguration.Side, existingHearingAidConfiguration.HardwareParameterSetStyle);
            // The provider fills raw data for the key, and the factory turns it into the
            // configuration using the same three copied key values.
            return HearingAidConfigurationFactory.PopulateOneConfigurationFromData(instrumentConfigurationProvider.PopulateHearingAidConfiguration(hearingAidConfigurationKey), hearingAidConfigurationKey.CrosDeviceType, hearingAidConfigurationKey.Side, hearingAidConfigurationKey.HardwareParameterSetStyle);
        }

        /// <summary>
        /// Gets the identifier of the newly received receiver supported hearing aid configuration.
        /// </summary>
        /// <param name="instrumentConfigurationProvider">An instance of IInstrumentConfigurationProvider suitable for populating the HearingAidConfiguration.</param>
        /// <param name="hearingAidConfiguration">The original Hearing Aid Configuration.</param>
        /// <param name="circuitConfigurationName">The Circuit Configuration Name for the new hearing aid configuration.</param>
        /// <param name="matrix">The new Output and Gain.</param>
        /// <returns>integer</returns>
        public static int GetReceiverChangeSupportedConfigurationId(IInstrumentConfigurationProvider instrumentConfigurationProvider, IHearingAidConfiguration hearingAidConfiguration, CircuitConfigurationName circuitConfigurationName, Matrix matrix)
        {
            int? hearingAidConfigurationId;
            string errorText;
            // A null HardwareParameterSetStyle selects the legacy lookup by product family and
            // circuit feature package; on that path the circuitConfigurationName argument is not
            // used.
            if (hearingAidConfiguration.HardwareParameterSetStyle == null)
            {
                hearingAidConfigurationId = instrumentConfigurationProvider.GetHearingAidConfigurationId(hearingAidConfiguration.LegacyProductFamilyId, (int)hearingAidConfiguration.Style, matrix.Output, matrix.Gain, hearingAidConfiguration.LegacyCircuitFeaturePackageId);
                // The error text is prepared alongside each lookup so that it names the inputs of
                // the path actually taken.
                errorText = "Cannot find HearingAidConfigurationId for:" +
                            $" {hearingAidConfiguration.LegacyProductFamilyId}" +
                            $" {hearingAidConfiguration.Style}" +
                            $" {matrix.Output}/{matrix.Gain}" +
                            $" {hearingAidConfiguration.LegacyCircuitFeaturePackageId}";
            }
            else
            {
                // The non-legacy lookup keys on product profile, tier, style, the new output and
                // gain, and the circuit configuration name.
                hearingAidConfigurationId = instrumentConfigurationProvider.GetHearingAidConfigurationId(hearingAidConfiguration.ProductProfile, hearingAidConfiguration.Tier, (int)hearingAidConfiguration.Style, matrix.Output, matrix.Gain, circuitConfigurationName);
                errorText = "Cannot find HearingAidConfigurationId for: " + hearingAidConfiguration.ProductProfile +
                            $" {hearingAidConfiguration.Style}" +
                            $" {hearingAidConfiguration.Tier}" +
                            $" {matrix.Output}/{matrix.Gain}" +
                            $" {circuitConfigurationName}";
            }

            // The provider signals "no matching configuration" with a null id, which is turned
            // into an exception here instead of being returned.
            if (!hearingAidConfigurationId.HasValue)
            {
                throw new InvalidDataException(errorText);
            }

            return hearingAidConfigurationId.Value;
        }

        /// <summary>
        /// Returns a copy of the circuit configuration that differs in name and inward mic flag and
        /// keeps every other property. The name switches to the inward-mic or non-inward-mic
        /// variant only when the flag actually changes and such a variant exists. The last
        /// constructor argument always takes includesInwardMic, even when no variant name was found
        /// and the name stayed the same.
        /// </summary>
        public static CircuitConfiguration GetReceiverChangeSupportedCircuitConfiguration(CircuitConfiguration circuitConfiguration, bool includesInwardMic)
        {
            CircuitConfigurationName name;
            // Applies only when the new receiver adds an inward mic that the current circuit
            // lacks; the Try method supplies the variant name.
            if (includesInwardMic && !circuitConfiguration.HasInwardFacingMic && circuitConfiguration.Name.TryGetCircuitConfigurationWithInwardMic(out CircuitConfigurationName circuitConfigurationWithInwardMic))
            {
                name = circuitConfigurationWithInwardMic;
            }
            else if (!includesInwardMic && circuitConfiguration.HasInwardFacingMic && circuitConfiguration.Name.TryGetCircuitConfigurationWithoutInwardMic(out CircuitConfigurationName circuitConfigurationWithoutInwardMic))
            {
                name = circuitConfigurationWithoutInwardMic;
            }
            else
            {
                // Covers an unchanged mic state or no variant name being available.
                name = circuitConfiguration.Name;
            }

            return new CircuitConfiguration(name,
                circuitConfiguration.SwitchType,
                circuitConfiguration.PhysicalVolumeControlType,
                circuitConfiguration.IsDirectional,
                circuitConfiguration.HasTelecoil,
                circuitConfiguration.HasGmr,
                includesInwardMic);
        }
    }
}
