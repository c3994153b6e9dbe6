/*
 * Reads the values of matrix-defining parameters for one hearing aid configuration and firmware
 * version. Each public getter checks both arguments for null, picks the identifier provider for
 * the firmware platform, and passes that provider's identifier to GetCreationParameterValue.
 * GetCreationParameterValue fetches every matrix-defining parameter in one call to
 * _parameterSetProvider and keeps the result in the application cache, keyed by the configuration
 * and version pair. Later getters for the same pair read from that cached result. List values
 * become read-only double lists, except tinnitus values, which the provider converts because their
 * stored element type differs by platform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    public class ParameterSetManagerMatrixDefiningParameterValuesProvider: IMatrixDefiningParameterValuesProvider
    {
        /// <summary>
        /// The pre-Tesla and Tesla providers do not depend on the firmware version, so each is
        /// created on first use and reused for every later call.
        /// </summary>
        private IParameterSetManagerMatrixDefiningParameterIdentifierProvider _preTeslaParameterIdentifierProvider;
        private IParameterSetManagerMatrixDefiningParameterIdentifierProvider _teslaParameterIdentifierProvider;
        /// <summary>
        /// The Piccolo provider is built for one firmware version and is replaced when IsCompatible
        /// reports that a new version differs from it.
        /// </summary>
        private IParameterSetManagerMatrixDefiningParameterIdentifierProvider _piccoloParameterIdentifierProvider;

        /// <summary>
        /// Supplies the full set of matrix-defining values when the cache has no entry for the
        /// configuration and version pair.
        /// </summary>
        [NeedsDependency]
        private readonly IParameterSetProvider _parameterSetProvider;
        /// <summary>
        /// Holds the named cache "PsmMatrixCreationParams" that GetCreationParameterValue shares
        /// across all getters.
        /// </summary>
        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;

        /// <summary>
        /// Returns null instead of throwing when the stored value is not a sequence of doubles (see
        /// CastObjectToDoubleList).
        /// </summary>
        public IReadOnlyList<double> GetMaximumMecoGainParameterValues(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion).GainParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        /// <summary>
        /// The direct (double) cast is an unboxing, so a stored value that is not a boxed double
        /// throws InvalidCastException, and a null value throws NullReferenceException. Pre- and
        /// post-Tesla providers throw InvalidOperationException from the identifier getter before
        /// any lookup.
        /// </summary>
        public double GetMaximumDigitalGainParameterValue(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                (double)
                GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion)
                    .MaximumDigitalGainParameterIdentifier, hearingAidConfiguration, firmwareConfigurationVersion);
        }

        /// <summary>
        /// Uses the provider's FOG shaping identifier. That identifier is in the matrix-defining
        /// set of all three providers, so it is always fetched with the cached values.
        /// </summary>
        public IReadOnlyList<double> GetFullOnGainShapingParameterValues(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion).FogShapingParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        /// <summary>
        /// Reads the OCL threshold identifier, which each provider defines, so no platform throws
        /// before the lookup.
        /// </summary>
        public IReadOnlyList<double> GetMaximumMaxOutputParameterValues(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion).OclThresholdParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        /// <summary>
        /// The Piccolo provider throws InvalidOperationException from this identifier getter, so
        /// this call fails on Piccolo firmware.
        /// </summary>
        public IReadOnlyList<double> GetMaximumVoiceIndicatorMaxOutputParameterValues(
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion)
                    .MaximumVoiceIndicatorMaxOutputParameterIdentifier, hearingAidConfiguration,
                    firmwareConfigurationVersion));
        }

        /// <summary>
        /// The provider is resolved once here because the same provider must both name the
        /// parameter and convert its value.
        /// </summary>
        public IReadOnlyList<int> GetMaximumTinnitusGainParameterValues(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            var parameterIdentifierProvider = GetParameterIdentifierProvider(firmwareConfigurationVersion);

            // The cast to IList throws InvalidCastException if the stored value is not a
            // non-generic list. A null value passes through to the provider's conversion.
            var result =
                (IList)
                GetCreationParameterValue(parameterIdentifierProvider.TinnitusBandParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion);
            // Piccolo converts a list of doubles by rounding, while the other providers cast the
            // list straight to IReadOnlyList<int>.
            return parameterIdentifierProvider.CastTinnitusBandParameterValueToListOfInt(result);
        }

        /// <summary>
        /// Only the pre-Tesla provider defines an expansion threshold. Piccolo and post-Tesla throw
        /// InvalidOperationException before the cache is touched.
        /// </summary>
        public IReadOnlyList<double> GetExpansionThresholdParameterValues(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion).ExpansionThresholdParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        /// <summary>
        /// As with expansion, only pre-Tesla firmware yields a compression threshold, and the other
        /// providers throw.
        /// </summary>
        public IReadOnlyList<double> GetCompressionThresholdParameterValues(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion).CompressionThresholdParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        /// <summary>
        /// The pre-Tesla provider throws here, and the unboxing cast has the same rules as in
        /// GetMaximumDigitalGainParameterValue.
        /// </summary>
        public double GetNoiseGeneratorLevelParameterValue(IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {

            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            return (double)GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion).NoiseGeneratorLevelParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion);
        }

        /// <summary>
        /// Only the Piccolo provider names the self-check identifiers, so pre- and post-Tesla
        /// firmware throw InvalidOperationException.
        /// </summary>
        public IReadOnlyList<double> GetSelfCheckBaselineFrontMicBandThresholdParameterValues(
            IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion)
                    .SelfCheckBaselineFrontMicBandThresholdParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        public IReadOnlyList<double> GetSelfCheckBaselineRearMicBandThresholdParameterValues(
            IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            return
                CastObjectToDoubleList(GetCreationParameterValue(
                    GetParameterIdentifierProvider(firmwareConfigurationVersion)
                        .SelfCheckBaselineRearMicBandThresholdParameterIdentifier,
                    hearingAidConfiguration, firmwareConfigurationVersion));
        }

        /// <summary>
        /// Looks up one parameter in the cached block of all matrix-defining values. The first
        /// request for a given pair fills the block, using whatever identifiers the matching
        /// provider lists in MatrixDefiningParameterIdentifiers.
        /// </summary>
        private object GetCreationParameterValue(ParameterIdentifier parameterIdentifier,
            IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Every call fetches the same named cache, so all getters and instances sharing
            // _applicationCache see one store.
            var cache = _applicationCache.GetCache<Tuple<IHearingAidConfiguration, FirmwareConfigurationVersion>,
                IAnchoredInstrumentElementValues>("PsmMatrixCreationParams");


            // Tuple equality compares its items with Equals, so cache hits depend on how
            // IHearingAidConfiguration implementations and FirmwareConfigurationVersion define
            // equality. The factory runs only on a miss.
            var value =
                cache.AddOrGetExisting(Tuple.Create(hearingAidConfiguration, firmwareConfigurationVersion),
                    () => _parameterSetProvider.GetMatrixDefiningParameterValues(
                        GetParameterIdentifierProvider(firmwareConfigurationVersion).MatrixDefiningParameterIdentifiers,
                        hearingAidConfiguration,
                        firmwareConfigurationVersion, 0));

            // An identifier can be valid for the provider yet absent from the fetched values, for
            // example one left out of MatrixDefiningParameterIdentifiers. That case throws and
            // names the missing identifier instead of failing on a bare indexer.
            if (!value.AnchoredInstrumentValues.ContainsKey(parameterIdentifier))
            {
                throw new InvalidOperationException("Cannot find Matrix Defining Parameter: " +
                                                    parameterIdentifier);
            }
            return value.AnchoredInstrumentValues[parameterIdentifier];
        }

        /// <summary>
        /// The `as` conversion returns null for null input and for any other element type, such as
        /// an int sequence, rather than throwing.
        /// </summary>
        private static IReadOnlyList<double> CastObjectToDoubleList(object result)
        {
            var enumerable = result as IEnumerable<double>;

            return enumerable != null ? enumerable.AsReadOnlyList() : null;
        }

        /// <summary>
        /// Piccolo is tested first, then a platform of Tesla or later, and anything else falls to
        /// pre-Tesla. The &gt;= test relies on the numeric order of FirmwarePlatform members.
        /// </summary>
        private IParameterSetManagerMatrixDefiningParameterIdentifierProvider GetParameterIdentifierProvider(FirmwareConfigurationVersion firmwareConfiguration)
        {
            if (firmwareConfiguration.FirmwarePlatform.IsPiccolo())
            {
                // A cached Piccolo provider is replaced when it is missing or incompatible, so
                // this field always ends up matching the latest version requested.
                if (_piccoloParameterIdentifierProvider == null || !_piccoloParameterIdentifierProvider.IsCompatible(firmwareConfiguration))
                {
                    _piccoloParameterIdentifierProvider = new PiccoloMatrixDefiningParameterIdentifierProvider(firmwareConfiguration);
                }
                return _piccoloParameterIdentifierProvider;

            }
            // Uses ??= style lazy creation, so the same post-Tesla instance serves every firmware
            // version that reaches this branch.
            if (firmwareConfiguration.FirmwarePlatform >= FirmwarePlatform.Tesla) 
                return _teslaParameterIdentifierProvider ??
                       (_teslaParameterIdentifierProvider = new PostTeslaMatrixDefiningParameterIdentifierProvider());
            return _preTeslaParameterIdentifierProvider ??
                   (_preTeslaParameterIdentifierProvider = new PreTeslaMatrixDefiningParameterIdentifierProvider());
        }
    }
}
