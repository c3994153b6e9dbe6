/*
 * Decides two things for hearing aid fitting: whether two devices can be fitted as a binaural
 * pair, and whether an application catalog may read an instrument's marketed catalog. The pairing
 * check runs a fixed chain of tests and returns the first result that is not Compatible. The chain
 * covers the SCIF flag, product profile and tier, CROS roles, firmware version, and then the
 * inward-facing microphone. The read check uses static tables built in initializers: sets of
 * catalog IDs, groups of those sets that an edition can read, and a dictionary that links
 * application-side sets to those groups. No method here changes the tables, so calls need no setup
 * or ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// The rules are keyed off catalog IDs. This file hard codes the values to bridge some gaps in the en3 code base that don't include DORMEREX 2.0 config files.
    /// To facilitate change track across the inspire code base, each value is checked in even if it is repeated.
    /// </summary>
    public class ReadabilityRules
    {
        #region Catalog IDs

        /// <summary>
        /// Each catalog set can play two roles. As a dictionary key it names applications, and
        /// inside an edition group it names instrument catalogs that those applications may read.
        /// This set sits in eight of the edition groups.
        /// </summary>
        static readonly HashSet<int> _zenrovioSupportedCatalogs = new HashSet<int>
        {
            1, 780, 361, 244, 681, 11, 26, 243, 18, 13, 19, 408, 754, 20, 3, 4,
            56, 15, 783, 782, 27, 784, 781, 16, 241, 7, 723, 727
        };

        static readonly HashSet<int> _zenrovioVASupportedCatalogs = new HashSet<int>
            {102};

        static readonly HashSet<int> _brarilioSupportedCatalogs = new HashSet<int>
            {28, 735, 776, 728, 761, 730, 660, 789, 787, 679, 709};

        static readonly HashSet<int> _taldavanSupportedCatalogs = new HashSet<int>
        {
            5, 794, 768, 720, 717, 731, 719, 797, 798, 792, 795, 724, 699, 766, 732,
            721
        };

        static readonly HashSet<int> _taldavanUsaSupportedCatalogs = new HashSet<int> {801};

        static readonly HashSet<int> _solleNiaSupportedCatalogs = new HashSet<int>
            {689};

        static readonly HashSet<int> _norsatoBrazilSupportedCatalogs =
            new HashSet<int> {713};

        static readonly HashSet<int> _prinovanGroupSupportedCatalogs = new HashSet<int>
            {666};

        static readonly HashSet<int> _kindSupportedCatalogs = new HashSet<int>
            {712};

        static readonly HashSet<int> _telririaSupportedCatalogs = new HashSet<int>
            {770};

        static readonly HashSet<int> _syleVoSupportedCatalogs = new HashSet<int> {772};

        static readonly HashSet<int> _gallaVikSupportedCatalogs = new HashSet<int> {777};

        static readonly HashSet<int> _torrefenSupportedCatalogs = new HashSet<int> {775};

        static readonly HashSet<int> _jalleniaSupportedCatalogs = new HashSet<int> {778};

        static readonly HashSet<int> _mivenixSupportedCatalogs = new HashSet<int> {800};

        /// <summary>
        /// This is an application-side key. Catalogs 1, 28, 666 and 102 also appear in their own
        /// edition sets, so these applications gain TaldaVan read access on top of their normal
        /// mapping.
        /// </summary>
        static readonly HashSet<int> _additionalCatalogsThatCanReadTaldaVanNonPartnerUsa =
            new HashSet<int> {1, 28, 666, 102};

        /// <summary>
        /// Instrument catalog 0 is granted at the top of ApplicationCatalogIsAllowedToRead to any
        /// application not in _catalogsThatCanOnlyReadThemselves, ahead of the deny list and the
        /// mappings.
        /// </summary>
        static readonly HashSet<int> _blankSupportedCatalogs = new HashSet<int> {0};
        /// <summary>
        /// Instrument catalog 676 is refused right after the blank check and before any mapping is
        /// consulted; it appears in no other set.
        /// </summary>
        static readonly HashSet<int> _notAllowedToBeFittedCatalogs = new HashSet<int> {676};
        static readonly HashSet<int> _catalogsThatCanOnlyReadThemselves = new HashSet<int> {};

        #endregion

        #region ProFit Edition IDs

        /// <summary>
        /// A group of catalog sets that one edition can read. An instrument ID in any listed set is
        /// readable, because membership is tested set by set with Any.
        /// HashSet&lt;HashSet&lt;int&gt;&gt; compares the inner sets by reference, so each static
        /// set counts as one distinct member.
        /// </summary>
        static readonly HashSet<HashSet<int>> _zenrovioProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _prinovanGroupSupportedCatalogs,
                _mivenixSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _zenrovioVAProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _brarilioProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _brarilioSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _taldavanProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _taldavanSupportedCatalogs,
                _taldavanUsaSupportedCatalogs,
                _blankSupportedCatalogs
            };

        /// <summary>
        /// Unlike the main TaldaVan group, this one leaves out the Zenrovio sets. Application 801
        /// reading instrument 1 finds no match under its key, and the second loop then refuses it
        /// because 1 is in the Zenrovio groups.
        /// </summary>
        static readonly HashSet<HashSet<int>> _taldavanUsaProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _taldavanSupportedCatalogs,
                _taldavanUsaSupportedCatalogs,
                _blankSupportedCatalogs
            };

        /// <summary>
        /// Value for the additional application key, which grants only the main TaldaVan set and
        /// not the USA set. Application 1 can therefore read instrument 5, but reading instrument
        /// 801 is refused.
        /// </summary>
        static readonly HashSet<HashSet<int>>
            _additionalProFitEditionCanReadTheseTaldaVanNonPartnerUsaCatalogs
                = new HashSet<HashSet<int>>
                {
                    _taldavanSupportedCatalogs
                };

        static readonly HashSet<HashSet<int>> _solleNiaProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _solleNiaSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _norsatoBrazilProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _norsatoBrazilSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _prinovanGroupProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _prinovanGroupSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _kindProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _kindSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _telririaProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _telririaSupportedCatalogs,
                _blankSupportedCatalogs
            };

        /// <summary>
        /// SyleVo applications (772) may also read Telriria instruments (770). The reverse is not
        /// granted, since the Telriria group lists only itself and blank.
        /// </summary>
        static readonly HashSet<HashSet<int>> _syleVoProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _syleVoSupportedCatalogs,
                _telririaSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _gallaVikProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _gallaVikSupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _torrefenProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _torrefenSupportedCatalogs,
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _draveniaProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _jalleniaSupportedCatalogs,
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _blankSupportedCatalogs
            };

        static readonly HashSet<HashSet<int>> _mivenixProFitEditionCanReadTheseCatalogs =
            new HashSet<HashSet<int>>
            {
                _mivenixSupportedCatalogs,
                _zenrovioSupportedCatalogs,
                _zenrovioVASupportedCatalogs,
                _blankSupportedCatalogs
            };

        #endregion

        #region Inspire Version to Catalog Mappings

        /// <summary>
        /// HashSet&lt;int&gt; does not override Equals, so keys are compared by reference. For that
        /// reason ApplicationCatalogIsAllowedToRead scans every entry rather than looking up by ID.
        /// Enumeration order does not change the result, because any match returns true at once.
        /// </summary>
        static readonly Dictionary<HashSet<int>, HashSet<HashSet<int>>> _inspireCatalogMappings =
            new Dictionary<HashSet<int>, HashSet<HashSet<int>>>
            {
                {_zenrovioSupportedCatalogs, _zenrovioProFitEditionCanReadTheseCatalogs},
                {_zenrovioVASupportedCatalogs, _zenrovioVAProFitEditionCanReadTheseCatalogs},
                {_brarilioSupportedCatalogs, _brarilioProFitEditionCanReadTheseCatalogs},
                {_taldavanSupportedCatalogs, _taldavanProFitEditionCanReadTheseCatalogs},
                {_taldavanUsaSupportedCatalogs, _taldavanUsaProFitEditionCanReadTheseCatalogs},
                {_solleNiaSupportedCatalogs, _solleNiaProFitEditionCanReadTheseCatalogs},
                {
                    _norsatoBrazilSupportedCatalogs,
                    _norsatoBrazilProFitEditionCanReadTheseCatalogs
                },
                {_prinovanGroupSupportedCatalogs, _prinovanGroupProFitEditionCanReadTheseCatalogs},
                {_kindSupportedCatalogs, _kindProFitEditionCanReadTheseCatalogs},
                {_telririaSupportedCatalogs, _telririaProFitEditionCanReadTheseCatalogs},
                {_syleVoSupportedCatalogs, _syleVoProFitEditionCanReadTheseCatalogs},
                {_gallaVikSupportedCatalogs, _gallaVikProFitEditionCanReadTheseCatalogs},
                {_torrefenSupportedCatalogs, _torrefenProFitEditionCanReadTheseCatalogs},
                {_jalleniaSupportedCatalogs, _draveniaProFitEditionCanReadTheseCatalogs},
                {_mivenixSupportedCatalogs, _mivenixProFitEditionCanReadTheseCatalogs},
                {
                    _additionalCatalogsThatCanReadTaldaVanNonPartnerUsa,
                    _additionalProFitEditionCanReadTheseTaldaVanNonPartnerUsaCatalogs
                }
            };

        #endregion

        /// <summary>
        /// Parameters ending in 1 describe one device and those ending in 2 the other. Each test
        /// runs only after all earlier ones return Compatible, so the caller learns only the first
        /// failure.
        /// </summary>
        public static BinauralCompatibilityResult IsBinauralCompatible(
            IHearingAidConfiguration config1,
            FirmwareConfigurationVersion version1,
            IHearingAidConfiguration config2,
            FirmwareConfigurationVersion version2,
            bool isDemoUnit1 = false, bool isDemoUnit2 = false,
            bool isScifAllowed1 = false, bool isScifAllowed2 = false,
            bool isReceiverIfm1 = false, bool isReceiverIfm2 = false)
        {
            // A side counts as absent only when both its configuration and its version are null,
            // and then the result is Monaural. A side with just one of the two null passes this
            // test and goes on to the ThrowIfNull calls below.
            if ((config1 == null && version1 == null) || (config2 == null && version2 == null))
            {
                return BinauralCompatibilityResult.Monaural;
            }

            config1.ThrowIfNull(nameof(config1));
            version1.ThrowIfNull(nameof(version1));
            config2.ThrowIfNull(nameof(config2));
            version2.ThrowIfNull(nameof(version2));

            // When either side is a CROS transmitter, the SCIF flag and inward-facing microphone
            // comparisons are skipped, and only the shared checks apply.
            var isCrosTransmitter = config1.CrosDeviceType == CrosDeviceType.Transmitter ||
                                    config2.CrosDeviceType == CrosDeviceType.Transmitter;

            if (!isCrosTransmitter)
            {
                if (isScifAllowed1 != isScifAllowed2)
                {
                    return BinauralCompatibilityResult.IncompatibleProductProfile;
                }
            }

            // The Piccolo flags feed the platform-specific tier rule in
            // AreDeviceProfilesAndTiersCompatible.
            var isDeviceOnePiccolo = version1.FirmwarePlatform.IsPiccolo();
            var isDeviceTwoPiccolo = version2.FirmwarePlatform.IsPiccolo();

            var productProfileAndTierCompatibility = AreDeviceProfilesAndTiersCompatible(
                config1,
                config2,
                isDeviceOnePiccolo,
                isDeviceTwoPiccolo);

            if (productProfileAndTierCompatibility != BinauralCompatibilityResult.Compatible)
            {
                return productProfileAndTierCompatibility;
            }

            var crosCompatibilityResult = CheckCrosCompatibility(config1, config2,
                isDemoUnit1,
                isDemoUnit2);

            if (crosCompatibilityResult != BinauralCompatibilityResult.Compatible)
            {
                return crosCompatibilityResult;
            }

            // Firmware compatibility is decided by FirmwareConfigurationVersion itself. It is
            // checked only after the profile, tier and CROS checks have all passed.
            if (!version1.IsCompatibleWith(version2))
            {
                return BinauralCompatibilityResult.IncompatibleFirmware;
            }

            if (!isCrosTransmitter)
            {
                if (isReceiverIfm1 != isReceiverIfm2)
                {
                    return BinauralCompatibilityResult.IncompatibleInwardFacingMicrophone;
                }
            }

            return BinauralCompatibilityResult.Compatible; // Our work is done here.
        }

        /// <summary>
        /// A pair with no transmitter passes unchanged. A pair with a transmitter must meet all of
        /// these: one transmitter plus a different role, the same style, the same directionality,
        /// both devices CROS eligible, and both demo or both non-demo.
        /// </summary>
        private static BinauralCompatibilityResult CheckCrosCompatibility(
            IHearingAidConfiguration config1,
            IHearingAidConfiguration config2,
            bool deviceOneIsDemoUnit,
            bool deviceTwoIsDemoUnit)
        {
            config1.ThrowIfNull(nameof(config1));
            config2.ThrowIfNull(nameof(config2));

            if (config1.CrosDeviceType != CrosDeviceType.Transmitter &&
                config2.CrosDeviceType != CrosDeviceType.Transmitter)
            {
                return BinauralCompatibilityResult.Compatible;
            }

            // Reaching here means at least one side is a transmitter, so equal types mean both are
            // transmitters.
            if (config1.CrosDeviceType == config2.CrosDeviceType)
            {
                return BinauralCompatibilityResult.IncompatibleCrosTransmitters;
            }

            if (config1.Style != config2.Style)
            {
                return BinauralCompatibilityResult.IncompatibleCrosStyle;
            }

            if (config1.CircuitConfiguration.IsDirectional != config2.CircuitConfiguration.IsDirectional)
            {
                return BinauralCompatibilityResult.IncompatibleCrosDirectionality;
            }

            // Both devices must be CROS eligible, so the argument order does not change the result.
            if (!config1.IsEligibleForCros || !config2.IsEligibleForCros)
            {
                return BinauralCompatibilityResult.IncompatibleProductProfile;
            }

            // A demo unit cannot form a CROS pair with a non-demo unit. The mismatch is reported
            // as IncompatibleProductProfile rather than a CROS-specific result.
            if (deviceOneIsDemoUnit != deviceTwoIsDemoUnit)
            {
                return BinauralCompatibilityResult.IncompatibleProductProfile;
            }

            return BinauralCompatibilityResult.Compatible;
        }

        /// <summary>
        /// Profile strings must match exactly, and equal tiers then pass at once. Because both
        /// profiles are equal past the first check, switching on config1.ProductProfile covers both
        /// devices.
        /// </summary>
        private static BinauralCompatibilityResult AreDeviceProfilesAndTiersCompatible(
            IHearingAidConfiguration config1,
            IHearingAidConfiguration config2,
            bool isPiccolo1,
            bool isPiccolo2)
        {
            if (config1.ProductProfile != config2.ProductProfile)
            {
                return BinauralCompatibilityResult.IncompatibleProductProfile;
            }

            if (config1.Tier == config2.Tier)
            {
                return BinauralCompatibilityResult.Compatible;
            }

            // On Piccolo, different tiers are refused only for the three listed profiles. Any
            // other profile accepts any tier mix.
            if (isPiccolo1)
            {
                switch (config1.ProductProfile)
                {
                    case "Aloe_BR":
                    case "Aloe_BZ":
                    case "Bamboo_BZ":
                        return BinauralCompatibilityResult.IncompatibleProductTier;
                    default:
                        return BinauralCompatibilityResult.Compatible;
                }
            }

            // For the listed profiles, tiers fall into an upper group (Flagship, HighEnd,
            // MidLevel) and a lower group (Economy, EntryLevel, LowEnd). Mixing the two groups
            // fails, two different lower tiers fail, and two different upper tiers pass. For
            // example, Flagship with MidLevel is Compatible, while MidLevel with Economy, or
            // Economy with LowEnd, is IncompatibleProductTier.
            switch (config1.ProductProfile)
            {
                case "Lion":
                case "Nighthawk":
                case "Pig":
                case "Panda":
                case "Queen":
                case "Quail":
                case "Python":
                case "Quokka":
                case "Penguin":
                case "Panther":
                case "Queen Plus":
                case "Quail Plus":
                case "Quokka Plus":

                    if (config1.Tier.IsAnyOf(Tier.Flagship, Tier.HighEnd, Tier.MidLevel) !=
                        config2.Tier.IsAnyOf(Tier.Flagship, Tier.HighEnd, Tier.MidLevel))
                    {
                        return BinauralCompatibilityResult.IncompatibleProductTier;
                    }

                    if (config1.Tier != config2.Tier
                        && config1.Tier.IsAnyOf(Tier.Economy, Tier.EntryLevel, Tier.LowEnd)
                        && config2.Tier.IsAnyOf(Tier.Economy, Tier.EntryLevel, Tier.LowEnd))
                    {
                        return BinauralCompatibilityResult.IncompatibleProductTier;
                    }

                    break;
                default:
                    // Other profiles use the same two tier tests, but only when neither side is a
                    // CROS transmitter. A transmitter pair with matching profiles is accepted here
                    // for any tier mix and is left to CheckCrosCompatibility.
                    if (config1.CrosDeviceType != CrosDeviceType.Transmitter &&
                        config2.CrosDeviceType != CrosDeviceType.Transmitter)
                    {
                        if (config1.Tier.IsAnyOf(Tier.Flagship, Tier.HighEnd, Tier.MidLevel) !=
                            config2.Tier.IsAnyOf(Tier.Flagship, Tier.HighEnd, Tier.MidLevel))
                        {
                            return BinauralCompatibilityResult.IncompatibleProductTier;
                        }

                        if (config1.Tier != config2.Tier
                            && config1.Tier.IsAnyOf(Tier.Economy, Tier.EntryLevel, Tier.LowEnd)
                            && config2.Tier.IsAnyOf(Tier.Economy, Tier.EntryLevel, Tier.LowEnd))
                        {
                            return BinauralCompatibilityResult.IncompatibleProductTier;
                        }
                    }

                    break;
            }

            return BinauralCompatibilityResult.Compatible;
        }

        /// <summary>
        /// Takes the instrument's catalog ID from the marketed configuration and decides in this
        /// order. A blank instrument catalog is allowed, a deny-listed one is refused, and a
        /// mapping that pairs the application with the instrument allows it. An instrument catalog
        /// claimed by any edition is refused, and anything else is allowed. For example,
        /// application 1 reading instrument 5 fails under the Zenrovio key but passes under the
        /// additional TaldaVan key.
        /// </summary>
        public static bool ApplicationCatalogIsAllowedToRead(int applicationCatalogId,
            IMarketedHearingAidConfiguration marketedConfig)
        {
            marketedConfig.ThrowIfNull(nameof(marketedConfig));
            var instrumentCatalogId = marketedConfig.CatalogId;

            if (_blankSupportedCatalogs.Contains(instrumentCatalogId) &&
                !_catalogsThatCanOnlyReadThemselves.Contains(applicationCatalogId))
            {
                return true;
            }

            if (_notAllowedToBeFittedCatalogs.Contains(instrumentCatalogId))
            {
                return false;
            }

            // The key sets are the application side and the value groups are the instrument side.
            // The loop grants access only when a key holding the application ID also lists the
            // instrument's catalog. Several keys may hold the same ID (catalog 1 is in both the
            // Zenrovio set and the TaldaVan non-partner USA set), so every matching entry is tried.
            foreach (var inspireCatalogMapping in _inspireCatalogMappings)
            {
                if (inspireCatalogMapping.Key.Contains(applicationCatalogId))
                {
                    if (inspireCatalogMapping.Value.Any(x => x.Contains(instrumentCatalogId)))
                    {
                        return true;
                    }
                }
            }

            // This loop runs only when no mapping for the application matched. An instrument
            // catalog that any edition claims is denied to everyone else. For example, application
            // 713 reading instrument 5 is refused because 5 appears in the TaldaVan groups.
            foreach (var inspireCatalogMapping in _inspireCatalogMappings)
            {
                if (inspireCatalogMapping.Value.Any(x => x.Contains(instrumentCatalogId)))
                {
                    return false;
                }
            }

            if (_catalogsThatCanOnlyReadThemselves.Contains(applicationCatalogId))
            {
                return false;
            }

            // Reached only for an instrument catalog that no edition group lists. For example,
            // application 999 reading instrument 999 returns true.
            return true; // All else fails, read away. 
        }
    }
}
