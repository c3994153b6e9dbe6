using System;
using PRINOZO.Common.DataAccess;

namespace PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider
{
    /// <summary>
    /// Contributes the segment provider (the release program of a configuration, read from the
    /// master export) to a data access bundle.
    /// </summary>
    public class SQLiteMelverexSegmentProviderFactory : RepositoryProvider
    {
        public override Type ComponentType => typeof(IMelverexSegmentProvider);

        public override bool IsComponentSupportedFor(RepositoryBindingContext context) => true;

        public override object CreateComponent(RepositoryBindingContext context) => new SQLiteMelverexSegmentProvider();
    }
}
