using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.Framework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads the service data (named values per service name) of a hearing aid configuration for a
    /// firmware configuration version.
    /// </summary>
    public interface IHearingAidServiceDataProvider
    {
        IReadOnlyDictionary<string, ServiceData> GetServiceData(IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion);
    }
}
