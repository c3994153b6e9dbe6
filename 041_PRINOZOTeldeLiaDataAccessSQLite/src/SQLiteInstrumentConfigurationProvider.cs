/*
 * Answers hearing-aid configuration questions from SQLite product databases through two query
 * paths. The outer provider uses the master connection for configuration, marketing, catalog and
 * program lookups. A nested provider on the segment base class handles firmware, LPI-version,
 * hardware-parameter-set-style, design and product-circuit-code lookups through the segment
 * connection, and several outer methods simply pass calls through to it. Methods that span
 * programs first read the Piccolo release programs from the master database, then run the segment
 * query for each program in parallel and merge the results under a lock or in concurrent
 * collections. Collection lookups mostly return null instead of an empty collection, scalar id
 * lookups report 0 as null, and battery data comes from tables written in code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.Common.ComponentFramework;
using System.Globalization;
using System.IO;

using PRINOZO.TeldeLia.Definition ;
using PRINOZO.TeldeLia.Definition.ProductStructures ;

using protobuf = global::ProtoBuf ;
using System.Collections.Concurrent ;
using System.Threading.Tasks ;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Encryption;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	/// <summary>
	/// Both base-class query helpers take the SQL first and bind the trailing arguments to the ?
	/// placeholders in order. Any change to a query must keep its placeholders and argument lists
	/// in step.
	/// </summary>
	public class SQLiteInstrumentConfigurationProvider : SQLiteDataProviderBase, IInstrumentConfigurationProvider
	{
		/// <summary>
		/// Nothing in this class assigns this field; it stays null until it is set from outside.
		/// Every master-database query goes through it by way of ConnectionProvider.
		/// </summary>
		[NeedsDependency]
		private readonly IMelverexMasterSQLiteConnectionProvider _connectionProvider = null ;
		/// <summary>
		/// Used only for the data-version file path and the standalone firmware check in
		/// IsConfigurationSupported. Like the connection provider, it is never assigned here.
		/// </summary>
		[NeedsDependency]
		private readonly ICommonDataPath _commonDataPath = null ;

		/// <summary>
		/// Lists each distinct release program that has at least one configuration with IS_PICCOLO
		/// = 1, in release order. GetAllHearingAidConfigurationsForLpiVersion and
		/// GetAllProductCircuitCodes run this query on the master connection to decide which
		/// programs to query on the segment side.
		/// </summary>
		private const string PiccoloProgramQuery = @"
				SELECT DISTINCT PROGRAM.NAME AS Program
				FROM HEARING_AID_CONFIGURATION
					 INNER JOIN PROGRAM ON HEARING_AID_CONFIGURATION.RELEASE_PROGRAM_ID = PROGRAM.ID
				WHERE IS_PICCOLO = 1
				ORDER BY PROGRAM.RELEASE_ORDER
				";

		/// <summary>
		/// Created when the outer provider is created, and then shared by every delegating method
		/// and by the parallel loops below. Its own connection field is marked for injection, so it
		/// cannot run queries until that field has been filled in.
		/// </summary>
		[SubMembersNeedDependencies]
		private readonly SQLiteSegmentInstrumentConfigurationProvider _melverexSegmentInstrumentConfigurationProvider
			= new SQLiteSegmentInstrumentConfigurationProvider();

		/// <summary>
		/// Its ExecuteQuery calls take one leading argument before the SQL: a configuration id or a
		/// program name. Only the arguments after the SQL fill placeholders. For example,
		/// LookupMappedFirmwareConfigurationForFirmware passes a configuration id as the leading
		/// argument, but the query filters only on the firmware release value.
		/// </summary>
		private class SQLiteSegmentInstrumentConfigurationProvider : MelverexSegmentSQLiteDataProviderBase
		{
			[NeedsDependency]
			private readonly IMelverexSegmentSQLiteConnectionProvider _melverexSegmentSqLiteConnectionProvider = null ;

			/// <summary>
			/// Gives the segment base class its connection. Before injection this returns null.
			/// </summary>
			protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider
				=> _melverexSegmentSqLiteConnectionProvider;

			/// <summary>
			/// Uses one of two query shapes. With no LPI version, it lists every firmware
			/// configuration string mapped to the configuration, newest first. With an LPI version,
			/// it also joins the LPI versions that each firmware configuration supports, so one
			/// firmware configuration can yield several rows, one per LPI version.
			/// </summary>
			public ConfigurationSupportResult IsConfigurationSupported(int? hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion,
				ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion = null) {
				var sql = (logicalParameterInterfaceVersion == null) ?
					@"
							SELECT
								fwConfig.FIRMWARE_CONFIGURATION_STRING as FirmwareConfigurationString
							FROM HEARING_AID_CONFIGURATION haConfig
								INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION configMap
									ON haConfig.ID = configMap.HEARING_AID_CONFIGURATION_ID
								INNER JOIN FIRMWARE_CONFIGURATION fwConfig
									ON configMap.FIRMWARE_CONFIGURATION_ID = fwConfig.ID
							WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
							ORDER BY fwConfig.SORTABLE_VERSION_BIG_INT DESC
						"
					:
					@"
							SELECT
								fwConfig.FIRMWARE_CONFIGURATION_STRING as FirmwareConfigurationString,
								lpiVersion.LPI_VERSION_BIG_INT as LogicalParameterInterfaceVersionInt64
							FROM HEARING_AID_CONFIGURATION haConfig

								INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION configMap
									ON haConfig.ID = configMap.HEARING_AID_CONFIGURATION_ID
								INNER JOIN FIRMWARE_CONFIGURATION fwConfig
									ON configMap.FIRMWARE_CONFIGURATION_ID = fwConfig.ID

								INNER JOIN SUPPORTED_LPI_VERSION lpiMap
									ON configMap.FIRMWARE_CONFIGURATION_ID = lpiMap.FIRMWARE_CONFIGURATION_ID
								INNER JOIN LPI_VERSION lpiVersion
									ON lpiMap.LPI_VERSION_ID = lpiVersion.ID

							WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
						";

				// Starts as InvalidConfiguration. This value survives only if the query raises
				// InvalidDataException.
				var isConfigurationSupported = ConfigurationSupportResult.InvalidConfiguration;
				// A missing id or an id of 0 is rejected before any query runs. The legacy-key
				// overload of IsConfigurationSupported relies on this, because its id lookup
				// yields null when nothing matches.
				if (hearingAidConfigurationId == null || hearingAidConfigurationId.Value == 0) {
					return ConfigurationSupportResult.InvalidConfiguration;
				}
				try {
					// The id appears twice: first as the segment argument, then as the value bound
					// to the single ? in either query.
					var firmwareConfigurationVersionData = ExecuteQuery<FirmwareConfigDataRecord>(hearingAidConfigurationId.Value, sql, hearingAidConfigurationId.Value);

					// Without an LPI version, the configuration is supported if any stored string
					// parses and the requested version is fitting-compatible with it. Unparsable
					// strings are skipped, not rejected. With an LPI version, both string forms
					// must match a row exactly, and SingleOrDefault throws
					// InvalidOperationException if two rows match.
					var isSupported = (logicalParameterInterfaceVersion == null)
						? firmwareConfigurationVersionData.Any(d =>
							(FirmwareConfigurationVersion.TryParse(d.FirmwareConfigurationString, out var availableVersion) &&
							firmwareConfigurationVersion.GetIsFirmwareConfigurationFittingCompatibleWith(availableVersion)))
						: firmwareConfigurationVersionData.SingleOrDefault(d =>
							d.FirmwareConfiguration.String == firmwareConfigurationVersion.String &&
							d.LogicalParameterInterfaceVersion.String == logicalParameterInterfaceVersion.ToString())
						!= null;

					// An empty result gives NotSupported, not InvalidConfiguration. The outer
					// overload depends on this, because only NotSupported can be promoted to
					// Supported.
					isConfigurationSupported = isSupported ? ConfigurationSupportResult.Supported : ConfigurationSupportResult.NotSupported;
				} catch (InvalidDataException) {
					isConfigurationSupported = ConfigurationSupportResult.InvalidConfiguration;
				}
				return isConfigurationSupported;
			}

			/// <summary>
			/// Every part of the key must match: configuration id, ear side, CROS device type and
			/// style name. The style join checks both the design and the dynamic configuration's
			/// own style link, so a style the design offers only on another dynamic row does not
			/// count.
			/// </summary>
			public bool IsPiccoloConfigurationSupportedUsingAllKeys(IHearingAidConfigurationKey hearingAidConfigurationKey) {
				var isPiccolo = ExecuteQuery<int>(hearingAidConfigurationKey.HearingAidConfigurationId, @"
				SELECT 1
				FROM DYNAMIC_HEARING_AID_CONFIGURATION
					INNER JOIN HEARING_AID_CONFIGURATION ON DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_CONFIGURATION_ID = HEARING_AID_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_CONFIGURATION ON HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_CONFIGURATION_ID = HEARING_AID_DESIGN_CONFIGURATION.ID
					INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_CONFIGURATION.HEARING_AID_DESIGN_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HEARING_AID_DESIGN_ID
																				AND DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.ID
					INNER JOIN HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HARDWARE_PARAMETER_SET_STYLE_ID = HARDWARE_PARAMETER_SET_STYLE.ID
				WHERE HEARING_AID_CONFIGURATION.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				  AND EAR_SIDE_ID = ?
				  AND CROS_DEVICE_TYPE_ID = ?
				  AND HARDWARE_PARAMETER_SET_STYLE.NAME = ?
			", hearingAidConfigurationKey.HearingAidConfigurationId,
				(int)hearingAidConfigurationKey.Side,
				((int)hearingAidConfigurationKey.CrosDeviceType) + 1, // MUST ADD 1 TO THE VALUE!!!!!
				hearingAidConfigurationKey.HardwareParameterSetStyle);
				// The query selects the constant 1 once for each matching row, so any non-empty
				// result means supported.
				return (isPiccolo.Count > 0);
			}

			/// <summary>
			/// Each row is one pairing of a configuration and a hardware parameter set style. A
			/// configuration with several styles appears once per style.
			/// </summary>
			internal class HearingAidConfigurationDataResultForSegment
			{
				public int HearingAidConfigurationId { get; set; }

				public string HardwareParameterSetStyle { get; set; }
				/// <summary>
				/// Stored as an integer flag; the outer provider tests it against 1 to decide
				/// whether to reuse or copy a configuration row.
				/// </summary>
				public int IsDefaultHardwareParameterSetStyle { get; set; }
			}

			/// <summary>
			/// Fixing ear side id 1 and CROS type id 1 stops each configuration from repeating once
			/// per side or CROS variant. DISTINCT then collapses duplicates that come from several
			/// firmware configurations sharing the LPI version.
			/// </summary>
			public ICollection<HearingAidConfigurationDataResultForSegment> GetAllHearingAidConfigurationsForLpiVersion(string programForSegment, LogicalParameterInterfaceVersion lpiVersion, bool includeAllHardwareParameterSetStyles) {
				string sqlQuery = @"
					SELECT DISTINCT
						haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID as HearingAidConfigurationId,
						hpss.NAME as HardwareParameterSetStyle,
						hadhpss.DEFAULT_VALUE as IsDefaultHardwareParameterSetStyle
					FROM DYNAMIC_HEARING_AID_CONFIGURATION dynConfig
						INNER JOIN HEARING_AID_CONFIGURATION haConfig ON dynConfig.HEARING_AID_CONFIGURATION_ID = haConfig.ID
						INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION configMap ON haConfig.ID = configMap.HEARING_AID_CONFIGURATION_ID
						INNER JOIN SUPPORTED_LPI_VERSION lpiMap ON configMap.FIRMWARE_CONFIGURATION_ID = lpiMap.FIRMWARE_CONFIGURATION_ID
						INNER JOIN LPI_VERSION lpi ON lpiMap.LPI_VERSION_ID = lpi.ID
						INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE hadhpss ON dynConfig.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = hadhpss.ID
						INNER JOIN HARDWARE_PARAMETER_SET_STYLE hpss ON hadhpss.HARDWARE_PARAMETER_SET_STYLE_ID = hpss.ID
					WHERE dynConfig.EAR_SIDE_ID = 1            --Just use Left side
					  AND dynConfig.CROS_DEVICE_TYPE_ID = 1    --Just use HearingAidOnly CROS type
					  AND lpi.LPI_VERSION_BIG_INT = ?
				";

				// The clause is appended after the LPI condition, so it joins the existing WHERE
				// with AND. Without it, every style of the design is returned, default or not.
				if (!includeAllHardwareParameterSetStyles) {
					sqlQuery += " AND hadhpss.DEFAULT_VALUE = 1 ";
				}

				// The program name is only the segment argument. The LPI version is bound as its
				// 64-bit integer form and compared with LPI_VERSION_BIG_INT.
				return ExecuteQuery<HearingAidConfigurationDataResultForSegment>(
					programForSegment,
					sqlQuery,
					lpiVersion.AsInt64()
				);
			}

			/// <summary>
			/// Returns the firmware configurations mapped to the configuration that also support
			/// the given LPI version, newest first by the sortable version integer.
			/// </summary>
			public IEnumerable<FirmwareConfigurationVersion> GetAllFirmwareConfigurationVersionsForHearingAidConfiguration(int hearingAidConfigurationId, LogicalParameterInterfaceVersion lpiVersion) {
				var query =
					ExecuteQuery<FirmwareConfigurationDataResult>(hearingAidConfigurationId,
						@"
					SELECT distinct
						fwConfig.PLATFORM_ID,
						fwConfig.PLATFORM_VERSION,
						fwConfig.FIRMWARE_ID,
						fwConfig.FITTING_BREAKING_VERSION,
						fwConfig.FITTING_COMPATIBLE_VERSION
					FROM HEARING_AID_CONFIGURATION haConfig
						INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION configMap ON haConfig.ID = configMap.HEARING_AID_CONFIGURATION_ID
						INNER JOIN SUPPORTED_LPI_VERSION lpiMap ON configMap.FIRMWARE_CONFIGURATION_ID = lpiMap.FIRMWARE_CONFIGURATION_ID
						INNER JOIN LPI_VERSION lpi ON lpiMap.LPI_VERSION_ID = lpi.ID
						INNER JOIN FIRMWARE_CONFIGURATION fwConfig on configMap.FIRMWARE_CONFIGURATION_ID = fwConfig.ID
					WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
					  AND lpi.LPI_VERSION_BIG_INT = ?
					ORDER BY fwConfig.SORTABLE_VERSION_BIG_INT DESC
				", hearingAidConfigurationId, lpiVersion.AsInt64());
				// The five columns go to the constructor in positional order. The projection is
				// lazy and runs again on each enumeration, which is why the outer wrapper
				// materialises it with ToList.
				return query.Select(x => new FirmwareConfigurationVersion(x.PLATFORM_ID, x.PLATFORM_VERSION, x.FIRMWARE_ID, x.FITTING_BREAKING_VERSION, x.FITTING_COMPATIBLE_VERSION));
			}

			/// <summary>
			/// The property names equal the unaliased column names selected above. Renaming either
			/// side breaks the row mapping used by both firmware configuration queries.
			/// </summary>
			private class FirmwareConfigurationDataResult
			{
				public int PLATFORM_ID { get; set; }
				public int PLATFORM_VERSION { get; set; }
				public int FIRMWARE_ID { get; set; }
				public int FITTING_BREAKING_VERSION { get; set; }
				public int FITTING_COMPATIBLE_VERSION { get; set; }
			}

			/// <summary>
			/// Uses firmware releases instead of firmware configurations, so one configuration can
			/// yield several display versions. They are returned newest first.
			/// </summary>
			public ICollection<FirmwareVersion> GetAllFirmwareVersionsForHearingAidConfiguration(int hearingAidConfigurationId) {
				var query =
					ExecuteQuery<FirmwareVersionDataResult>(hearingAidConfigurationId,
						@"
					SELECT fw.DISPLAY_VERSION_STRING AS FirmwareVersionString
					FROM HEARING_AID_CONFIGURATION haConfig
						INNER JOIN SUPPORTED_FIRMWARE_CONFIGURATION configMap ON haConfig.ID = configMap.HEARING_AID_CONFIGURATION_ID
						INNER JOIN FIRMWARE_RELEASE fw ON configMap.FIRMWARE_CONFIGURATION_ID = fw.FIRMWARE_CONFIGURATION_ID
					WHERE haConfig.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
					ORDER BY fw.SORTABLE_VERSION_BIG_INT DESC
				", hearingAidConfigurationId);
				// Each display string goes through FirmwareVersion.Parse, and the ToList runs
				// every parse before the method returns.
				return query.Select(x => FirmwareVersion.Parse(x.FirmwareVersionString)).ToList();
			}

			/// <summary>
			/// Row shape for the firmware release display query; the property name matches the
			/// alias in that query.
			/// </summary>
			private class FirmwareVersionDataResult
			{
				public string FirmwareVersionString { get; set; }
			}

			/// <summary>
			/// The rows come back with default styles first because DEFAULT_VALUE is sorted
			/// descending. The style join has the same two conditions as the Piccolo check.
			/// </summary>
			public ICollection<HardwareParameterSetStyleDataResult> LookupAllHardwareParameterSetStyles(int hearingAidConfigurationId) {
				var dataRows = ExecuteQuery<HardwareParameterSetStyleDataResult>(hearingAidConfigurationId, @"
					SELECT DISTINCT HARDWARE_PARAMETER_SET_STYLE.NAME AS HardwareParameterSetStyle, HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.DEFAULT_VALUE AS IsDefault
					FROM DYNAMIC_HEARING_AID_CONFIGURATION
						INNER JOIN HEARING_AID_CONFIGURATION ON DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_CONFIGURATION_ID = HEARING_AID_CONFIGURATION.ID
						INNER JOIN HEARING_AID_DESIGN_CONFIGURATION ON HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_CONFIGURATION_ID = HEARING_AID_DESIGN_CONFIGURATION.ID
						INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_CONFIGURATION.HEARING_AID_DESIGN_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HEARING_AID_DESIGN_ID
																				  AND DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.ID
						INNER JOIN HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HARDWARE_PARAMETER_SET_STYLE_ID = HARDWARE_PARAMETER_SET_STYLE.ID
					WHERE HEARING_AID_CONFIGURATION.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
					ORDER BY HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.DEFAULT_VALUE DESC
				", hearingAidConfigurationId);

				// An empty result becomes null. Callers such as
				// LookupDefaultHardwareParameterSetStyle and the equivalence filter use
				// null-conditional access to handle it.
				if (dataRows == null || dataRows.Count == 0) {
					return null;
				}
				return dataRows;
			}

			/// <summary>
			/// Has no placeholder, so the program name only picks the segment. The result holds
			/// every configuration in that segment with its default style.
			/// </summary>
			public ICollection<DefaultParameterSetStyleDataResult> LookAllDefaultHardwareParameterSetStyles(string programForSegment) {
				var dataRows = ExecuteQuery<DefaultParameterSetStyleDataResult>(programForSegment, @"
					SELECT DISTINCT HEARING_AID_CONFIGURATION.AID_STORAGE_HEARING_AID_CONFIGURATION_ID as HearingAidConfigurationId, HARDWARE_PARAMETER_SET_STYLE.NAME AS HardwareParameterSetStyle
					FROM DYNAMIC_HEARING_AID_CONFIGURATION
						INNER JOIN HEARING_AID_CONFIGURATION ON DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_CONFIGURATION_ID = HEARING_AID_CONFIGURATION.ID
						INNER JOIN HEARING_AID_DESIGN_CONFIGURATION ON HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_CONFIGURATION_ID = HEARING_AID_DESIGN_CONFIGURATION.ID
						INNER JOIN HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_CONFIGURATION.HEARING_AID_DESIGN_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HEARING_AID_DESIGN_ID
																				  AND DYNAMIC_HEARING_AID_CONFIGURATION.HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE_ID = HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.ID
						INNER JOIN HARDWARE_PARAMETER_SET_STYLE ON HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.HARDWARE_PARAMETER_SET_STYLE_ID = HARDWARE_PARAMETER_SET_STYLE.ID
					WHERE  HEARING_AID_DESIGN_HARDWARE_PARAMETER_SET_STYLE.DEFAULT_VALUE = 1
				");

				if (dataRows == null || dataRows.Count == 0) {
					return null;
				}
				return dataRows;
			}

			/// <summary>
			/// Runs two queries. The design row comes first and, if present, collects the
			/// electro-acoustic parts of the configuration's design configuration. If the
			/// configuration has no design row, the parts query is skipped and null is returned.
			/// </summary>
			public HearingAidDesignDetailsDataResult LookupHearingAidDesignDetails(int hearingAidConfigurationId) {
				var designDataRow = ExecuteQuery<HearingAidDesignDetailsDataResult>(hearingAidConfigurationId, @"
					SELECT D.PERMANENT_ID AS PermanentId,
						D.DESCRIPTION AS Description
					FROM HEARING_AID_CONFIGURATION H
						INNER JOIN HEARING_AID_DESIGN_CONFIGURATION HADC ON H.HEARING_AID_DESIGN_CONFIGURATION_ID = HADC.ID
						INNER JOIN HEARING_AID_DESIGN D ON HADC.HEARING_AID_DESIGN_ID = D.ID
					WHERE H.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				", hearingAidConfigurationId)
					.FirstOrDefault();

				if (designDataRow == null) {
					return null;
				}

				var electroAcousticPartsDataRows = ExecuteQuery<HearingAidDesignElectroAcousticPartDataResult>(hearingAidConfigurationId, @"
					SELECT EP.NAME AS PartName,
						EPT.NAME AS PartType
					FROM HEARING_AID_CONFIGURATION H
						INNER JOIN HEARING_AID_DESIGN_CONFIGURATION_ELECTROACOUSTIC_PART HADCEP ON H.HEARING_AID_DESIGN_CONFIGURATION_ID = HADCEP.HEARING_AID_DESIGN_CONFIGURATION_ID
						INNER JOIN ELECTROACOUSTIC_PART EP ON HADCEP.ELECTROACOUSTIC_PART_ID = EP.ID
						INNER JOIN ELECTROACOUSTIC_PART_TYPE EPT ON EP.ELECTROACOUSTIC_PART_TYPE_ID = EPT.ID
					WHERE H.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				", hearingAidConfigurationId);
				// Every part row is appended, so a design with no parts returns a design row with
				// an empty part collection.
				designDataRow.ElectroAcousticParts.AddRange(electroAcousticPartsDataRows);

				return designDataRow;
			}

			/// <summary>
			/// Groups the product circuit codes of every configuration in the segment by
			/// configuration id. No configuration filter is applied, so the program name only
			/// chooses the segment.
			/// </summary>
			public IReadOnlyDictionary<int, List<ProductCircuitCodeData>> GetAllProductCircuitCodes(string programForSegment) {
				var productCircuitCodeData = ExecuteQuery<ProductCircuitCodeWithHearingAidConfigurationData>(programForSegment, @"
					SELECT HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID AS HearingAidConfigurationId,
						   PCC.RIGHT_OR_SIDE_INDEPENDENT_NAME AS RightOrIndependentProductCircuitCode,
						   PCC.LEFT_SIDE_NAME AS LeftProductCircuitCode,
						   P.PROGRAM_NAME AS ProductCircuitCodeProgram,
						   HADPCC.IS_DEFAULT AS IsDefault
					FROM   HEARING_AID_CONFIGURATION HAC
						INNER JOIN HEARING_AID_DESIGN_CONFIGURATION HADC ON HAC.HEARING_AID_DESIGN_CONFIGURATION_ID = HADC.ID
						INNER JOIN HEARING_AID_DESIGN_PRODUCT_CIRCUIT_CODE HADPCC ON HADC.HEARING_AID_DESIGN_ID = HADPCC.HEARING_AID_DESIGN_ID
						INNER JOIN PRODUCT_CIRCUIT_CODE PCC ON HADPCC.PRODUCT_CIRCUIT_CODE_ID = PCC.ID
						INNER JOIN PROGRAM P ON PCC.PROGRAM_ID = P.ID
				");

				// Each configuration id maps to a list in the order its rows were read; a
				// configuration with three circuit code rows gets a three-item list.
				var configurationPccMapper = new Dictionary<int, List<ProductCircuitCodeData>>();
				foreach (var circuitCode in productCircuitCodeData) {
					var pccData = new ProductCircuitCodeData {
						ProductCircuitCodeProgram = circuitCode.ProductCircuitCodeProgram,
						IsDefault = circuitCode.IsDefault == 1
					};

					// An empty left name means one side-independent code. A row whose left name is
					// empty and whose right-or-independent name is R gives Right = R and Left = R.
					if (string.IsNullOrEmpty(circuitCode.LeftProductCircuitCode)) {
						pccData.ProductCircuitCodeRight = circuitCode.RightOrIndependentProductCircuitCode;
						pccData.ProductCircuitCodeLeft = circuitCode.RightOrIndependentProductCircuitCode;
					} else {
						pccData.ProductCircuitCodeRight = circuitCode.RightOrIndependentProductCircuitCode;
						pccData.ProductCircuitCodeLeft = circuitCode.LeftProductCircuitCode;
					}

					// The first row for an id creates its list; later rows for the same id are
					// added to it.
					if (configurationPccMapper.ContainsKey(circuitCode.HearingAidConfigurationId)) {
						configurationPccMapper[circuitCode.HearingAidConfigurationId].Add(pccData);
					} else {
						configurationPccMapper.Add(circuitCode.HearingAidConfigurationId, new List<ProductCircuitCodeData> { pccData });
					}
				}
				return configurationPccMapper;
			}

			/// <summary>
			/// Row shape for the circuit code query. IsDefault arrives as an integer and is turned
			/// into a bool by comparing it with 1.
			/// </summary>
			private class ProductCircuitCodeWithHearingAidConfigurationData
			{
				public int HearingAidConfigurationId { get; set; }
				public string RightOrIndependentProductCircuitCode { get; set; }
				public string LeftProductCircuitCode { get; set; }
				public string ProductCircuitCodeProgram { get; set; }
				public int IsDefault { get; set; }
			}

			/// <summary>
			/// Finds the LPI version through the firmware configuration's sortable 64-bit value,
			/// across every configuration in the chosen segment. Zero rows return null, one row
			/// returns that version, and more rows throw.
			/// </summary>
			public ILogicalParameterInterfaceVersion LookupLpiVersionForFirmwareConfigurationVersion(string programForSegment,
				FirmwareConfigurationVersion firmwareConfigurationVersion) {
				var sqlQuery = @"SELECT DISTINCT
					lpiVersion.LPI_VERSION_BIG_INT as LogicalParameterInterfaceVersionInt64
				FROM SUPPORTED_FIRMWARE_CONFIGURATION configMap
					INNER JOIN FIRMWARE_CONFIGURATION fwConfig
						ON configMap.FIRMWARE_CONFIGURATION_ID = fwConfig.ID
					INNER JOIN SUPPORTED_LPI_VERSION lpiMap
						ON configMap.FIRMWARE_CONFIGURATION_ID = lpiMap.FIRMWARE_CONFIGURATION_ID
					INNER JOIN LPI_VERSION lpiVersion
						ON lpiMap.LPI_VERSION_ID = lpiVersion.ID
				WHERE fwConfig.SORTABLE_VERSION_BIG_INT = ?";

				var queryResult = ExecuteQuery<LpiVersionDataRecord>(programForSegment, sqlQuery, firmwareConfigurationVersion.AsInt64());

				if (queryResult != null && queryResult.Count > 0) {
					// Several distinct LPI versions for one firmware configuration count as bad
					// data. The exception message lists every version found, each converted back
					// from its 64-bit form.
					if (queryResult.Count > 1) {
						var lpiVersionsAsString = string.Join(", ", queryResult.Select(x=> LogicalParameterInterfaceVersion.FromInt64(x.LogicalParameterInterfaceVersionInt64)));
						throw new InvalidDataException("The FirmwareConfiguration " + firmwareConfigurationVersion + " is mapped to more than one LpiVersion:  " + lpiVersionsAsString);
					}
					// At this point exactly one row remains, so Single cannot throw.
					var logicalParameterInterfaceVersion = queryResult.Single();
					return LogicalParameterInterfaceVersion.FromInt64(logicalParameterInterfaceVersion.LogicalParameterInterfaceVersionInt64);
				}
				return null;
			}

			/// <summary>
			/// Matches the firmware release by its sortable 64-bit value. If several releases
			/// match, only the first row is used. The configuration id is only the segment argument
			/// and does not filter the result.
			/// </summary>
			public FirmwareConfigurationVersion LookupMappedFirmwareConfigurationForFirmware(int hearingAidConfigurationId, FirmwareVersion firmwareVersion) {
				var queryResult = ExecuteQuery<FirmwareConfigurationDataResult>(hearingAidConfigurationId, @"
					SELECT
						FIRMWARE_CONFIGURATION.PLATFORM_ID,
						FIRMWARE_CONFIGURATION.PLATFORM_VERSION,
						FIRMWARE_CONFIGURATION.FIRMWARE_ID,
						FIRMWARE_CONFIGURATION.FITTING_BREAKING_VERSION,
						FIRMWARE_CONFIGURATION.FITTING_COMPATIBLE_VERSION
					FROM FIRMWARE_RELEASE
						 INNER JOIN FIRMWARE_CONFIGURATION ON FIRMWARE_RELEASE.FIRMWARE_CONFIGURATION_ID = FIRMWARE_CONFIGURATION.ID
					WHERE FIRMWARE_RELEASE.SORTABLE_VERSION_BIG_INT = ?
				", firmwareVersion.AsInt64())
										.FirstOrDefault();
				if (queryResult != null) {
					return new FirmwareConfigurationVersion(queryResult.PLATFORM_ID, queryResult.PLATFORM_VERSION, queryResult.FIRMWARE_ID, queryResult.FITTING_BREAKING_VERSION, queryResult.FITTING_COMPATIBLE_VERSION);
				}
				return null;
			}

			/// <summary>
			/// Row shape for the LPI lookup; the property name matches the query alias.
			/// </summary>
			private class LpiVersionDataRecord
			{
				public long LogicalParameterInterfaceVersionInt64 { get; set; }
			}
		}

		/// <summary>
		/// The outer base class runs its queries on this master-database connection.
		/// </summary>
		protected override ISQLiteConnectionProvider ConnectionProvider {
			get { return _connectionProvider; }
		}

		/// <summary>
		/// Returns only the SELECT list. Each caller appends a FROM clause that must define the
		/// aliases used here: HAC, PP, T, CIRCUIT_CONFIGURATION and PROGRAM, plus MHAC, CATALOG,
		/// MML, MMS, MMST and BRAND in the marketing version. The marketing version takes the
		/// allowed RIC receiver types from the marketed override when it is not null, and otherwise
		/// from the configuration.
		/// </summary>
		private string GetSelectClauseForHearingAidConfigurationQueries(bool includeMarketingTable) {
			if (includeMarketingTable) {
				return @"
				SELECT HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID AS HearingAidConfigurationId,
				PP.NAME AS ProductProfile,
				T.NAME AS Tier,
				STYLE_ID AS StyleId,
				MATRIX_PEAK_OUTPUT AS MatrixOutput,
				MATRIX_MAX_GAIN AS MatrixGain,
				POWER_LEVEL AS MatrixPowerLevel,
				LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID AS LegacyCircuitFeaturePackageId,
				CONNECTION_CAPABILITY_FLAGS AS ConnectivityCapabilitiesId,
				IS_RECHARGEABLE AS IsRechargeable,
				LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID AS LegacyProductFamilyId,
				LEGACY_AID_STORAGE_DESIGN_GROUP_ID AS LegacyDesignGroupId,
				FIRMWARE_CONFIGURATION_FIRST_DIGIT AS FirmwareConfigurationFirstDigit,
				CIRCUIT_CONFIGURATION.PERMANENT_ID AS CircuitConfigurationPermanentId,
				CIRCUIT_CONFIGURATION_PHYSICAL_VOLUME_CONTROL_ID AS CircuitConfigurationPhysicalVolumeControlId,
				CIRCUIT_CONFIGURATION_SWITCH_ID AS CircuitConfigurationSwitchId,
				IS_DIRECTIONAL AS CircuitConfigurationIsDirectional,
				HAS_TELECOIL AS CircuitConfigurationHasTelecoil,
				HAS_GMR AS CircuitConfigurationHasGmr,
				PROGRAM.NAME AS ProgramReleased,
				T.SORT_ORDER AS TierSortOrder,
				EXTENDED_ATTRIBUTES_ENUM_VALUE AS CircuitConfigurationExtendedProperties,
				IS_HEARING_PROTECTION AS IsHearingProtection
			, IFNULL(MHAC.OVERRIDE_ALLOWED_RIC_RECEIVER_TYPE_ID, RIC_RECEIVER_TYPES) AS AllowedRicReceiverTypes
				, CATALOG.AID_STORAGE_CATALOG_ID AS CatalogId,
				CATALOG.NAME AS CatalogName,
				MML.AID_STORAGE_MASTER_MARKETING_LINE_ID as MasterMarketingLineId,
				BRAND.NAME AS Brand,
				MML.CAT_RESOURCE_KEY AS MarketedProductNameStringKey,
				MMS.CAT_RESOURCE_KEY AS MarketedProductSeriesStringKey,
				MMST.CAT_RESOURCE_KEY AS MarketedStyleStringKey,
				MML.NAME AS UntranslatedZenrovioMarketingLine,
				MMS.Name AS UntranslatedZenrovioMarketingSeries,
				MHAC.AVAILABLE_FOR_FITTING_PRODUCT_SELECTION AS AvailableForFittingProductSelection,
				MHAC.AVAILABLE_FOR_MANUFACTURING_NEW_ORDERS AS AvailableForManufacturingNewOrders,
				MHAC.AVAILABLE_FOR_MANUFACTURING_REMAKE_OR_REPAIR AS AvailableForManufacturingRemakeOrRepair,
				MHAC.INCLUDE_IN_AUTO_MATRIX_SELECTION AS IncludeInAutoMatrixSelection,
				MHAC.MARKETED_HEARINGAID_CONFIGURATION_FIRST_READ_GROUP_ID AS FirstReadGroupId,
				MMS.SORT_ORDER AS MarketedProductSeriesSortOrder,
				MML.SORT_ORDER AS MarketedProductLineSortOrder,
				MHAC.AID_STORAGE_LEGACY_PRODUCT_LINE_INCLUDE_ID AS LegacyProductLineIncludeId
			";
			} else {
				// The plain version has no MHAC, so AllowedRicReceiverTypes always comes from the
				// configuration's own column.
				return @"
				SELECT HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID AS HearingAidConfigurationId,
				PP.NAME AS ProductProfile,
				T.NAME AS Tier,
				STYLE_ID AS StyleId,
				MATRIX_PEAK_OUTPUT AS MatrixOutput,
				MATRIX_MAX_GAIN AS MatrixGain,
				POWER_LEVEL AS MatrixPowerLevel,
				LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID AS LegacyCircuitFeaturePackageId,
				CONNECTION_CAPABILITY_FLAGS AS ConnectivityCapabilitiesId,
				IS_RECHARGEABLE AS IsRechargeable,
				LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID AS LegacyProductFamilyId,
				LEGACY_AID_STORAGE_DESIGN_GROUP_ID AS LegacyDesignGroupId,
				FIRMWARE_CONFIGURATION_FIRST_DIGIT AS FirmwareConfigurationFirstDigit,
				CIRCUIT_CONFIGURATION.PERMANENT_ID AS CircuitConfigurationPermanentId,
				CIRCUIT_CONFIGURATION_PHYSICAL_VOLUME_CONTROL_ID AS CircuitConfigurationPhysicalVolumeControlId,
				CIRCUIT_CONFIGURATION_SWITCH_ID AS CircuitConfigurationSwitchId,
				IS_DIRECTIONAL AS CircuitConfigurationIsDirectional,
				HAS_TELECOIL AS CircuitConfigurationHasTelecoil,
				HAS_GMR AS CircuitConfigurationHasGmr,
				PROGRAM.NAME AS ProgramReleased,
				T.SORT_ORDER AS TierSortOrder,
				EXTENDED_ATTRIBUTES_ENUM_VALUE AS CircuitConfigurationExtendedProperties,
				IS_HEARING_PROTECTION AS IsHearingProtection
			, RIC_RECEIVER_TYPES AS AllowedRicReceiverTypes";
			}
		}

		/// <summary>
		/// Reads only the configuration id from the key; side, CROS type and style do not affect
		/// the result. Returns null if the id is unknown.
		/// </summary>
		public HearingAidConfigurationDataResult PopulateHearingAidConfiguration(IHearingAidConfigurationKey hearingAidConfigurationKey) {
			var sql = GetSelectClauseForHearingAidConfigurationQueries(false) + @"
				FROM   HEARING_AID_CONFIGURATION HAC
					INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
					INNER JOIN TIER T ON HAC.TIER_ID = T.ID
					INNER JOIN CIRCUIT_CONFIGURATION ON HAC.CIRCUIT_CONFIGURATION_ID = CIRCUIT_CONFIGURATION.ID
					INNER JOIN PROGRAM ON HAC.RELEASE_PROGRAM_ID = PROGRAM.ID
				WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				";
			return
				ExecuteQuery<HearingAidConfigurationDataResult>(sql, hearingAidConfigurationKey.HearingAidConfigurationId)
					.FirstOrDefault();
		}

		/// <summary>
		/// All three ids must match. Since the result is taken with FirstOrDefault, an extra
		/// matching row would be ignored.
		/// </summary>
		public MarketedHearingAidConfigurationDataResult PopulateMarketedHearingAidConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey) {
			var sql = GetSelectClauseForHearingAidConfigurationQueries(true) + @"
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					 INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID
					 INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
					 INNER JOIN TIER T ON HAC.TIER_ID = T.ID
					 INNER JOIN CIRCUIT_CONFIGURATION ON HAC.CIRCUIT_CONFIGURATION_ID = CIRCUIT_CONFIGURATION.ID
					 INNER JOIN PROGRAM ON HAC.RELEASE_PROGRAM_ID = PROGRAM.ID
					 INNER JOIN CATALOG ON MHAC.CATALOG_ID = CATALOG.ID
					 INNER JOIN BRAND ON CATALOG.BRAND_ID = BRAND.ID
					 INNER JOIN MASTER_MARKETING_LINE MML ON MHAC.MASTER_MARKETING_LINE_ID = MML.ID
					 INNER JOIN MASTER_MARKETING_SERIES MMS ON MML.MASTER_MARKETING_SERIES_ID = MMS.ID
					 INNER JOIN MASTER_MARKETING_STYLE MMST ON MHAC.MASTER_MARKETING_STYLE_ID = MMST.ID
				WHERE CATALOG.AID_STORAGE_CATALOG_ID = ?
				  AND MML.AID_STORAGE_MASTER_MARKETING_LINE_ID = ?
				  AND HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?;
			";
			return
				ExecuteQuery<MarketedHearingAidConfigurationDataResult>(sql, marketedHearingAidConfigurationKey.CatalogId,
						marketedHearingAidConfigurationKey.MasterMarketingLineId, marketedHearingAidConfigurationKey.HearingAidConfigurationId)
					.FirstOrDefault();
		}

		/// <summary>
		/// Lists every marketed configuration in a catalog. Both optional filters are appended as
		/// AND clauses after the catalog condition. Rows are sorted by series order, then tier
		/// order, then style id descending.
		/// </summary>
		public ICollection<MarketedHearingAidConfigurationDataResult> GetAllMarketingConfigurationsForCatalog(int catalogId, bool onlyPiccoloAndForward = false,
			bool excludeFittingSoftwareReadOnlyRecords = false) {
			var sql = GetSelectClauseForHearingAidConfigurationQueries(true) + @"
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					 INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID
					 INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
					 INNER JOIN TIER T ON HAC.TIER_ID = T.ID
					 INNER JOIN CIRCUIT_CONFIGURATION ON HAC.CIRCUIT_CONFIGURATION_ID = CIRCUIT_CONFIGURATION.ID
					 INNER JOIN PROGRAM ON HAC.RELEASE_PROGRAM_ID = PROGRAM.ID
					 INNER JOIN CATALOG ON MHAC.CATALOG_ID = CATALOG.ID
					 INNER JOIN BRAND ON CATALOG.BRAND_ID = BRAND.ID
					 INNER JOIN MASTER_MARKETING_LINE MML ON MHAC.MASTER_MARKETING_LINE_ID = MML.ID
					 INNER JOIN MASTER_MARKETING_SERIES MMS ON MML.MASTER_MARKETING_SERIES_ID = MMS.ID
					 INNER JOIN MASTER_MARKETING_STYLE MMST ON MHAC.MASTER_MARKETING_STYLE_ID = MMST.ID
				WHERE CATALOG.AID_STORAGE_CATALOG_ID = ?
			";

			if (onlyPiccoloAndForward) {
				sql += " AND IS_PICCOLO = 1 ";
			}
			if (excludeFittingSoftwareReadOnlyRecords) {
				sql += " AND MHAC.AVAILABLE_FOR_FITTING_PRODUCT_SELECTION = 1 ";
			}

			// The ORDER BY has to come after the optional filters, because a condition appended
			// after it would not be valid SQL.
			sql += @"
				ORDER BY MMS.SORT_ORDER, T.SORT_ORDER, STYLE_ID DESC
				";
			var dataRows = ExecuteQuery<MarketedHearingAidConfigurationDataResult>(sql, catalogId);

			if (dataRows == null || dataRows.Count == 0) {
				return null;
			}

			// For catalog id 777 only, a series sort order of 9700 is changed to 9650 after the
			// query. The SQL ordering is not redone, so the returned list keeps its database order
			// while carrying the changed value.
			if (catalogId == 777) {
				foreach (var dataRow in dataRows) {
					if (dataRow.MarketedProductSeriesSortOrder == 9700) {
						dataRow.MarketedProductSeriesSortOrder = 9650;
					}
				}
			}
			return dataRows;
		}

		/// <summary>
		/// The inner join with marketed configurations leaves out catalogs with nothing marketed.
		/// The optional Piccolo filter is the only WHERE clause, so it is added with WHERE and not
		/// AND.
		/// </summary>
		public ICollection<CatalogDataResult> GetAllCatalogs(bool onlyPiccoloAndForward) {
			var sql = @"
				SELECT DISTINCT C.AID_STORAGE_CATALOG_ID AS Id,
					C.NAME AS Name,
					B.NAME AS Brand,
					C.IS_RETIRED AS IsRetired
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID
					INNER JOIN CATALOG C ON MHAC.CATALOG_ID = C.ID
					INNER JOIN BRAND B ON C.BRAND_ID = B.ID
			";

			if (onlyPiccoloAndForward) {
				sql += " WHERE IS_PICCOLO = 1 ";
			}

			sql += " ORDER BY Name";

			var dataRows = ExecuteQuery<CatalogDataResult>(sql);
			if (dataRows == null || dataRows.Count == 0) {
				return null;
			}
			return dataRows;
		}

		/// <summary>
		/// Returns the brand name as a single value, taken from the first column of the first
		/// result row.
		/// </summary>
		public string GetBrandOfCatalog(int catalogId) {
			var sql = @"
				SELECT DISTINCT B.NAME
				FROM BRAND B
					INNER JOIN CATALOG C ON B.ID = C.BRAND_ID
				WHERE C.AID_STORAGE_CATALOG_ID = ?
			";
			return
				ExecuteScalar<string>(sql, catalogId);
		}

		/// <summary>
		/// Reads no database data and does not check the IS_RETIRED column; retirement comes from a
		/// fixed map. For example, catalog 15 gives true and 7, and catalog 660 gives true and 787.
		/// Any unlisted id gives false and 0.
		/// </summary>
		public bool TryGetIsCatalogRetired(int catalogId, out int replacementCatalogId) {
			switch (catalogId) {
				case 5:
					replacementCatalogId = 721;
					return true;
				case 15: {
					replacementCatalogId = 7;
					return true;
				}
				case 16: {
					replacementCatalogId = 7;
					return true;
				}
				case 19: {
					replacementCatalogId = 7;
					return true;
				}
				case 20: {
					replacementCatalogId = 7;
					return true;
				}
				case 27: {
					replacementCatalogId = 7;
					return true;
				}
				case 681: {
					replacementCatalogId = 7;
					return true;
				}
				case 723: {
					replacementCatalogId = 7;
					return true;
				}
				case 727: {
					replacementCatalogId = 7;
					return true;
				}
				case 660: {
					replacementCatalogId = 787;
					return true;
				}
				default: {
					replacementCatalogId = 0;
					return false;
				}
			}
		}

		/// <summary>
		/// Lists the release programs used by at least one configuration, in release order, with
		/// the optional Piccolo filter as the only WHERE clause.
		/// </summary>
		public ICollection<ProgramDataResult> GetAllPrograms(bool onlyPiccoloAndForward) {
			var sql = @"
				SELECT DISTINCT P.NAME AS Program,
					P.RELEASE_ORDER AS SortOrder
				FROM HEARING_AID_CONFIGURATION HAC
					INNER JOIN PROGRAM P ON HAC.RELEASE_PROGRAM_ID = P.ID
			";

			if (onlyPiccoloAndForward) {
				sql += " WHERE IS_PICCOLO = 1 ";
			}

			sql += " ORDER BY P.RELEASE_ORDER";

			var dataRows = ExecuteQuery<ProgramDataResult>(sql);
			if (dataRows == null || dataRows.Count == 0) {
				return null;
			}
			return dataRows;
		}

		/// <summary>
		/// Returns every configuration with no filter, or null if the table has none.
		/// </summary>
		public ICollection<HearingAidConfigurationDataResult> GetAllHearingAidConfigurations() {
			var sql = GetSelectClauseForHearingAidConfigurationQueries(false) + @"
				FROM   HEARING_AID_CONFIGURATION HAC
					 INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
					 INNER JOIN TIER T ON HAC.TIER_ID = T.ID
					 INNER JOIN CIRCUIT_CONFIGURATION ON HAC.CIRCUIT_CONFIGURATION_ID = CIRCUIT_CONFIGURATION.ID
					 INNER JOIN PROGRAM ON HAC.RELEASE_PROGRAM_ID = PROGRAM.ID
				";
			var dataRows =
				ExecuteQuery<HearingAidConfigurationDataResult>(sql);
			if (dataRows == null || dataRows.Count == 0) {
				return null;
			}
			return dataRows;
		}

		/// <summary>
		/// Works in two phases. First, for each Piccolo program in parallel, it collects the
		/// configuration and style pairs that support the LPI version from the segment side. Then
		/// it loads the matching configuration rows from the master database in one IN query, and
		/// returns one row per pair with that pair's style set.
		/// </summary>
		public ICollection<HearingAidConfigurationDataResult> GetAllHearingAidConfigurationsForLpiVersion(LogicalParameterInterfaceVersion lpiVersion, bool includeAllHardwareParameterSetStyles) {
			var queryResult = ExecuteQuery<ProgramDataResultPrivate>(PiccoloProgramQuery);

			var validHearingAids = new ConcurrentBag<SQLiteSegmentInstrumentConfigurationProvider.HearingAidConfigurationDataResultForSegment>();

			Parallel.ForEach(queryResult, programRow => {
				foreach (var x in _melverexSegmentInstrumentConfigurationProvider.GetAllHearingAidConfigurationsForLpiVersion(programRow.Program, lpiVersion, includeAllHardwareParameterSetStyles)) {
					validHearingAids.Add(x);
				}
			});

			// Stopping here also prevents building an empty IN () list below.
			if (validHearingAids.Count == 0) {
				return null;
			}

			var hearingAidSelectQuery = GetSelectClauseForHearingAidConfigurationQueries(false) + @"
					FROM   HEARING_AID_CONFIGURATION HAC
						INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
						INNER JOIN TIER T ON HAC.TIER_ID = T.ID
						INNER JOIN CIRCUIT_CONFIGURATION ON HAC.CIRCUIT_CONFIGURATION_ID = CIRCUIT_CONFIGURATION.ID
						INNER JOIN PROGRAM ON HAC.RELEASE_PROGRAM_ID = PROGRAM.ID
					WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID in ({0})
					";

			// The ids are integers, so they can be joined straight into SQL. Ids 101, 205 and 101
			// give "101,205,101"; duplicates are harmless inside IN.
			var hearingAidConfigIds = string.Join(",", validHearingAids.Select(data => data.HearingAidConfigurationId));

			// The joined ids replace {0} using invariant culture.
			var sqlToExecute = string.Format(CultureInfo.InvariantCulture, hearingAidSelectQuery, hearingAidConfigIds);

			ICollection<HearingAidConfigurationDataResult> localList = ExecuteQuery<HearingAidConfigurationDataResult>(sqlToExecute);

			if (localList == null || localList.Count == 0) {
				return null;
			}

			var filledRecords = new ConcurrentQueue<HearingAidConfigurationDataResult>();

			Parallel.ForEach(validHearingAids, validHearingAid => {
				// The master rows are searched linearly for each pair. Pairs whose id has no
				// master row are dropped.
				var firstRow = localList.FirstOrDefault(rec => rec.HearingAidConfigurationId == validHearingAid.HearingAidConfigurationId);
				if (firstRow != null) {
					// A default-style pair writes its style into the fetched row and returns that
					// same instance. A non-default pair gets a copy, so it does not overwrite the
					// row shared with the other pairs.
					if (validHearingAid.IsDefaultHardwareParameterSetStyle == 1) {
						firstRow.HardwareParameterSetStyle = validHearingAid.HardwareParameterSetStyle;
						filledRecords.Enqueue(firstRow);
					} else {
						// The with expression copies the record and changes only the style, so
						// several non-default styles of one configuration each produce a separate
						// row.
						var newRow = firstRow with { HardwareParameterSetStyle = validHearingAid.HardwareParameterSetStyle };
						filledRecords.Enqueue(newRow);
					}
				}
			});

			// Rows come out in the order the parallel loop finished, not in id or program order.
			return filledRecords.AsCollection();
		}

		/// <summary>
		/// Lists every marketed configuration for one configuration across all catalogs, or null if
		/// it is not marketed anywhere.
		/// </summary>
		public ICollection<MarketedHearingAidConfigurationDataResult>
			GetAllMarketingConfigurationsForHearingAidConfiguration(int hearingAidConfigurationId) {
			var sql = GetSelectClauseForHearingAidConfigurationQueries(true) + @"
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					 INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID
					 INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
					 INNER JOIN TIER T ON HAC.TIER_ID = T.ID
					 INNER JOIN CIRCUIT_CONFIGURATION ON HAC.CIRCUIT_CONFIGURATION_ID = CIRCUIT_CONFIGURATION.ID
					 INNER JOIN PROGRAM ON HAC.RELEASE_PROGRAM_ID = PROGRAM.ID
					 INNER JOIN CATALOG ON MHAC.CATALOG_ID = CATALOG.ID
					 INNER JOIN BRAND ON CATALOG.BRAND_ID = BRAND.ID
					 INNER JOIN MASTER_MARKETING_LINE MML ON MHAC.MASTER_MARKETING_LINE_ID = MML.ID
					 INNER JOIN MASTER_MARKETING_SERIES MMS ON MML.MASTER_MARKETING_SERIES_ID = MMS.ID
					 INNER JOIN MASTER_MARKETING_STYLE MMST ON MHAC.MASTER_MARKETING_STYLE_ID = MMST.ID
				WHERE HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?;
			";
			var dataRows =
				ExecuteQuery<MarketedHearingAidConfigurationDataResult>(sql, hearingAidConfigurationId);
			if (dataRows == null || dataRows.Count == 0) {
				return null;
			}
			return dataRows;
		}

		public ICollection<FirmwareConfigurationVersion> GetAllFirmwareConfigurationVersionsForHearingAidConfiguration
			(int hearingAidConfigurationId, LogicalParameterInterfaceVersion lpiVersion) {
			// Calls ToList so the lazy projection from the segment provider runs once, here.
			return _melverexSegmentInstrumentConfigurationProvider.GetAllFirmwareConfigurationVersionsForHearingAidConfiguration(hearingAidConfigurationId, lpiVersion).ToList();
		}

		public ICollection<FirmwareVersion> GetAllFirmwareVersionsForHearingAidConfiguration(int hearingAidConfigurationId) {
			return _melverexSegmentInstrumentConfigurationProvider.GetAllFirmwareVersionsForHearingAidConfiguration(hearingAidConfigurationId);
		}

		/// <summary>
		/// Converts legacy values into the new catalog, marketing line and configuration ids. The
		/// LEFT JOINs keep a configuration that has no marketed row for the product line include
		/// id, which leaves its catalog and marketing line values empty. The include id is checked
		/// in the join condition, not in WHERE, so it limits which marketed rows attach without
		/// removing the configuration.
		/// </summary>
		public HearingAidConfigurationV2Data ConvertV1ConfigurationValuesIntoV2Values(
			int productFamilyId, int styleId, int matrixOutput, int matrixGain,
			int circuitFeaturePackageId, int productLineIncludeId)
		{
			var sql = @"
				SELECT AID_STORAGE_CATALOG_ID as CatalogId,
						MML.AID_STORAGE_MASTER_MARKETING_LINE_ID AS MasterMarketingLineId,
						AID_STORAGE_HEARING_AID_CONFIGURATION_ID AS HearingAidConfigurationId
				FROM   HEARING_AID_CONFIGURATION HAC
					LEFT JOIN MARKETED_HEARING_AID_CONFIGURATION MHAC ON HAC.ID = MHAC.HEARING_AID_CONFIGURATION_ID
								AND AID_STORAGE_LEGACY_PRODUCT_LINE_INCLUDE_ID = ?
					LEFT JOIN MASTER_MARKETING_LINE MML ON MHAC.MASTER_MARKETING_LINE_ID = MML.ID
					LEFT JOIN CATALOG C ON MHAC.CATALOG_ID = C.ID
				WHERE LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID = ?
				  AND	STYLE_ID = ?
				  AND	MATRIX_PEAK_OUTPUT = ?
				  AND	MATRIX_MAX_GAIN = ?
				  AND	LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID = ?
				";
			// The include id is bound first because its placeholder appears in the join, before
			// the five WHERE placeholders.
			return
				ExecuteQuery<HearingAidConfigurationV2Data>(sql,
						productLineIncludeId, productFamilyId, styleId, matrixOutput, matrixGain, circuitFeaturePackageId)
					.FirstOrDefault();
		}

		/// <summary>
		/// Looks up a configuration id from five legacy values; a scalar result of 0 is reported as
		/// null.
		/// </summary>
		public int? GetHearingAidConfigurationId(int productFamilyId, int styleId, int matrixOutput, int matrixGain, int circuitFeaturePackageId)
		{
			var sql = @"
				SELECT AID_STORAGE_HEARING_AID_CONFIGURATION_ID
				FROM   HEARING_AID_CONFIGURATION
				WHERE LEGACY_AID_STORAGE_PRODUCT_FAMILY_ID = ?
				  AND	STYLE_ID = ?
				  AND	MATRIX_PEAK_OUTPUT = ?
				  AND	MATRIX_MAX_GAIN = ?
				  AND	LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID = ?
				";
			var result =
				ExecuteScalar<int>(sql, productFamilyId, styleId, matrixOutput, matrixGain, circuitFeaturePackageId);

			if (result == 0) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// The circuit configuration enum is bound as its integer value and compared with the
		/// circuit configuration's PERMANENT_ID.
		/// </summary>
		public int? GetHearingAidConfigurationId(string productProfile, string tier, int styleId, int matrixOutput,
			int matrixGain, CircuitConfigurationName circuitConfiguration) {
			var sql = @"
				SELECT AID_STORAGE_HEARING_AID_CONFIGURATION_ID
				FROM   HEARING_AID_CONFIGURATION HAC
				INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
				INNER JOIN TIER T ON HAC.TIER_ID = T.ID
				INNER JOIN CIRCUIT_CONFIGURATION CC ON HAC.CIRCUIT_CONFIGURATION_ID = CC.ID
				WHERE PP.NAME = ?
				  AND	T.NAME = ?
				  AND	STYLE_ID = ?
				  AND	MATRIX_PEAK_OUTPUT = ?
				  AND	MATRIX_MAX_GAIN = ?
				  AND	CC.PERMANENT_ID = ?
				";
			var result =
				ExecuteScalar<int>(sql, productProfile, tier, styleId, matrixOutput, matrixGain,
					(int)circuitConfiguration);

			if (result == 0) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// A stored or returned 0 is reported as null, so 0 can never be returned as an instrument
		/// id.
		/// </summary>
		public int? GetEngineeringInstrumentId(int hearingAidConfigurationId) {
			var sql = @"
				SELECT AID_STORAGE_LEGACY_ENGINEERING_INSTRUMENT_ID
				FROM   HEARING_AID_CONFIGURATION
				WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				";
			var result =
				ExecuteScalar<int>(sql, hearingAidConfigurationId);

			if (result == 0) {
				return null;
			}
			return result;
		}

		/// <summary>
		/// A circuit feature package id of null or 0 disables that filter. The clause (col = ? OR ?
		/// = 0) gets the same value twice: with 0 any package matches, and with 12 only package 12
		/// matches.
		/// </summary>
		public HearingAidConfigurationV2Data LookupMarketedConfigurationIds(int catalogId, string productProfile, string tier, int styleId,
			int matrixOutput, int matrixGain, int? circuitFeaturePackageId = null) {

			circuitFeaturePackageId = circuitFeaturePackageId == null ? 0 : circuitFeaturePackageId;
			var sql = @"
				SELECT AID_STORAGE_CATALOG_ID as CatalogId,
					MML.AID_STORAGE_MASTER_MARKETING_LINE_ID AS MasterMarketingLineId,
					AID_STORAGE_HEARING_AID_CONFIGURATION_ID as HearingAidConfigurationId
				FROM HEARING_AID_CONFIGURATION HAC
					INNER JOIN PRODUCT_PROFILE PP ON HAC.PRODUCT_PROFILE_ID = PP.ID
					INNER JOIN TIER T ON HAC.TIER_ID = T.ID
					INNER JOIN MARKETED_HEARING_AID_CONFIGURATION M ON HAC.ID = M.HEARING_AID_CONFIGURATION_ID
					INNER JOIN MASTER_MARKETING_LINE MML ON M.MASTER_MARKETING_LINE_ID = MML.ID
					INNER JOIN CATALOG C ON M.CATALOG_ID = C.ID
				WHERE AID_STORAGE_CATALOG_ID = ?
				  AND PP.NAME = ?
				  AND T.NAME = ?
				  AND STYLE_ID = ?
				  AND MATRIX_PEAK_OUTPUT = ?
				  AND MATRIX_MAX_GAIN = ?
				  AND (LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID = ? OR ? = 0)
				ORDER BY LEGACY_AID_STORAGE_CIRCUIT_FEATURE_PACKAGE_ID
				";
			// Sorting by package id means that when the filter is off, the row with the lowest
			// package id is returned.
			return
				ExecuteQuery<HearingAidConfigurationV2Data>(sql, catalogId, productProfile, tier, styleId, matrixOutput, matrixGain, circuitFeaturePackageId.Value, circuitFeaturePackageId.Value)
					.FirstOrDefault();
		}

		/// <summary>
		/// Sorting on UPPER(name) orders the formulas without regard to case. The result is
		/// returned as the query produced it, with no conversion of empty to null.
		/// </summary>
		public ICollection<FittingFormulaDataResult> GetFittingFormulasForProductProfile(string productProfile) {
			var sql = @"
				SELECT FF.NAME AS FittingFormula,
					FF.STRING_TRANSLATION_KEY AS StringKey,
					PPFF.IS_DEFAULT AS IsDefault
				FROM PRODUCT_PROFILE_MFG_FITTING_FORMULA PPFF
					INNER JOIN PRODUCT_PROFILE PP ON PPFF.PRODUCT_PROFILE_ID = PP.ID
					INNER JOIN FITTING_FORMULA FF ON PPFF.FITTING_FORMULA_ID = FF.ID
				WHERE PP.NAME = ?
				ORDER BY UPPER(FF.NAME)
				";
			return
				ExecuteQuery<FittingFormulaDataResult>(sql, productProfile);
		}

		public bool IsPiccoloConfigurationSupportedUsingAllKeys(IHearingAidConfigurationKey hearingAidConfigurationKey) {
			return _melverexSegmentInstrumentConfigurationProvider.IsPiccoloConfigurationSupportedUsingAllKeys(hearingAidConfigurationKey);
		}

		/// <summary>
		/// Returns one of three values: null when the id is unknown, true when the stored flag is
		/// 1, and false for any other value.
		/// </summary>
		public bool? IsPiccolo(int hearingAidConfigurationId) {
			var sql = @"
				SELECT IS_PICCOLO AS IsPiccolo
				FROM   HEARING_AID_CONFIGURATION
				WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				";
			var isPiccoloData = ExecuteQuery<IsPiccoloDataResult>(sql, hearingAidConfigurationId).FirstOrDefault();
			return (isPiccoloData == null) ? null : (isPiccoloData.IsPiccolo == 1);
		}

		/// <summary>
		/// Reads the data version number from a version file in a fixed subfolder of the common
		/// data path. A missing file throws InvalidDataException.
		/// </summary>
		public int GetMelverexExportDataVersion() {
			var file = Path.Combine(Path.Combine(_commonDataPath.GetCommonDataPath(), "ZenrovioProductData"), "Melverex.data.ver");
			if (!File.Exists(file)) {
				throw new InvalidDataException("Cannot find Melverex.data.ver file in ZenrovioProductData folder.");
			}

			// The text is parsed as an integer with invariant culture; surrounding whitespace such
			// as a trailing newline is accepted, but any other text throws.
			return Convert.ToInt32(File.ReadAllText(file), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Row shape for PiccoloProgramQuery; the property name matches its alias.
		/// </summary>
		private class ProgramDataResultPrivate
		{
			public string Program { get; set; }
		}

		/// <summary>
		/// Holds the raw integer flag that IsPiccolo compares with 1.
		/// </summary>
		private class IsPiccoloDataResult
		{
			public int IsPiccolo { get; set; }
		}

		/// <summary>
		/// The property names equal the unaliased columns of the first query in
		/// GetEquivalentConfigurationsInAllPrograms, which copies them into the second query's
		/// filters.
		/// </summary>
		private class EquivalentOriginalAidDataResult
		{
			public int TIER_ID { get; set; }
			public int STYLE_ID { get; set; }
			public int MATRIX_PEAK_OUTPUT { get; set; }
			public int MATRIX_MAX_GAIN { get; set; }
			public int CIRCUIT_CONFIGURATION_ID { get; set; }
			public int MASTER_MARKETING_LINE_ID { get; set; }
		}

		/// <summary>
		/// Only NotSupported can be promoted. InvalidConfiguration and Supported pass through
		/// unchanged, and the standalone check runs only on the NotSupported path.
		/// </summary>
		public ConfigurationSupportResult IsConfigurationSupported(int? hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion = null) {
			var supportResult = _melverexSegmentInstrumentConfigurationProvider
				.IsConfigurationSupported(hearingAidConfigurationId, firmwareConfigurationVersion, logicalParameterInterfaceVersion);

			// A standalone FC that is not found in the data is treated as supported.
			// If we can't find the firmware version map, assume the config is supported.
			if (supportResult == ConfigurationSupportResult.NotSupported &&
				firmwareConfigurationVersion.IsStandalone(_commonDataPath, null)) {
				supportResult = ConfigurationSupportResult.Supported;
			}

			return supportResult;
		}

		/// <summary>
		/// If no configuration matches the legacy values, the id lookup returns null and the
		/// support check returns InvalidConfiguration without running a query.
		/// </summary>
		public ConfigurationSupportResult IsConfigurationSupported(int productFamilyId, int styleId, int matrixOutput, int matrixGain, int circuitFeaturePackageId, FirmwareConfigurationVersion firmwareConfigurationVersion) {
			var hearingAidConfigurationId = GetHearingAidConfigurationId(productFamilyId, styleId, matrixOutput, matrixGain, circuitFeaturePackageId);
			return IsConfigurationSupported(hearingAidConfigurationId, firmwareConfigurationVersion);
		}

		/// <summary>
		/// Returns the first style marked default, or null if the configuration has no styles or
		/// none of them is the default.
		/// </summary>
		public string LookupDefaultHardwareParameterSetStyle(int hearingAidConfigurationId) {
			var hpssData = LookupAllHardwareParameterSetStyles(hearingAidConfigurationId);
			var match = hpssData?.FirstOrDefault(d => d.IsDefault);
			return match?.HardwareParameterSetStyle;
		}
		public ICollection<HardwareParameterSetStyleDataResult> LookupAllHardwareParameterSetStyles(int hearingAidConfigurationId) {
			return _melverexSegmentInstrumentConfigurationProvider.LookupAllHardwareParameterSetStyles(hearingAidConfigurationId);
		}

		public ICollection<DefaultParameterSetStyleDataResult> LookupAllDefaultHardwareParameterSetStyles(string programForSegment) {
			return _melverexSegmentInstrumentConfigurationProvider.LookAllDefaultHardwareParameterSetStyles(programForSegment);
		}

		public HearingAidDesignDetailsDataResult LookupHearingAidDesignDetails(int hearingAidConfigurationId) {
			return _melverexSegmentInstrumentConfigurationProvider.LookupHearingAidDesignDetails(hearingAidConfigurationId);
		}

		public FirmwareConfigurationVersion LookupMappedFirmwareConfigurationForFirmware(int hearingAidConfigurationId, FirmwareVersion firmwareVersion) {
			return _melverexSegmentInstrumentConfigurationProvider.LookupMappedFirmwareConfigurationForFirmware(hearingAidConfigurationId, firmwareVersion);
		}

		/// <summary>
		/// Marked obsolete with error set to true, so any call site fails to compile; its body only
		/// throws.
		/// </summary>
		[Obsolete("Replaced by GetEquivalentConfigurationsInAllPrograms due to Alreza situation.  Talk to Sam Rivers if you were using this.", error: true)]
		public ICollection<EquivalentConfigurationDataResult> GetEquivalentConfigurationsInOtherPrograms(int hearingAidConfigurationId, int catalogId, string hardwareParameterSetStyle = null) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Finds marketed Piccolo configurations in the same catalog that have the same marketing
		/// line, tier, style, matrix output, gain and circuit configuration as the source, across
		/// all programs and in release order. It then keeps only those that offer the requested
		/// hardware parameter set style.
		/// </summary>
		public ICollection<EquivalentConfigurationDataResult> GetEquivalentConfigurationsInAllPrograms(int hearingAidConfigurationId, int catalogId, string hardwareParameterSetStyle = null) {

			var queryResult = ExecuteQuery<EquivalentOriginalAidDataResult>(@"
				SELECT TIER_ID, STYLE_ID, MATRIX_PEAK_OUTPUT, MATRIX_MAX_GAIN, CIRCUIT_CONFIGURATION_ID, MASTER_MARKETING_LINE_ID
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID
					INNER JOIN CATALOG C ON MHAC.CATALOG_ID = C.ID
				WHERE IS_PICCOLO = 1
				AND HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?
				AND C.AID_STORAGE_CATALOG_ID = ?
				", hearingAidConfigurationId, catalogId);

			// Returns null when the source configuration is not a marketed Piccolo configuration
			// in this catalog.
			if (queryResult.Count == 0) {
				return null;
			}

			// If the source is marketed more than once in the catalog, only the first row's
			// attributes are used for the match.
			var sourceRow = queryResult.First();

			// The second query also matches the source configuration, so the source is in the list
			// when it offers the style.
			var localList = ExecuteQuery<EquivalentConfigurationDataResult>(@"
				SELECT
					   P.NAME AS Program,
					   HAC.AID_STORAGE_HEARING_AID_CONFIGURATION_ID AS HearingAidConfigurationId
				FROM MARKETED_HEARING_AID_CONFIGURATION MHAC
					 INNER JOIN CATALOG C ON MHAC.CATALOG_ID = C.ID
					 INNER JOIN HEARING_AID_CONFIGURATION HAC ON MHAC.HEARING_AID_CONFIGURATION_ID = HAC.ID
					 INNER JOIN PROGRAM P ON HAC.RELEASE_PROGRAM_ID = P.ID
				WHERE HAC.IS_PICCOLO = 1
				  AND C.AID_STORAGE_CATALOG_ID = ?
				  AND MHAC.MASTER_MARKETING_LINE_ID = ?
				  AND HAC.TIER_ID = ?
				  AND HAC.STYLE_ID = ?
				  AND HAC.MATRIX_PEAK_OUTPUT = ?
				  AND HAC.MATRIX_MAX_GAIN = ?
				  AND HAC.CIRCUIT_CONFIGURATION_ID = ?
				ORDER BY P.RELEASE_ORDER
				", catalogId, sourceRow.MASTER_MARKETING_LINE_ID, sourceRow.TIER_ID, sourceRow.STYLE_ID, sourceRow.MATRIX_PEAK_OUTPUT, sourceRow.MATRIX_MAX_GAIN, sourceRow.CIRCUIT_CONFIGURATION_ID);

			if (localList.Count == 0) {
				return null;
			}

			// When no style is given, the source's default style is used.
			if (hardwareParameterSetStyle == null) {
				hardwareParameterSetStyle = LookupDefaultHardwareParameterSetStyle(hearingAidConfigurationId);
			}

			var validConfigurations = new ConcurrentBag<EquivalentConfigurationDataResult>();

			// Style lookups run in parallel, one segment query per candidate, and the matches go
			// into a concurrent bag.
			Parallel.ForEach(localList, dataRow => {
				var hpss = LookupAllHardwareParameterSetStyles(dataRow.HearingAidConfigurationId);
				// Comparing with true makes a null style list count as no match, not as an
				// exception.
				if (hpss?.Any(x => x.HardwareParameterSetStyle == hardwareParameterSetStyle) == true) {
					validConfigurations.Add(dataRow);
				}
			});

			if (validConfigurations.Count == 0) {
				return null;
			}

			// Filtering localList, instead of returning the bag, brings back the release-order
			// sort that the parallel loop lost.
			return localList.Where(x => validConfigurations.Contains(x)).ToList();
		}

		/// <summary>
		/// Collects circuit codes from each Piccolo program's segment in parallel and merges them
		/// into one dictionary keyed by configuration id.
		/// </summary>
		public IReadOnlyDictionary<int, IReadOnlyList<ProductCircuitCodeData>> GetAllProductCircuitCodes() {
			var programQuery = ExecuteQuery<ProgramDataResultPrivate>(PiccoloProgramQuery);

			// Dictionary is not thread-safe, so every merge from the parallel loop is done under
			// this lock.
			var dictLock = new object();
			var dictAll = new Dictionary<int, IReadOnlyList<ProductCircuitCodeData>>();
			Parallel.ForEach(programQuery, programRow => {
				var dictForThisSegment = _melverexSegmentInstrumentConfigurationProvider.GetAllProductCircuitCodes(programRow.Program);
				lock (dictLock) {
					foreach (var x in dictForThisSegment) {
						// Add requires each configuration id to come from only one program; an id
						// returned by two programs makes it throw ArgumentException.
						dictAll.Add(x.Key, x.Value);
					}
				}
			});
			return dictAll;
		}

		/// <summary>
		/// Picks battery data without any database battery table. Ids below 21080 return null
		/// before any query. Other ids load the configuration row, split on the rechargeable flag,
		/// and then on style id and product profile. Any rechargeable style id not listed throws
		/// NotImplementedException.
		/// </summary>
		public BatteryCharacteristics GetBatteryCharacteristics(IHearingAidConfigurationKey hearingAidConfigurationKey, int manufacturingVariationPackageId)
		{
			if (hearingAidConfigurationKey.HearingAidConfigurationId < 21080)
			{
				// Non-rechargeable
				return null;
			}

			var hearingAidConfigurationData = PopulateHearingAidConfiguration(hearingAidConfigurationKey);
			// ConnectivityCapabilitiesId is read as a flags enum, so the size-10 result needs only
			// the mobile Bluetooth programming bit, whatever other bits are set.
			if (!hearingAidConfigurationData.IsRechargeable)
			{
				// Non-rechargeable
				if (((ConnectivityCapabilities)hearingAidConfigurationData.ConnectivityCapabilitiesId)
					.HasFlag(ConnectivityCapabilities.BluetoothProgrammingFromMobile))
				{
					// Non-rechargeable with Z10 size battery
					return new BatteryCharacteristics
					{
						IsRechargeable = false,
						NonRechargeableBatterySize = "10"
					};
				}
				// Non-rechargeable with Zinc Air 312 size battery
				return new BatteryCharacteristics
				{
					IsRechargeable = false,
					NonRechargeableBatterySize = "312"
				};
			}

			// For style 35, the exact profile names are checked first, then the two
			// case-insensitive prefixes, and finally a fallback. A profile that matches an exact
			// name never reaches the prefix checks.
			if (hearingAidConfigurationData.StyleId == 35)
			{
				// RIC
				if (hearingAidConfigurationData.ProductProfile == "Gobstopper Plus" ||
					hearingAidConfigurationData.ProductProfile == "Yak" ||
					hearingAidConfigurationData.ProductProfile == "Zinger")
				{
					// MARS
					return new BatteryCharacteristics
					{
						IsRechargeable = true,
						NormalDrainInMilliAmps = 0.5,
						BleStreamingDrainInMilliAmps = 0.82,
						NfmiStreamingDrainInMilliAmps = 1.03,
						BatteryCapacityInMilliAmpHours = 27,
						StateOfChargeTableKey = GetStateOfChargeTableKeyFromManufacturingVariationPackageId(
							manufacturingVariationPackageId)
					};
				}
				// In this branch and the fallback, capacity depends on the package id: package 2
				// gives 27.7 and any other package gives 29.3.
				if (hearingAidConfigurationData.ProductProfile.StartsWith("Airhead", StringComparison.InvariantCultureIgnoreCase))
				{
					// Bartlett Airheads
					return new BatteryCharacteristics
					{
						IsRechargeable = true,
						NormalDrainInMilliAmps = 0.62,
						BleStreamingDrainInMilliAmps = 1.12,
						NfmiStreamingDrainInMilliAmps = 1.15,
						BatteryCapacityInMilliAmpHours = manufacturingVariationPackageId == 2 ? 27.7 : 29.3,
						StateOfChargeTableKey = GetStateOfChargeTableKeyFromManufacturingVariationPackageId(
							manufacturingVariationPackageId)
					};
				}
				// This branch sets a fixed table key instead of deriving it from the package id.
				// It also sets no NFMI drain, so that property keeps its default.
				if (hearingAidConfigurationData.ProductProfile.StartsWith("Aloe", StringComparison.InvariantCultureIgnoreCase))
				{
					// You Dinah Aloe
					return new BatteryCharacteristics
					{
						IsRechargeable = true,
						NormalDrainInMilliAmps = 0.43,
						BleStreamingDrainInMilliAmps = 0.75,
						BatteryCapacityInMilliAmpHours = 20,
						StateOfChargeTableKey = "Zenipower_Z22A"
					};
				}
				
				// Ayana (and Airheads)
				return new BatteryCharacteristics
				{
					IsRechargeable = true,
					NormalDrainInMilliAmps = 0.62,
					BleStreamingDrainInMilliAmps = 0.93,
					NfmiStreamingDrainInMilliAmps = 1.15,
					BatteryCapacityInMilliAmpHours = manufacturingVariationPackageId == 2 ? 27.7 : 29.3,
					StateOfChargeTableKey = GetStateOfChargeTableKeyFromManufacturingVariationPackageId(
						manufacturingVariationPackageId)
				};
			}
			// For style 300, only BLE drain varies by profile. No branch sets NFMI drain, and
			// capacity is 19 or 20 whatever the package id.
			if (hearingAidConfigurationData.StyleId == 300)
			{
				// RIC Thin Tube
				if (hearingAidConfigurationData.ProductProfile == "Gummy Plus" ||
					hearingAidConfigurationData.ProductProfile == "Yum Yum" ||
					hearingAidConfigurationData.ProductProfile == "Ziti")
				{
					// MARS
					return new BatteryCharacteristics
					{
						IsRechargeable = true,
						NormalDrainInMilliAmps = 0.47,
						BleStreamingDrainInMilliAmps = 0.78,
						BatteryCapacityInMilliAmpHours = 19,
						StateOfChargeTableKey = GetStateOfChargeTableKeyFromManufacturingVariationPackageId(
							manufacturingVariationPackageId)
					};
				}
				// The prefix check is case-insensitive, so the profile names differ from the
				// fallback only in their BLE drain of 1.08.
				if (hearingAidConfigurationData.ProductProfile.StartsWith("Airhead", StringComparison.InvariantCultureIgnoreCase))
				{
					// Bartlett Airheads
					return new BatteryCharacteristics
					{
						IsRechargeable = true,
						NormalDrainInMilliAmps = 0.58,
						BleStreamingDrainInMilliAmps = 1.08,
						BatteryCapacityInMilliAmpHours = 20,
						StateOfChargeTableKey = GetStateOfChargeTableKeyFromManufacturingVariationPackageId(
							manufacturingVariationPackageId)
					};
				}
				// Ayana (and Airheads)
				return new BatteryCharacteristics
				{
					IsRechargeable = true,
					NormalDrainInMilliAmps = 0.58,
					BleStreamingDrainInMilliAmps = 0.90,
					BatteryCapacityInMilliAmpHours = 20,
					StateOfChargeTableKey = GetStateOfChargeTableKeyFromManufacturingVariationPackageId(
						manufacturingVariationPackageId)
				};
			}

			// Style ids 1, 7 and 2 share one fixed set of values and a fixed table key, whatever
			// the product profile or package id.
			if (hearingAidConfigurationData.StyleId == 1 || hearingAidConfigurationData.StyleId == 7 || hearingAidConfigurationData.StyleId == 2)
			{
				// You Dinah
				return new BatteryCharacteristics
				{
					IsRechargeable = true,
					NormalDrainInMilliAmps = 0.43,
					BleStreamingDrainInMilliAmps = 0.767,
					BatteryCapacityInMilliAmpHours = 19,
					StateOfChargeTableKey = "Zenipower_Z22A"
				};
			}

			// Same values as the previous branch, for style ids 4 and 302.
			if (hearingAidConfigurationData.StyleId == 4 || hearingAidConfigurationData.StyleId == 302)
			{
				// Victory
				return new BatteryCharacteristics
				{
					IsRechargeable = true,
					NormalDrainInMilliAmps = 0.43,
					BleStreamingDrainInMilliAmps = 0.767,
					BatteryCapacityInMilliAmpHours = 19,
					StateOfChargeTableKey = "Zenipower_Z22A"
				};
			}

			// Only rechargeable configurations reach this point, so a non-rechargeable one never
			// throws here.
			throw new NotImplementedException("GetBatteryCharacteristics not implemented for HearingAidConfigurationId " +
												hearingAidConfigurationData.HearingAidConfigurationId);
		}

		/// <summary>
		/// Turns a manufacturing variation package id into a state-of-charge table key. Ids 0 and 1
		/// share one key, id 2 has its own key (the same one the fixed branches use), and any other
		/// id throws NotImplementedException.
		/// </summary>
		private string GetStateOfChargeTableKeyFromManufacturingVariationPackageId(int manufacturingVariationPackageId)
		{
			switch (manufacturingVariationPackageId)
			{
				case 0: // Unknown
				case 1: // Z10A
					return "Varta_Accu60And90";
				case 2: // Z22A
					return "Zenipower_Z22A";
			}

			// Reached for any package id other than 0, 1 or 2, such as 3, which makes every
			// table-derived battery branch throw for that id.
			throw new NotImplementedException("Don't know StateOfChargeTableKey for ManufacturingVariationPackageId " + manufacturingVariationPackageId);
		}
	}
}
