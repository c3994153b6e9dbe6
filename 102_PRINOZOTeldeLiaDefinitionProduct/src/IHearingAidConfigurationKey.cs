/*
 * The four values that identify a hearing-aid configuration: id, CROS device type, side and
 * hardware parameter set style.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IHearingAidConfigurationKey
    {
        int HearingAidConfigurationId { get; }
        CrosDeviceType CrosDeviceType { get; }
        Side Side { get; }
        string HardwareParameterSetStyle { get; }
    }
}
