using System;
using PRINOZO.Common.DataAccess;

namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// Contributes the model measurement provider (receiver, microphone, circuit, HA1-to-HA2 and
    /// acoustic plumbing measurements of the segment exports) to a data access bundle.
    /// </summary>
    public class SQLiteModelMeasurementRepositoryProvider : RepositoryProvider
    {
        public override Type ComponentType => typeof(SQLiteModelMeasurementProvider);

        public override bool IsComponentSupportedFor(RepositoryBindingContext context) => true;

        public override object CreateComponent(RepositoryBindingContext context) => new SQLiteModelMeasurementProvider();
    }
}
