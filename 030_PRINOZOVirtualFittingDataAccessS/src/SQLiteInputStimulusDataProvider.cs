using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
    /// <summary>
    /// A data provider of the input stimuli, stored in the Melverex real-ear modeling database as the acoustic view
    /// conversion data are (a real-ear modeling data row named by its type): the long-term average speech spectrum
    /// ("LTASS") and the music spectrum ("Music") in 100 Hz and third-octave bands, each taken to the asked overall
    /// level, and the filter of a non-acoustic input ("&lt;environment&gt; Input Filter"), none where no row is stored.
    /// </summary>
    public class SQLiteInputStimulusDataProvider : MelverexSQLiteDataProviderBaseBase, IInputStimulusDataProvider
    {
        [NeedsDependency]
        private readonly IRealEarModelingSQLiteConnectionProvider _connectionProvider;

        public Spectrum GetLtass100HzBandwidthAtLevel(int inputLevel) => AtLevel(GetSpectrum("LTASS 100Hz", SpectrumDefinition.Broadband100), inputLevel);

        public Spectrum GetLtassThirdOctaveBandwidthAtLevel(int inputLevel) => AtLevel(GetSpectrum("LTASS Third Octave", SpectrumDefinition.ThirdOctave), inputLevel);

        public Spectrum GetMusicSpectrum100HzBandwidthAtLevel(int inputLevel) => AtLevel(GetSpectrum("Music 100Hz", SpectrumDefinition.Broadband100), inputLevel);

        public Spectrum GetMusicSpectrumThirdOctaveBandwidthAtLevel(int inputLevel) => AtLevel(GetSpectrum("Music Third Octave", SpectrumDefinition.ThirdOctave), inputLevel);

        public Spectrum GetNonAcousticInputFilter(EnvironmentName environmentName) =>
            GetSpectrum(environmentName.Name + " Input Filter", SpectrumDefinition.Broadband100) ??
            new Spectrum(Enumerable.Repeat(0.0, SpectrumDefinition.Broadband100.Count), SpectrumDefinition.Broadband100);

        /// <summary>The stored band levels moved together so that their power sum is the input level.</summary>
        private static Spectrum AtLevel(Spectrum bandLevels, int inputLevel)
        {
            if (bandLevels == null)
            {
                throw new InvalidOperationException("The real-ear modeling data hold no spectrum of this input stimulus.");
            }

            var overallLevel = 10 * Math.Log10(bandLevels.Levels.Sum(level => Math.Pow(10, level / 10)));
            return bandLevels + (inputLevel - overallLevel);
        }

        private Spectrum GetSpectrum(string typeName, SpectrumDefinition definition)
        {
            const string query = @"SELECT remd.DATA
				FROM REAL_EAR_MODELING_DATA remd
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				WHERE remdt.Name = ?";
            var record = ExecuteQuery<SQLiteModelMeasurementProvider.MelverexSpectrumRecord>(_connectionProvider.GetConnection, query, typeName).SingleOrDefault();
            return record == null
                ? null
                : new Spectrum(record.Data.Split(',').Select(value => Convert.ToDouble(value.Trim(), CultureInfo.InvariantCulture)).ToArray(), definition);
        }
    }
}
