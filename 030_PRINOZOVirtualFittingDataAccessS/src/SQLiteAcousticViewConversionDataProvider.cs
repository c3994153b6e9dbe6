/*
 * Reads acoustic conversion spectra for hearing aid configurations from a SQLite real ear modeling
 * database and keeps each result in a named application cache. Each public getter either takes the
 * AMO2 path, which reads a JSON matrix and selects one row by index, or returns a caller-supplied
 * measured spectrum, or falls back to NAL predictions, or builds a parameterized query whose extra
 * filter depends on the style. Private helpers map domain enums to the database's name strings,
 * and GetQueryResult turns the stored DATA text into a Spectrum. The connection provider and the
 * cache are dependency fields that the constructor does not set, so they must be supplied before
 * any getter runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Newtonsoft.Json;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
    /// <summary>
    /// A data provider that provides access to Acoustic View Conversion data, which is stored
    /// in the Melverex database.
    /// </summary>
    public class SQLiteAcousticViewConversionDataProvider : TeldeLia.DataAccess.SQLite.MelverexSQLiteDataProviderBaseBase,
        IAcousticViewConversionDataProvider, IVersionDataProvider
    {
        /// <summary>
        /// Each constant names its own cache inside the shared application cache. Every getter uses
        /// a different key and value type, so two getters must not share a name.
        /// </summary>
        private const string Ha1ToHa2CouplerDifferenceCacheName = "Ha1ToHa2CouplerDifference";
        private const string ResidualCavityCorrectionCacheName = "ResidualCavityCorrection";
        private const string AmoResidualCavityCorrectionCacheName = "AMOResidualCavityCorrection";
        /// <summary>
        /// Cache for the AMO2 real ear coupler difference, keyed by configuration and TALNOMEX
        /// index.
        /// </summary>
        private const string AmoReatCacheName = "AMORealEarCouplerDifference";
        private const string RecdCorrectionCacheName = "RecdCorrection";
        private const string InsertToMoldCacheName = "InsertToMold";
        private const string MicrophoneLocationEffectCacheName = "MicrophoneLocationEffect";
        private const string AmoRealEarUnaidedGainCacheName = "AMORealEarUnaidedGain";
        private const string VentInCacheName = "VentIn";
        private const string AmoVentInCacheName = "AMOVentIn";
        private const string VentOutCacheName = "VentOut";
        private const string AmoVentOutCacheName = "AMOVentOut";
        /// <summary>
        /// Holds whole dictionaries, one for each configuration, on top of the per-entry Vent Out
        /// cache that fills them.
        /// </summary>
        private const string VentOutCorrectionsCacheName = "VentOutCorrections";

        /// <summary>
        /// Constructor flag; when true, GetMicrophoneLocationEffect returns zeros whatever the file
        /// check finds.
        /// </summary>
        private readonly bool _zeroOutMicLocationEffect;
        private readonly INalPredictedRealEarDataProvider _nalPredictedRealEarDataProvider;

        /// <summary>
        /// This interface is used for determining whether the zero out MLE file exists.
        /// </summary>
        private readonly IDirectoryService _directoryService;
        /// <summary>
        /// Required by the constructor, which throws through ThrowIfNull when it is null.
        /// </summary>
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Neither this field nor the cache below is assigned in the constructor. Every query goes
        /// through this provider, so it has to be filled in through the dependency attribute before
        /// any data method is called.
        /// </summary>
        [NeedsDependency]
        private readonly IRealEarModelingSQLiteConnectionProvider _connectionProvider;

        /// <summary>
        /// Every public getter except GetCodeContractVersion and GetRealEarUnaidedGain's non-AMO2
        /// path reads through this cache. A missing cache therefore fails almost every call.
        /// </summary>
        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;
        /// <summary>
        /// Stays null until the first microphone location effect request, then holds the result of
        /// the file check for the lifetime of this instance.
        /// </summary>
        private bool? _isMleOfZeroesRequested;

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteAcousticViewConversionDataProvider"/> class.
        /// </summary>
        /// <param name="dataAccessLogger">The logger for logging database communication.</param>
        /// <param name="zeroOutMicLocationEffect">When true, zero out the mic location effect.</param>
        /// <param name="directoryServiceOverride">The directory service override.</param>
        /// <param name="nalPredictedRealEarDataProviderOverride">The NAL predicted real ear data provider override.</param>
        public SQLiteAcousticViewConversionDataProvider(ICategorizedLogger dataAccessLogger,
            bool zeroOutMicLocationEffect = false, IDirectoryService directoryServiceOverride = null,
            INalPredictedRealEarDataProvider nalPredictedRealEarDataProviderOverride = null)
        {
            // Only the logger is mandatory. The NAL provider and the directory service fall back
            // to defaults when no override is passed, which lets tests inject fakes.
            _categorizedLogger = dataAccessLogger.ThrowIfNull(nameof(dataAccessLogger));
            _zeroOutMicLocationEffect = zeroOutMicLocationEffect;
            _nalPredictedRealEarDataProvider = nalPredictedRealEarDataProviderOverride ?? new NalPredictedRealEarDataProvider(null);
            _directoryService = directoryServiceOverride ?? DirectoryService.Common;
        }

        /// <summary>
        /// Passed as a method group to ExecuteScalar and ExecuteQuery, so a connection is requested
        /// each time a query runs rather than once in the constructor.
        /// </summary>
        private ISQLiteConnection GetSQLiteConnection()
        {
            return _connectionProvider.GetConnection();
        }

        /// <summary>
        /// Reads the single contract major version from EXPORT_VERSION.
        /// </summary>
        public int GetCodeContractVersion()
        {
            // Reads one integer column from the EXPORT_VERSION table as a scalar, with no
            // filtering, and uses it as the database's contract version.
            const string query = @"SELECT exportVersion.CODE_CONTRACT_MAJOR_VERSION
							FROM EXPORT_VERSION exportVersion";

            return ExecuteScalar<int>(GetSQLiteConnection, query);
        }

        /// <summary>
        /// Gets the hearing aid 1 to hearing aid 2 coupler difference.
        /// Should return a Spectrum in the Broadband100 SpectrumDefinition.
        /// Must not return null or throw an exception.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration to get data for.</param>
        /// <param name="bteConnector">The BTE connector to get data for.</param>
        /// <returns>The difference between the hearing aid 1 and hearing aid 2 couplers.</returns>
        public Spectrum GetHearingAid1ToHearingAid2CouplerDifference(IHearingAidConfiguration hearingAidConfiguration,
            BteConnector bteConnector)
        {
            // Results are keyed by the pair of configuration and connector. Non-earhook or non-BTE
            // pairs also get an entry, holding the zero spectrum.
            return _applicationCache
                    .GetCache<Tuple<IHearingAidConfiguration, BteConnector>, Spectrum>(Ha1ToHa2CouplerDifferenceCacheName)
                    .AddOrGetExisting(Tuple.Create(hearingAidConfiguration, bteConnector),
                        () => GetHearingAid1ToHearingAid2CouplerDifferencePrivate(hearingAidConfiguration, bteConnector));
        }

        private Spectrum GetHearingAid1ToHearingAid2CouplerDifferencePrivate(IHearingAidConfiguration hearingAidConfiguration,
            BteConnector bteConnector)
        {
            // Only a BTE with an earhook connector has stored HA1-HA2 data. Every other
            // combination skips the database entirely.
            if (hearingAidConfiguration.ShellCode == ShellCode.BTE && bteConnector.IsEarhook())
            {
                const string query = @"SELECT
					remd.DATA
					FROM HEARING_AID_CONFIGURATION hac
					INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
					INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
					INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
					WHERE remdt.Name = ?
					AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

                // The data type name must match REAL_EAR_MODELING_DATA_TYPE.Name exactly.
                // Parameters bind in order to the two placeholders: type name first, then
                // configuration id.
                const string realEarModelDataName = "HA1-HA2";
                var parameters = new List<object> { realEarModelDataName, hearingAidConfiguration.HearingAidConfigurationId };

                return GetQueryResult(query, parameters.AsArray());
            }

            // A flat correction of zero in every Broadband100 band, so adding it leaves a spectrum
            // unchanged.
            return new Spectrum(Enumerable.Repeat(0.0, SpectrumDefinition.Broadband100.Count), SpectrumDefinition.Broadband100);
        }

        /// <summary>
        /// Gets the residual cavity correction.
        /// This should be a Data/Broadband100 type Spectrum object.
        /// </summary>
        /// <param name="fitDepth">The fit depth for life receiver model type.</param>
        /// <param name="bteConnector">The BTE type of earhook to search for.</param>
        /// <param name="ricReceiverType">The RIC receiver model type to search for.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="useTalnomexBasedAcousticModeling">When true use TALNOMEX Based Acoustic Modeling.</param>
        /// <param name="talnomexBasedAcousticModelingVersionNumber">The TALNOMEX based acoustic modeling version number.</param>
        /// <param name="talnomexBasedAcousticModelingIndex">The TALNOMEX based acoustic modeling index.</param>
        /// <returns>The residual cavity correction.</returns>
        public Spectrum GetResidualCavityCorrection(FitDepth fitDepth, BteConnector bteConnector,
            RicReceiverType ricReceiverType, IHearingAidConfiguration hearingAidConfiguration,
            bool useTalnomexBasedAcousticModeling, int talnomexBasedAcousticModelingVersionNumber,
            int talnomexBasedAcousticModelingIndex)
        {
            // The AMO2 branch returns before the cache below, so its results live in a separate
            // cache keyed only by configuration and index, and fitDepth, connector and receiver
            // type play no part.
            if (useTalnomexBasedAcousticModeling)
            {
                return GetResidualCavityCorrectionForAMO2(hearingAidConfiguration,
                    talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
            }

            // The key holds all four inputs, although each style's query uses at most one of
            // fitDepth, receiver type or connector. The same configuration with a different unused
            // input therefore gets its own entry.
            return _applicationCache
                .GetCache<Tuple<FitDepth, BteConnector, RicReceiverType, IHearingAidConfiguration>, Spectrum>(
                    ResidualCavityCorrectionCacheName)
                .AddOrGetExisting(Tuple.Create(fitDepth, bteConnector, ricReceiverType, hearingAidConfiguration),
                    () => GetResidualCavityCorrectionPrivate(hearingAidConfiguration, fitDepth, bteConnector,
                        ricReceiverType));
        }

        /// <summary>
        /// The base query matches on data type and configuration. LEFT JOINs keep rows that have no
        /// receiver type, acoustic option or fit depth, so the style-specific filter added below
        /// decides which row survives.
        /// </summary>
        private Spectrum GetResidualCavityCorrectionPrivate(IHearingAidConfiguration hearingAidConfiguration,
            FitDepth fitDepth, BteConnector bteConnector, RicReceiverType ricReceiverType)
        {
            // Style data
            var query = @"SELECT
				remd.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				LEFT JOIN REAL_EAR_MODELING_DATA_RECEIVER_TYPE remdrt ON remdrt.REAL_EAR_MODELING_DATA_ID = remd.ID
				LEFT JOIN REAL_EAR_MODELING_DATA_ACOUSTIC_OPTION remdao ON remdao.REAL_EAR_MODELING_DATA_ID = remd.ID
				LEFT JOIN FIT_DEPTH fitDepth ON fitDepth.ID = remd.FIT_DEPTH_ID
				LEFT JOIN RECEIVER_TYPE receiverType ON receiverType.ID = remdrt.RECEIVER_TYPE_ID
				LEFT JOIN ACOUSTIC_OPTION acousticOption ON acousticOption.ID = remdao.ACOUSTIC_OPTION_ID
				WHERE remdt.Name = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            const string realEarModelDataName = "Residual Cavity Correction";
            var shellCode = hearingAidConfiguration.Style.ToShellCode();
            var parameters = new List<object> { realEarModelDataName, hearingAidConfiguration.HearingAidConfigurationId };

            // The style is compared before the shell code, so an ITC style filters by fit depth
            // even if its shell code would have matched one of the later branches. Styles that
            // match no branch get no extra filter and must have exactly one row, otherwise
            // GetQueryResult throws.
            if (hearingAidConfiguration.Style == Style.ITC)
            {
                query += " AND fitDepth.NAME = ?";
                // The three filters append one placeholder each, and the matching parameter is
                // added in the same step, which keeps placeholders and values in the same order.
                parameters.Add(ToMelverexFitDepthName(fitDepth));
            }
            else if (shellCode == ShellCode.RIC)
            {
                query += " AND receiverType.NAME = ?";
                parameters.Add(ToMelverexRicReceiverTypeName(ricReceiverType));
            }
            else if (shellCode == ShellCode.BTE)
            {
                query += " AND acousticOption.NAME = ?";
                parameters.Add(ToMelverexBteConnectorName(bteConnector));
            }

            return GetQueryResult(query, parameters.AsArray());
        }

        private Spectrum GetResidualCavityCorrectionForAMO2(IHearingAidConfiguration hearingAidConfiguration,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            // The cache key leaves out the version number. Only version 0 gets past
            // GetTalnomexBasedAcousticModelingData, so every cached entry comes from version 0.
            return _applicationCache
                .GetCache<Tuple<IHearingAidConfiguration, int>, Spectrum>(AmoResidualCavityCorrectionCacheName)
                .AddOrGetExisting(Tuple.Create(hearingAidConfiguration, talnomexBasedAcousticModelingIndex),
                    () =>
                    {
                        const string realEarModelDataName = "AMO2 Residual Cavity Correction";
                        return GetTalnomexBasedAcousticModelingData(hearingAidConfiguration, realEarModelDataName,
                            talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
                    });
        }

        /// <summary>
        /// Gets the insert real ear coupler difference.
        /// </summary>
        /// <param name="fittingFormula">Formula used for gain calculations.</param>
        /// <param name="birthDate">The patients birth date.</param>
        /// <param name="gender">The patients gender.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="bteConnector">The type of bte ear hook attached.</param>
        /// <param name="fittingFormulaOptions">The fitting formula options.</param>
        /// <param name="useTalnomexBasedAcousticModeling">When true use TALNOMEX Based Acoustic Modeling.</param>
        /// <param name="talnomexBasedAcousticModelingVersionNumber">The TALNOMEX based acoustic modeling version number.</param>
        /// <param name="talnomexBasedAcousticModelingIndex">The TALNOMEX based acoustic modeling index.</param>
        /// <returns>The insert real ear coupler difference.</returns>
        public Spectrum GetInsertRealEarCouplerDifference(FittingFormulaName fittingFormula,
            DateTime birthDate, Gender gender, IHearingAidConfiguration hearingAidConfiguration,
            BteConnector bteConnector, IFittingFormulaOptions fittingFormulaOptions,
            bool useTalnomexBasedAcousticModeling, int talnomexBasedAcousticModelingVersionNumber,
            int talnomexBasedAcousticModelingIndex)
        {
            // Three ways, checked in order: the AMO2 data when requested, then a measured RECD for
            // DSL v5 rules with an ITC datalog or monaural test type, and otherwise the NAL
            // prediction plus the configuration's correction.
            if (useTalnomexBasedAcousticModeling)
            {
                return GetInsertRealEarCouplerDifferenceForAMO2(hearingAidConfiguration,
                    talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
            }

            // A non-null measured RECD is needed, but also one of the two listed types. A measured
            // RECD of any other type falls through to the NAL prediction.
            if (fittingFormula == FittingFormulaName.Dslio5Rule
                && fittingFormulaOptions.RealEarCouplerDifference != null
                && (fittingFormulaOptions.RealEarCouplerDifferenceType == RealEarCouplerDifferenceType.ItcDatalog
                    || fittingFormulaOptions.RealEarCouplerDifferenceType ==
                    RealEarCouplerDifferenceType.MonauralTest))
            {
                return GetDslioInsertRealEarCouplerDifference(hearingAidConfiguration, fittingFormulaOptions);
            }

            // Base RECD
            var insertRealEarCouplerDifference = _nalPredictedRealEarDataProvider.GetInsertRealEarCouplerDifference(
                birthDate, gender);

            // Adjust RECD
            var recdCorrection = GetRealEarCouplerDifferenceCorrection(hearingAidConfiguration)
                .AdaptWithInterpolation(insertRealEarCouplerDifference.Definition);
            // The correction is first interpolated onto the base spectrum's definition so the two
            // can be added band by band. For example, a base of 10 and a correction of -2 in the
            // same band give 8.
            return insertRealEarCouplerDifference + recdCorrection;
        }

        /// <summary>
        /// This method makes the necessary transformations to the RECD to get it ready for use in fitting hearing aids in our software.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="fittingFormulaOptions">The fitting formula options.</param>
        private Spectrum GetDslioInsertRealEarCouplerDifference(IHearingAidConfiguration hearingAidConfiguration,
            IFittingFormulaOptions fittingFormulaOptions)
        {
            // Repeats the null check from the caller, so a direct call still fails early with the
            // property's name.
            fittingFormulaOptions.RealEarCouplerDifference.ThrowIfNull(nameof(fittingFormulaOptions.RealEarCouplerDifference));

            if (hearingAidConfiguration.Style.ToShellCode() == ShellCode.BTE)
            {
                throw new NotImplementedException("This logic needs to be implemented for BTEs once they are added to PRINOZO/Pro Fit.");
            }

            // The fixed correction below is defined on the DSL v5 input definition. A measured
            // RECD with no definition of its own is assumed to use that same definition.
            var inputSpectrumDefinition = fittingFormulaOptions.DSLv5InputSpectrumDefinition;
            var measuredRecdDefinition = fittingFormulaOptions.RealEarCouplerDifference.Definition ?? inputSpectrumDefinition;
            var insertRealEarCouplerDifference = fittingFormulaOptions.RealEarCouplerDifference;

            // Only ITC datalog data is corrected. A monaural test RECD is returned exactly as
            // supplied.
            if (fittingFormulaOptions.RealEarCouplerDifferenceType == RealEarCouplerDifferenceType.ItcDatalog)
            {
                var correction = new Spectrum(new[] { 0, 0, -0.3, -1, -2.8, -3.8, -2.4, -2.2, -5.1, -9.98 }, inputSpectrumDefinition);
                // The correction is interpolated onto the measured definition and then subtracted,
                // so negative entries raise the RECD. For example, a band measured at 5 where the
                // correction is -1 becomes 5 - (-1) = 6.
                insertRealEarCouplerDifference -= correction.AdaptWithInterpolation(measuredRecdDefinition);
            }

            return insertRealEarCouplerDifference;
        }

        private Spectrum GetInsertRealEarCouplerDifferenceForAMO2(IHearingAidConfiguration hearingAidConfiguration,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            // Same pattern as the other AMO2 getters: the cache is keyed by configuration and
            // TALNOMEX index, and the version check happens inside the factory.
            return _applicationCache
                 .GetCache<Tuple<IHearingAidConfiguration, int>, Spectrum>(AmoReatCacheName)
                 .AddOrGetExisting(Tuple.Create(hearingAidConfiguration, talnomexBasedAcousticModelingIndex),
                     () =>
                     {
                         const string realEarModelDataName = "AMO2 Real Ear Coupler Difference";
                         return GetTalnomexBasedAcousticModelingData(hearingAidConfiguration, realEarModelDataName,
                             talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
                     });
        }

        /// <summary>
        /// Gets the real ear coupler difference correction.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        public Spectrum GetRealEarCouplerDifferenceCorrection(IHearingAidConfiguration hearingAidConfiguration)
        {
            // Public, and also used inside GetInsertRealEarCouplerDifference. Both share this one
            // cache entry for each configuration.
            return _applicationCache
                .GetCache<IHearingAidConfiguration, Spectrum>(RecdCorrectionCacheName)
                .AddOrGetExisting(hearingAidConfiguration,
                    () => GetRecdCorrectionPrivate(hearingAidConfiguration));
        }

        private Spectrum GetRecdCorrectionPrivate(IHearingAidConfiguration hearingAidConfiguration)
        {
            const string query = @"SELECT
				remd.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				WHERE remdt.Name = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            const string realEarModelDataName = "RECD Correction";
            var parameters = new List<object> { realEarModelDataName, hearingAidConfiguration.HearingAidConfigurationId };
            return GetQueryResult(query, parameters.AsArray());
        }

        /// <summary>
        /// Gets the insert to mold.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        public Spectrum GetInsertToMold(IHearingAidConfiguration hearingAidConfiguration)
        {
            return _applicationCache
                .GetCache<IHearingAidConfiguration, Spectrum>(InsertToMoldCacheName)
                .AddOrGetExisting(hearingAidConfiguration,
                    () => GetInsertToMoldPrivate(hearingAidConfiguration));
        }

        private Spectrum GetInsertToMoldPrivate(IHearingAidConfiguration hearingAidConfiguration)
        {
            // Only BTE shells have tip-to-mold data. Every other shell gets zeros in Broadband80,
            // whereas the coupler difference getter uses Broadband100 for its zeros.
            if (hearingAidConfiguration.Style.ToShellCode() != ShellCode.BTE)
            {
                return new Spectrum(Enumerable.Repeat(0.0, SpectrumDefinition.Broadband80.Count), SpectrumDefinition.Broadband80);
            }

            const string query = @"SELECT
				remd.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				WHERE remdt.Name = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            const string realEarModelDataName = "TipToMold";
            var parameters = new List<object> { realEarModelDataName, hearingAidConfiguration.HearingAidConfigurationId };
            return GetQueryResult(query, parameters.AsArray());
        }

        #region Microphone Location Effect

        /// <summary>
        /// Gets the microphone location effect.
        /// </summary>
        /// <param name="fitDepth">The fit depth.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        public Spectrum GetMicrophoneLocationEffect(FitDepth fitDepth, IHearingAidConfiguration hearingAidConfiguration)
        {
            // Checked before the cache, so turning zeroing on never stores a zero spectrum in the
            // MLE cache. The zeros are built fresh on each call.
            if (IsMleOfZeroesRequested)
            {
                return new Spectrum(Enumerable.Repeat(0.0, 100), SpectrumDefinition.Broadband100);
            }

            return _applicationCache
                    .GetCache<Tuple<FitDepth, IHearingAidConfiguration>, Spectrum>(MicrophoneLocationEffectCacheName)
                    .AddOrGetExisting(Tuple.Create(fitDepth, hearingAidConfiguration),
                        () => GetMicrophoneLocationEffectPrivate(hearingAidConfiguration, fitDepth));
        }

        /// <summary>
        /// The file check runs once on first use and its result is remembered. Because the ?? part
        /// is evaluated first, the file is checked even when the constructor flag is already true.
        /// </summary>
        private bool IsMleOfZeroesRequested
            => (_isMleOfZeroesRequested
                    ?? (_isMleOfZeroesRequested =
                        _directoryService.FileExists(_directoryService.CombinePath(_directoryService.GetMyDocumentsDirectory(),
                            "ZeroOutMle.txt"))).Value)
                || _zeroOutMicLocationEffect;

        private Spectrum GetMicrophoneLocationEffectPrivate(IHearingAidConfiguration hearingAidConfiguration,
            FitDepth fitDepth)
        {
            // Style data
            var query = @"SELECT
				remd.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				LEFT JOIN FIT_DEPTH fitDepth ON fitDepth.ID = remd.FIT_DEPTH_ID
				WHERE remdt.Name = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            const string realEarModelDataName = "Microphone Location Effect";
            var parameters = new List<object> { realEarModelDataName, hearingAidConfiguration.HearingAidConfigurationId };

            // Only an ITC style narrows the query by fit depth. For other styles fitDepth is still
            // part of the cache key but never reaches the query.
            if (hearingAidConfiguration.Style == Style.ITC)
            {
                query += " AND fitDepth.NAME = ?";
                parameters.Add(ToMelverexFitDepthName(fitDepth));
            }

            return GetQueryResult(query, parameters.AsArray());
        }

        #endregion

        /// <summary>
        /// Gets the real ear unaided gain.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="fittingFormula">The fitting formula to use.</param>
        /// <param name="birthDate">The patients birth date.</param>
        /// <param name="gender">The patients gender.</param>
        /// <param name="fittingFormulaOptions">The fitting formula options.</param>
        /// <param name="useTalnomexBasedAcousticModeling">When true use TALNOMEX Based Acoustic Modeling.</param>
        /// <param name="talnomexBasedAcousticModelingVersionNumber">The TALNOMEX based acoustic modeling version number.</param>
        /// <param name="talnomexBasedAcousticModelingIndex">The TALNOMEX based acoustic modeling index.</param>
        /// <returns>The real ear unaided gain.</returns>
        public Spectrum GetRealEarUnaidedGain(IHearingAidConfiguration hearingAidConfiguration,
            FittingFormulaName fittingFormula, DateTime birthDate, Gender gender,
            IFittingFormulaOptions fittingFormulaOptions, bool useTalnomexBasedAcousticModeling,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            if (useTalnomexBasedAcousticModeling)
            {
                return GetRealEarUnaidedGainForAMO2(hearingAidConfiguration, talnomexBasedAcousticModelingVersionNumber,
                    talnomexBasedAcousticModelingIndex);
            }

            // A supplied REUG is used directly for DSL v5 rules when its type is anything other
            // than NAL. A null REUG or a NAL type falls back to the NAL prediction.
            if (fittingFormula == FittingFormulaName.Dslio5Rule
                && fittingFormulaOptions.RealEarUnaidedGain != null
                && fittingFormulaOptions.RealEarUnaidedGainType != RealEarUnaidedGainType.Nal)
            {
                return fittingFormulaOptions.RealEarUnaidedGain;
            }

            // This path is not cached here. Each call asks the NAL provider again.
            return _nalPredictedRealEarDataProvider.GetRealEarUnaidedGain(birthDate, gender);
        }

        private Spectrum GetRealEarUnaidedGainForAMO2(IHearingAidConfiguration hearingAidConfiguration,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            return _applicationCache
                    .GetCache<Tuple<IHearingAidConfiguration, int>, Spectrum>(AmoRealEarUnaidedGainCacheName)
                    .AddOrGetExisting(Tuple.Create(hearingAidConfiguration, talnomexBasedAcousticModelingIndex),
                        () =>
                        {
                            const string realEarModelDataName = "AMO2 Real Ear Unaided Gain";
                            return GetTalnomexBasedAcousticModelingData(hearingAidConfiguration, realEarModelDataName,
                                talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
                        });
        }

        /// <summary>
        /// Gets the vent in.
        /// </summary>
        /// <param name="modelingVent">The modeling vent.</param>
        /// <param name="earbud">The earbud.</param>
        /// <param name="earpiece">The earpiece.</param>
        /// <param name="ricReceiverType">Type of the ric receiver.</param>
        /// <param name="bteConnector">The BTE connector.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="useTalnomexBasedAcousticModeling">When true use TALNOMEX Based Acoustic Modeling.</param>
        /// <param name="talnomexBasedAcousticModelingVersionNumber">The TALNOMEX based acoustic modeling version number.</param>
        /// <param name="talnomexBasedAcousticModelingIndex">The TALNOMEX based acoustic modeling index.</param>
        /// <returns>The vent in.</returns>
        public Spectrum GetVentIn(ModelingVent modelingVent, Earbud earbud, Earpiece earpiece,
            RicReceiverType ricReceiverType, BteConnector bteConnector, IHearingAidConfiguration hearingAidConfiguration,
            bool useTalnomexBasedAcousticModeling, int talnomexBasedAcousticModelingVersionNumber,
            int talnomexBasedAcousticModelingIndex)
        {
            if (useTalnomexBasedAcousticModeling)
            {
                return GetVentInForAMO2(hearingAidConfiguration, talnomexBasedAcousticModelingVersionNumber,
                    talnomexBasedAcousticModelingIndex);
            }

            // The cache is keyed by the derived acoustic option name, not by the raw vent inputs,
            // so different input combinations that map to the same name share one entry.
            var cache = _applicationCache
                .GetCache<Tuple<string, IHearingAidConfiguration>, Spectrum>(VentInCacheName);
            // The name is worked out before the cache lookup, so an unsupported style or connector
            // throws here, before any cache entry is added.
            var acousticOptionName = ToMelverexAcousticOptionName(modelingVent, earbud, earpiece,
                hearingAidConfiguration.Style, ricReceiverType, bteConnector);

            return cache
                .AddOrGetExisting(Tuple.Create(acousticOptionName, hearingAidConfiguration),
                    () => GetVentInPrivate(acousticOptionName, hearingAidConfiguration));
        }

        private Spectrum GetVentInPrivate(string melverexAcousticOptionName, IHearingAidConfiguration hearingAidConfiguration)
        {
            // INNER JOINs on acoustic option mean data with no acoustic option row is never
            // matched. Parameters bind in the order type name, option name, configuration id.
            const string query = @"SELECT
				remd.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				INNER JOIN REAL_EAR_MODELING_DATA_ACOUSTIC_OPTION remdao ON remdao.REAL_EAR_MODELING_DATA_ID = remd.ID
				INNER JOIN ACOUSTIC_OPTION acousticOption ON acousticOption.ID = remdao.ACOUSTIC_OPTION_ID
				WHERE remdt.Name = ?
				AND acousticOption.NAME = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            const string realEarModelDataName = "Vent In";
            var parameters = new List<object> { realEarModelDataName, melverexAcousticOptionName, hearingAidConfiguration.HearingAidConfigurationId };

            return GetQueryResult(query, parameters.AsArray());
        }

        private Spectrum GetVentInForAMO2(IHearingAidConfiguration hearingAidConfiguration,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            return _applicationCache
                    .GetCache<Tuple<IHearingAidConfiguration, int>, Spectrum>(AmoVentInCacheName)
                    .AddOrGetExisting(Tuple.Create(hearingAidConfiguration, talnomexBasedAcousticModelingIndex),
                        () =>
                        {
                            const string realEarModelDataName = "AMO2 Vent In";
                            return GetTalnomexBasedAcousticModelingData(hearingAidConfiguration, realEarModelDataName,
                                talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
                        });
        }

        /// <summary>
        /// Gets the vent out.
        /// </summary>
        /// <param name="modelingVent">The modeling vent.</param>
        /// <param name="earbud">The earbud.</param>
        /// <param name="earpiece">The earpiece.</param>
        /// <param name="ricReceiverType">Type of the ric receiver.</param>
        /// <param name="bteConnector">The BTE connector.</param>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <param name="useTalnomexBasedAcousticModeling">When true use TALNOMEX Based Acoustic Modeling.</param>
        /// <param name="talnomexBasedAcousticModelingVersionNumber">The TALNOMEX based acoustic modeling version number.</param>
        /// <param name="talnomexBasedAcousticModelingIndex">The TALNOMEX based acoustic modeling index.</param>
        /// <returns>The vent out.</returns>
        public Spectrum GetVentOut(ModelingVent modelingVent, Earbud earbud, Earpiece earpiece,
            RicReceiverType ricReceiverType, BteConnector bteConnector, IHearingAidConfiguration hearingAidConfiguration,
            bool useTalnomexBasedAcousticModeling, int talnomexBasedAcousticModelingVersionNumber,
            int talnomexBasedAcousticModelingIndex)
        {
            if (useTalnomexBasedAcousticModeling)
            {
                return GetVentOutForAMO2(hearingAidConfiguration, talnomexBasedAcousticModelingVersionNumber,
                    talnomexBasedAcousticModelingIndex);
            }

            // Mirrors GetVentIn, with its own cache and the Vent Out data type.
            var cache = _applicationCache
                .GetCache<Tuple<string, IHearingAidConfiguration>, Spectrum>(VentOutCacheName);
            var acousticOptionName = ToMelverexAcousticOptionName(modelingVent, earbud, earpiece,
                hearingAidConfiguration.Style, ricReceiverType, bteConnector);
            return cache
                .AddOrGetExisting(Tuple.Create(acousticOptionName, hearingAidConfiguration),
                    () => GetVentOutPrivate(acousticOptionName, hearingAidConfiguration));
        }

        private Spectrum GetVentOutPrivate(string melverexAcousticOptionName, IHearingAidConfiguration hearingAidConfiguration)
        {
            // Same query shape as Vent In, but with a different type name.
            const string query = @"SELECT
				remd.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remdhac ON remdhac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remd ON remd.ID = remdhac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				INNER JOIN REAL_EAR_MODELING_DATA_ACOUSTIC_OPTION remdao ON remdao.REAL_EAR_MODELING_DATA_ID = remd.ID
				INNER JOIN ACOUSTIC_OPTION acousticOption ON acousticOption.ID = remdao.ACOUSTIC_OPTION_ID
				WHERE remdt.Name = ?
				AND acousticOption.NAME = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            const string realEarModelDataName = "Vent Out";
            var parameters = new List<object> { realEarModelDataName, melverexAcousticOptionName, hearingAidConfiguration.HearingAidConfigurationId };

            return GetQueryResult(query, parameters.AsArray());
        }

        private Spectrum GetVentOutForAMO2(IHearingAidConfiguration hearingAidConfiguration,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            return _applicationCache
                    .GetCache<Tuple<IHearingAidConfiguration, int>, Spectrum>(AmoVentOutCacheName)
                    .AddOrGetExisting(Tuple.Create(hearingAidConfiguration, talnomexBasedAcousticModelingIndex),
                        () =>
                        {
                            const string realEarModelDataName = "AMO2 Vent Out";
                            return GetTalnomexBasedAcousticModelingData(hearingAidConfiguration, realEarModelDataName,
                                talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex);
                        });
        }

        /// <summary>
        /// Gets the vent out corrections.
        /// Should return a dictionary where each value is
        /// a Data/Broadband100 type Spectrum object.
        /// </summary>
        /// <returns>The vent out corrections</returns>
        public IReadOnlyDictionary<VentVectorRic, Spectrum> GetVentOutCorrections(IHearingAidConfiguration hearingAidConfiguration)
        {
            return _applicationCache
                .GetCache<IHearingAidConfiguration, IReadOnlyDictionary<VentVectorRic, Spectrum>>(VentOutCorrectionsCacheName)
                .AddOrGetExisting(hearingAidConfiguration, () => GetVentOutCorrectionsPrivate(hearingAidConfiguration));
        }

        private IReadOnlyDictionary<VentVectorRic, Spectrum> GetVentOutCorrectionsPrivate(IHearingAidConfiguration hearingAidConfiguration)
        {
            // Only RIC styles are supported. Every RIC vent vector is expanded into its earbud,
            // vent, receiver and earpiece, then read through GetVentOut with TALNOMEX switched off.
            // Because that call goes through the Vent Out cache, this dictionary is also cached
            // separately.
            if (hearingAidConfiguration.Style.ToShellCode() == ShellCode.RIC)
            {
                // Holds one entry for each enum value, because the loop below fills every
                // VentVectorRic in turn.
                var ventOutCorrectionDictionary = new Dictionary<VentVectorRic, Spectrum>();
                // Makes one database read for each vent vector that is not already in the Vent Out
                // cache. A vector that GetVentOut cannot resolve throws and aborts the whole
                // dictionary.
                foreach (var ricVentVector in (VentVectorRic[])Enum.GetValues(typeof(VentVectorRic)))
                {
                    // Determine the equivalent to the RIC acoustic option name using the corresponding constituents
                    var (earbud, modelingVent, ricReceiverType) = VentVector.LookupAcousticConfigurationRic(ricVentVector);
                    var earpiece = VentVector.LookupRicEarpiece(ricVentVector);

                    // The BTE connector is passed as null. That is valid only because the RIC
                    // branch of ToMelverexAcousticOptionName never reads it.
                    ventOutCorrectionDictionary[ricVentVector] = GetVentOut(modelingVent, earbud, earpiece, ricReceiverType,
                        null, hearingAidConfiguration, false, 0, 0);
                }

                return ventOutCorrectionDictionary;
            }

            // Non-RIC styles throw rather than return an empty dictionary, and nothing is cached
            // for them.
            throw new ArgumentException(FormattableString.Invariant($"The style {hearingAidConfiguration.Style} is not supported for vent correction dictionary retrieval."));
        }

        #region Melverex Naming Utilities

        private Spectrum GetTalnomexBasedAcousticModelingData(IHearingAidConfiguration hearingAidConfiguration,
            string melverexRealEarModelingDataTypeName, int talnomexBasedAcousticModelingVersionNumber,
            int talnomexBasedAcousticModelingIndex)
        {
            // Only version 0 is accepted. Any other number throws before a query is built.
            if (talnomexBasedAcousticModelingVersionNumber != 0)
            {
                throw new ArgumentOutOfRangeException($"AMO2 data version {talnomexBasedAcousticModelingVersionNumber} is not supported.");
            }

            const string query = @"SELECT
				remData.DATA
				FROM HEARING_AID_CONFIGURATION hac
				INNER JOIN REAL_EAR_MODELING_DATA_HEARING_AID_CONFIGURATION remHac ON remHac.HEARING_AID_CONFIGURATION_ID = hac.ID
				INNER JOIN REAL_EAR_MODELING_DATA remData ON remData.ID = remHac.REAL_EAR_MODELING_DATA_ID
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remDataType ON remDataType.ID = remData.REAL_EAR_MODELING_DATA_TYPE_ID
				WHERE remDataType.Name = ?
				AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?";

            var parameters = new List<object> { melverexRealEarModelingDataTypeName, hearingAidConfiguration.HearingAidConfigurationId };

            // Uses the matrix overload of GetQueryResult, which treats DATA as JSON rows rather
            // than comma-separated values.
            return GetQueryResult(query, talnomexBasedAcousticModelingIndex, parameters.AsArray());
        }

        private static string ToMelverexBteConnectorName(BteConnector bteConnector)
        {
            // Maps three connectors to their database names. Any other value throws
            // ArgumentOutOfRangeException with the value in the message.
            if (bteConnector == BteConnector.AdultEarhook)
            {
                return "Adult Earhook";
            }

            if (bteConnector == BteConnector.PediatricEarhook)
            {
                return "Pediatric Earhook";
            }

            if (bteConnector == BteConnector.ThinTube)
            {
                return "Thin Tube Long (4)";
            }

            throw new ArgumentOutOfRangeException(nameof(bteConnector),
                "BTE connector is not supported: " + (string)bteConnector);
        }

        private static string ToMelverexAcousticOptionName(ModelingVent modelingVent, Earbud earbud, Earpiece earpiece,
            Style style, RicReceiverType ricReceiverType, BteConnector bteConnector)
        {
            // The checks run in order RIC, ITC shell, custom product type, BTE. Because ITC shells
            // are tested before the custom branch, they use the stock CIC vent vector name and not
            // the vent name.
            if (style.ToShellCode() == ShellCode.RIC)
            {
                return VentVector.LookupVentVectorRic(earbud, modelingVent, earpiece, ricReceiverType).ToString();
            }

            if (style.ToShellCode() == ShellCode.ITC)
            {
                return VentVector.LookupVentVectorStockCic(earbud).ToString();
            }

            // Melverex consolidated acoustic options so that ITC, ITE, and CIC share the same parameters
            if (style.ToShellCode().ToProductType() == ProductType.Custom)
            {

                // Occluded gets a prefixed name. Every other custom vent uses the enum's own name
                // as the acoustic option name.
                if (modelingVent == ModelingVent.Occluded)
                {
                    return "CustomOccluded";
                }

                return modelingVent.ToString();
            }

            if (style.ToShellCode() == ShellCode.BTE)
            {
                return VentVector.LookupVentVectorBte(bteConnector, earpiece, modelingVent, earbud).ToString();
            }

            // Reached only for styles whose shell code matched none of the branches above.
            throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Style {style} is not supported"));
        }

        /// <summary>
        /// Maps four receiver types to their database names. Any other value throws, which makes a
        /// RIC residual cavity correction fail.
        /// </summary>
        private static string ToMelverexRicReceiverTypeName(RicReceiverType ricReceiverType)
        {
            if (ricReceiverType == RicReceiverType.Stock)
            {
                return "Stock";
            }

            if (ricReceiverType == RicReceiverType.CustomAP)
            {
                return "Custom";
            }

            if (ricReceiverType == RicReceiverType.CustomHealthable)
            {
                return "Custom Healthable";
            }

            if (ricReceiverType == RicReceiverType.StockWithMic)
            {
                return "Stock With Mic";
            }

            throw new ArgumentOutOfRangeException(nameof(ricReceiverType),
                "RIC receiver type is not supported: " + (string)ricReceiverType);
        }

        /// <summary>
        /// Returns the exact strings stored in FIT_DEPTH.NAME, which the queries compare for
        /// equality, so these literals must match the database.
        /// </summary>
        private static string ToMelverexFitDepthName(FitDepth fitDepth)
        {
            if (fitDepth == FitDepth.Aperture)
            {
                return "Aperature";
            }

            if (fitDepth == FitDepth.FirstBend)
            {
                return "First Bend";
            }

            if (fitDepth == FitDepth.SecondBend)
            {
                return "Second Bend";
            }

            throw new ArgumentOutOfRangeException(nameof(fitDepth),
                "Fit depth is not supported: " + (string)fitDepth);
        }

        #endregion

        /// <summary>
        /// SingleOrDefault throws if more than one row matches, and a null result covers the no-row
        /// case. Either way an ambiguous or missing query fails rather than picking a row.
        /// </summary>
        private Spectrum GetQueryResult(string query, params object[] args)
        {
            // Get the Data for the selected values
            var result =
                ExecuteQuery<SQLiteModelMeasurementProvider.MelverexSpectrumRecord>(GetSQLiteConnection, query, args)
                    .SingleOrDefault();

            if (result == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Query did not return the expected result {query}"));
            }

            var values = result.Data.Split(',')
                .Select(x => Convert.ToDouble(x.Trim(), CultureInfo.InvariantCulture)).AsArray();

            SpectrumDefinition spectrumDefinition;
            // The definition is chosen by count alone: exactly 80 values give Broadband80 and
            // exactly 100 give Broadband100. The two-value example above would throw below.
            if (values.Length == 80)
            {
                spectrumDefinition = SpectrumDefinition.Broadband80;
            }
            else if (values.Length == 100)
            {
                spectrumDefinition = SpectrumDefinition.Broadband100;
            }
            else
            {
                throw new InvalidOperationException("The Data returned is not in a known format. It has " +
                                                    values.Length + " values.");
            }

            return new Spectrum(values, spectrumDefinition);
        }

        /// <summary>
        /// Shares the single-row check with the other overload, but the DATA column holds a JSON
        /// matrix instead of a comma list.
        /// </summary>
        private Spectrum GetQueryResult(string query, int matrixRowIndex, params object[] args)
        {
            // Get the Data for the selected values
            var result =
                ExecuteQuery<SQLiteModelMeasurementProvider.MelverexSpectrumRecord>(GetSQLiteConnection, query, args)
                    .SingleOrDefault();

            if (result == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Query did not return the expected result {query}"));
            }

            // AMO2 data is stored as a JSON array of rows, and the TALNOMEX index picks one row. Every
            // row is read as Broadband100, whatever its length. An index outside the rows throws
            // ArgumentOutOfRangeException from the list indexer, not a query error.
            var resultMatrix = JsonConvert.DeserializeObject<List<List<double>>>(result.Data);
            // For example, Data "[[1,2],[3,4]]" with index 1 selects [3,4] as the spectrum values.
            var resultVector = resultMatrix[matrixRowIndex];

            return new Spectrum(resultVector, SpectrumDefinition.Broadband100);
        }
    }
}
