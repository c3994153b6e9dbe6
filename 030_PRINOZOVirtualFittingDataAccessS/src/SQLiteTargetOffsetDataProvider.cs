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
    /// A data provider of the target offsets of the environments, stored in the Melverex real-ear modeling database as
    /// the input stimuli are ("&lt;environment&gt; Four Segment Target Offset", "... Three Segment Target Offset", in
    /// 100 Hz bands); an environment with no row stored has no offset.
    /// </summary>
    public class SQLiteTargetOffsetDataProvider : MelverexSQLiteDataProviderBaseBase, ITargetOffsetDataProvider
    {
        [NeedsDependency]
        private readonly IRealEarModelingSQLiteConnectionProvider _connectionProvider;

        public Spectrum GetFourSegmentNonAcousticTargetOffset(EnvironmentName environmentName) => GetOffset(environmentName.Name + " Four Segment Target Offset");

        public Spectrum GetThreeSegmentNonAcousticTargetOffset(EnvironmentName environmentName) => GetOffset(environmentName.Name + " Three Segment Target Offset");

        private Spectrum GetOffset(string typeName)
        {
            const string query = @"SELECT remd.DATA
				FROM REAL_EAR_MODELING_DATA remd
				INNER JOIN REAL_EAR_MODELING_DATA_TYPE remdt ON remdt.ID = remd.REAL_EAR_MODELING_DATA_TYPE_ID
				WHERE remdt.Name = ?";
            var record = ExecuteQuery<SQLiteModelMeasurementProvider.MelverexSpectrumRecord>(_connectionProvider.GetConnection, query, typeName).SingleOrDefault();
            return new Spectrum(record?.Data.Split(',').Select(value => Convert.ToDouble(value.Trim(), CultureInfo.InvariantCulture)).ToArray()
                                ?? new double[SpectrumDefinition.Broadband100.Count], SpectrumDefinition.Broadband100);
        }
    }
}
