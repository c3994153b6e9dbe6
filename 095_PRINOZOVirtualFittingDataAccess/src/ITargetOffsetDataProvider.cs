using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Provides the target offsets of the non-acoustic environments (streaming, telecoil, ...), by hardware generation.
    /// </summary>
    public interface ITargetOffsetDataProvider
    {
        Spectrum GetFourSegmentNonAcousticTargetOffset(EnvironmentName environmentName);

        Spectrum GetThreeSegmentNonAcousticTargetOffset(EnvironmentName environmentName);
    }
}
