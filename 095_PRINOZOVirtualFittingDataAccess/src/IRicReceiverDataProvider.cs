using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads which RIC receiver types a hearing aid configuration supports.
    /// </summary>
    public interface IRicReceiverDataProvider
    {
        IReadOnlyCollection<RicReceiverType> GetSupportedRicReceiverTypes(int hearingAidConfigurationId);
    }
}
