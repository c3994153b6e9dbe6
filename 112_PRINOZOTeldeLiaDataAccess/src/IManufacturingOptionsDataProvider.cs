using System.Collections.Generic;

namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The manufacturing options export: the options a hearing aid configuration's circuit can be
    /// ordered with.
    /// </summary>
    public interface IManufacturingOptionsDataProvider
    {
        ICollection<ManufacturingOptionDataResult> GetCircuitOptions(int hearingAidConfigurationId);
    }
}
