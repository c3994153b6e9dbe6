/*
 * Builds IHearingAidConfiguration objects from provider rows. The key-based path resolves an
 * IInstrumentConfigurationProvider and goes through an application cache keyed by the
 * configuration key. The cache's builder fetches the row, validates the key when
 * FirmwareConfigurationFirstDigit is 20 or higher, and then maps the row. The bulk methods fetch
 * many rows and map each one directly, without the cache or any key validation.
 * PopulateOneConfigurationFromData is the mapping step every path uses.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class HearingAidConfigurationFactory : IHearingAidConfigurationFactory
    {
        private static HearingAidConfigurationFactory? _common;
        /// <summary>
        /// Shared instance, created on first access by ThreadSafe.LazyInit, which fills the _common
        /// field by reference.
        /// </summary>
        public static IHearingAidConfigurationFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Takes the provider out of the container and delegates to the provider-based overload, so
        /// both overloads go through the same cache.
        /// </summary>
        public IHearingAidConfiguration CreateHearingAidConfiguration(IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer repositoryContainer,
            IApplicationCache? applicationCacheOverride = null)
        {
            repositoryContainer.ThrowIfNull(nameof(repositoryContainer));

            IInstrumentConfigurationProvider? aidConfigurationProvider = repositoryContainer.GetRepository<IInstrumentConfigurationProvider>();
            // A container with no provider fails here with InvalidOperationException, rather than
            // later with a null dereference inside the cache builder.
            if (aidConfigurationProvider == null)
            {
                throw new System.InvalidOperationException($"The {nameof(RepositoryContainer)} provided does " +
                    $"not contain an {nameof(IInstrumentConfigurationProvider)} instance.");
            }

            return CreateHearingAidConfiguration(hearingAidConfigurationKey, aidConfigurationProvider, applicationCacheOverride);
        }

        public IHearingAidConfiguration CreateHearingAidConfiguration(IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInstrumentConfigurationProvider aidConfigurationProvider,
            IApplicationCache? applicationCacheOverride = null)
        {
            // Uses the override cache when one is given, otherwise ApplicationCache.Common. The
            // lambda below supplies the finished configuration for this key.
            return (applicationCacheOverride ?? ApplicationCache.Common)
                .GetCache<IHearingAidConfigurationKey, IHearingAidConfiguration>("HearingAidConfigurationFromKey", 8)
                .AddOrGetExisting(hearingAidConfigurationKey, () =>
                {
                    HearingAidConfigurationDataResult? data = aidConfigurationProvider.PopulateHearingAidConfiguration(hearingAidConfigurationKey);
                    // A missing row for the id is an error, and the message reports the id from
                    // the key.
                    if (data == null)
                    {
                        throw new InvalidDataException("Cannot find HearingAidConfiguration with ID of: " + hearingAidConfigurationKey.HearingAidConfigurationId);
                    }

                    // Below 20, the key's side, CROS type and style are not checked, and the row
                    // is mapped as it is.
                    if (data.FirmwareConfigurationFirstDigit >= 20) // If Piccolo, then we should care about valid key combinations, because Piccolo isn't fully backwards compatible.
                    {
                        // When the caller supplies a style, the key must match exactly as given,
                        // and nothing is corrected.
                        if (hearingAidConfigurationKey.HardwareParameterSetStyle != null)
                        {
                            // We are looking for a very specific set of keys. We won't massage the input. We'll just
                            // bail if we don't find this very specific circuit configuration.
                            if (!aidConfigurationProvider.IsPiccoloConfigurationSupportedUsingAllKeys(hearingAidConfigurationKey))
                            {
                                throw new InvalidDataException("Cannot find HearingAidConfiguration with these exact keys: " + hearingAidConfigurationKey);
                            }
                        }
                        else if (hearingAidConfigurationKey.CrosDeviceType != CrosDeviceType.None) // Previous check ensures hardwareParameterSetStyle is null. If crosDeviceType != Unknown then it's an aided instrument.
                        {
                            // Support previous Piccolo DORMEREX operation of using Bundle ID, DeviceType, and Side, but still trying to find a valid Style.
                            string? hardwareParameterStyle = aidConfigurationProvider.LookupDefaultHardwareParameterSetStyle(hearingAidConfigurationKey.HearingAidConfigurationId);
                            // When there is no default style, validation is skipped and the
                            // configuration is still built.
                            if (hardwareParameterStyle != null) // Can be null if there is no match in PiccoloParameterDesign_Unified.Devices for the HearingAidConfigurationId.
                            {
                                // An Unknown side is checked as Left. Example: key (id, device
                                // type, Unknown, null) with default style S is validated as (id,
                                // device type, Left, S).
                                Side correctedSide = hearingAidConfigurationKey.Side == Side.Unknown ? Side.Left : hearingAidConfigurationKey.Side;
                                HearingAidConfigurationKey modifiedKey = new HearingAidConfigurationKey(hearingAidConfigurationKey.HearingAidConfigurationId,
                                    hearingAidConfigurationKey.CrosDeviceType,
                                    correctedSide,
                                    hardwareParameterStyle);
                                // The corrected key is used only for this check. The final build
                                // below still receives the original side and the null style, so
                                // the row's own HardwareParameterSetStyle is used.
                                if (!aidConfigurationProvider.IsPiccoloConfigurationSupportedUsingAllKeys(modifiedKey))
                                {
                                    // The message shows the caller's original key, not the
                                    // corrected one.
                                    throw new InvalidDataException("Cannot find HearingAidConfiguration with these exact keys: " + hearingAidConfigurationKey);
                                }
                            }
                        }
                    }

                    // The style passed here may be null; in that case the mapping falls back to
                    // the row's style.
                    return PopulateOneConfigurationFromData(data, hearingAidConfigurationKey.CrosDeviceType, hearingAidConfigurationKey.Side, hearingAidConfigurationKey.HardwareParameterSetStyle);
                });
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call fails to compile, and the body only
        /// throws.
        /// </summary>
        [System.Obsolete("Use MarketedHearingAidConfigurationFactory.CreateMarketedHearingAidConfiguration", true)]
        public IHearingAidConfiguration CreateHearingAidConfiguration(IDictionary<string, object> wirelessDiscoveryFields,
            IInstrumentConfigurationProvider aidConfigurationProvider,
            IApplicationCache? applicationCacheOverride = null)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Maps every row with no CROS type, an Unknown side and the row's default style. The
        /// results are not stored in the application cache.
        /// </summary>
        public IReadOnlyList<IHearingAidConfiguration> GetAllHearingAidConfigurations(IInstrumentConfigurationProvider dataProvider, IApplicationCache? applicationCacheOverride = null)
        {
            ICollection<HearingAidConfigurationDataResult> data = dataProvider.GetAllHearingAidConfigurations();
            List<IHearingAidConfiguration> result = new List<IHearingAidConfiguration>(data.Count);

            foreach (var item in data)
            {
                // NOTE: Piccolo check is unnecessary, because Melverex only added records from HearingAidConfiguration for this API if the matching record in PiccoloParameterDesign_Unified.Devices had HasBeenReleased = 1.
                result.Add(PopulateOneConfigurationFromData(item, CrosDeviceType.None, Side.Unknown, null));
            }

            return result;
        }

        public IReadOnlyList<IHearingAidConfiguration> GetAllHearingAidConfigurationsForLpiVersion(LogicalParameterInterfaceVersion lpiVersion, bool includeAllHardwareParameterSetStyles, IInstrumentConfigurationProvider dataProvider, IApplicationCache? applicationCacheOverride = null)
        {
            ICollection<HearingAidConfigurationDataResult>? data = dataProvider.GetAllHearingAidConfigurationsForLpiVersion(lpiVersion, includeAllHardwareParameterSetStyles);
            // A null result from the provider becomes an empty list instead of an exception.
            if (data == null)
            {
                return new List<IHearingAidConfiguration>();
            }
            List<IHearingAidConfiguration> result = new List<IHearingAidConfiguration>(data.Count);

            foreach (var item in data)
            {
                // NOTE: Piccolo check is unnecessary, because Melverex only added records from HearingAidConfiguration for this API if the matching record in PiccoloParameterDesign_Unified.Devices had HasBeenReleased = 1.
                result.Add(PopulateOneConfigurationFromData(item, CrosDeviceType.None, Side.Unknown, null));
            }

            return result;
        }

        /// <summary>
        /// Maps one row plus the key's CROS type, side and optional style into a
        /// HearingAidConfiguration. It needs no cache or provider.
        /// </summary>
        public static IHearingAidConfiguration PopulateOneConfigurationFromData(HearingAidConfigurationDataResult data,
            CrosDeviceType crosDeviceType, Side side, string? hardwareParameterSetStyle)
        {
            // The permanent id is the only cast checked with Enum.IsDefined. An unknown id stops
            // the build with NotImplementedException.
            if (!System.Enum.IsDefined(typeof(CircuitConfigurationName), data.CircuitConfigurationPermanentId))
            {
                throw new System.NotImplementedException($"Circuit{"Configuration"}.PermanentId value of {data.CircuitConfigurationPermanentId} is not found in the {nameof(CircuitConfigurationName)} enum.");
            }

            // The raw integer is read as a flags value. A value above InwardFacingMic throws
            // inside HasExtendedProperty; otherwise only that one bit is extracted.
            bool hasInwardFacingMic = ((CircuitConfigurationExtendedPropertiesFlags)data.CircuitConfigurationExtendedProperties)
                .HasExtendedProperty(CircuitConfigurationExtendedPropertiesFlags.InwardFacingMic);

            // The switch and volume-control ids are cast without checks, so an unlisted number
            // becomes an undefined enum value instead of failing.
            var circuitConfiguration = new CircuitConfiguration(
                (CircuitConfigurationName)data.CircuitConfigurationPermanentId,
                (SwitchType)data.CircuitConfigurationSwitchId,
                (PhysicalVolumeControlType)data.CircuitConfigurationPhysicalVolumeControlId,
                data.CircuitConfigurationIsDirectional,
                data.CircuitConfigurationHasTelecoil,
                data.CircuitConfigurationHasGmr,
                hasInwardFacingMic);

            // A non-null hardwareParameterSetStyle argument takes precedence over the row's value.
            // The Style, ConnectivityCapabilities and AllowedRicReceiverTypes casts are also
            // unchecked.
            return new HearingAidConfiguration(data.HearingAidConfigurationId, crosDeviceType, side,
                hardwareParameterSetStyle ?? data.HardwareParameterSetStyle, // Use override value if passed, else default value.
                data.ProductProfile, new Tier(data.Tier), (Style)data.StyleId,
                new Matrix(data.MatrixOutput, data.MatrixGain), data.MatrixPowerLevel,
                data.LegacyCircuitFeaturePackageId,
                (ConnectivityCapabilities)data.ConnectivityCapabilitiesId,
                data.IsRechargeable, data.LegacyProductFamilyId, data.LegacyDesignGroupId, circuitConfiguration,
                (AllowedRicReceiverTypes)data.AllowedRicReceiverTypes, data.ProgramReleased, data.TierSortOrder, data.IsHearingProtection);
        }
    }
}
