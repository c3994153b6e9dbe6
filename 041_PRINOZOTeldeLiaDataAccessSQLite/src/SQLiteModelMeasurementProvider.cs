/*
 * Serves measured spectra and per-input gain values for a hearing aid configuration from the
 * product data SQLite database. Each spectrum method passes a SpectrumType to GetMeasurement. That
 * method walks from the configuration to its design's electroacoustic parts, parses their stored
 * comma-separated text into doubles, and picks an 80 or 100 point definition. The two gain methods
 * pass a column name to GetAudioInputMeasurement, which returns values keyed by the parsed input
 * type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
	public class SQLiteModelMeasurementProvider : MelverexSegmentSQLiteDataProviderBase,
		IReceiverMeasurementProvider, IMicrophoneMeasurementProvider,
		ICircuitMeasurementProvider, IHa1ToHa2CorrectionDataProvider, IAcousticPlumbingMeasurementProvider
	{
		/// <summary>
		/// Returned by SegmentConnectionProvider, so every query in the base class runs on this
		/// connection.
		/// </summary>
		[NeedsDependency]
		private readonly IHearingAidProductDataSQLiteConnectionProvider _connectionProvider;

		public Spectrum GetHearClear2(int hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.HearClear2, hearingAidConfigurationId);
		}

		public Spectrum GetSystemSaturation(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.SystemSaturation, hearingAidConfigurationId);
		}

		public Spectrum GetSystemSaturationOclPlus(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.SystemSaturationPlus, hearingAidConfigurationId);
		}

		public Spectrum GetReceiverSensitivity(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.ReceiverSensitivity, hearingAidConfigurationId);
		}

		public Spectrum GetMicrophoneSensitivity(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.MicrophoneSensitivity, hearingAidConfigurationId);
		}

		public Spectrum GetCircuitInputResponse(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.CircuitInput, hearingAidConfigurationId);
		}

		public Spectrum GetCircuitOutputResponse(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.CircuitOutput, hearingAidConfigurationId);
		}

		public IDictionary<CircuitAudioInputType, Double> GetPreAmpGain(Int32 hearingAidConfigurationId)
		{
			return GetAudioInputMeasurement("NOMINAL_AMP_GAIN", hearingAidConfigurationId);
		}

		public IDictionary<CircuitAudioInputType, Double> GetDecimationFilterGain(Int32 hearingAidConfigurationId)
		{
			return GetAudioInputMeasurement("NOMINAL_DECIMATION_FILTER_GAIN", hearingAidConfigurationId);
		}

		public Spectrum GetHa1ToHa2CorrectionSpectrum(Int32 hearingAidConfigurationId)
		{
			return GetMeasurement(SpectrumType.Ha1ToHa2Correction, hearingAidConfigurationId);
		}

		/// <summary>
		/// The caller picks the spectrum type; any type goes through the same query.
		/// </summary>
		public Spectrum GetAcousticPlumbingSpectrum(Int32 hearingAidConfigurationId, SpectrumType acousticPlumbingSpectrumType)
		{
			return GetMeasurement(acousticPlumbingSpectrumType, hearingAidConfigurationId);
		}

		protected override IMelverexSegmentSQLiteConnectionProvider SegmentConnectionProvider
		{
			get { return _connectionProvider; }
		}

		private Spectrum GetMeasurement(SpectrumType type, Int32 hearingAidConfigurationId)
		{
			// The configuration id goes first to the base overload and again as the second ?
			// parameter, after the type. SingleOrDefault gives null for no row and throws if
			// several parts carry this spectrum type.
			var result = ExecuteQuery<MelverexSpectrumRecord>(hearingAidConfigurationId, @"
				SELECT
					spectrum.SPECTRUM_DATA AS Data
				FROM HEARING_AID_CONFIGURATION hac
					INNER JOIN HEARING_AID_DESIGN_CONFIGURATION_ELECTROACOUSTIC_PART map ON map.HEARING_AID_DESIGN_CONFIGURATION_ID = hac.HEARING_AID_DESIGN_CONFIGURATION_ID
					INNER JOIN SPECTRUM_FOR_ELECTROACOUSTIC_PART spectrum ON map.ELECTROACOUSTIC_PART_ID = spectrum.ELECTROACOUSTIC_PART_ID 
				WHERE spectrum.SPECTRUM_TYPE = ?
					AND hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?",
				(Int32)type, hearingAidConfigurationId).SingleOrDefault();

			if (result == null)
			{
				return null;
			}

			// Invariant culture makes "1.5" parse as one and a half on any machine locale, and
			// Trim drops the space after each comma. So "1.5, 2" becomes [1.5, 2.0]. An empty item
			// throws FormatException.
			var doubleSpectrumData = result.Data.Split(',').Select(x => Convert.ToDouble(x.Trim(), CultureInfo.InvariantCulture)).ToArray();

			SpectrumDefinition definition;
			// Only the point count selects the definition. For example, a 90 point record throws
			// instead of returning a spectrum.
			if (doubleSpectrumData.Length == 80)
			{
				definition = SpectrumDefinition.Broadband80;
			}
			else if (doubleSpectrumData.Length == 100)
			{
				definition = SpectrumDefinition.Broadband100;
			}
			else
			{
				throw new InvalidOperationException("The MeasurementProvider does not know how to handle a measurement with " + doubleSpectrumData.Length +
					" points.");
			}

			return new Spectrum(doubleSpectrumData, definition);
		}

		private IDictionary<CircuitAudioInputType, Double> GetAudioInputMeasurement(String field, Int32 hearingAidConfigurationId)
		{
			// The column name is spliced into the SQL text because a column cannot be a ?
			// parameter. Only the two constant column names from this class reach here.
			var sql = string.Format(CultureInfo.InvariantCulture, @"
				SELECT INPUT_TYPE AS InputType,
					   {0} AS DoubleValue
				FROM HEARING_AID_DESIGN_AUDIO_INPUT_CONFIGURATION aic
					 INNER JOIN HEARING_AID_DESIGN_CONFIGURATION hadc ON aic.HEARING_AID_DESIGN_ID = hadc.HEARING_AID_DESIGN_ID
					 INNER JOIN HEARING_AID_CONFIGURATION hac ON hac.HEARING_AID_DESIGN_CONFIGURATION_ID = hadc.ID
				WHERE hac.AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", field);
			var rows = ExecuteQuery<AudioInputMeasurementHolder>(hearingAidConfigurationId, sql, hearingAidConfigurationId);

			// Unlike GetMeasurement, an empty result gives an empty dictionary, not null.
			if (rows == null || rows.Count == 0)
			{
				return new Dictionary<CircuitAudioInputType, Double>();
			}
			
			Dictionary<CircuitAudioInputType, Double> measurements = new Dictionary<CircuitAudioInputType, Double>();
			foreach (var row in rows)
			{
				CircuitAudioInputType inputType;
				// Case-insensitive, so text differing from a member name only in case still
				// matches. If two rows have the same input type, the later value overwrites the
				// earlier one.
				if (Enum.TryParse(row.InputType, true, out inputType))
				{
					measurements[inputType] = row.DoubleValue;
				}
				else
				{
					// One unknown input type fails the whole call instead of being skipped.
					throw new InvalidOperationException("Unknown audio input type: " + row.InputType);
				}
			}

			return measurements;
		}

		/// <summary>
		/// Filled through the column alias Data in GetMeasurement's query.
		/// </summary>
		public class MelverexSpectrumRecord
		{
			public String Data { get; set; }
		}

		/// <summary>
		/// The query aliases InputType and DoubleValue map onto these properties.
		/// </summary>
		private class AudioInputMeasurementHolder
		{
			public String InputType { get; set; }
			public Double DoubleValue { get; set; }
		}
	}
}
