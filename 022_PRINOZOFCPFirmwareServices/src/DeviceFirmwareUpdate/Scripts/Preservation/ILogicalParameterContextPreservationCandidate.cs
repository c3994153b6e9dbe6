using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    /// <summary>
    /// Preservation candidate for one parameter context; the group candidates it creates hold it as their ancestor.
    /// </summary>
    public interface ILogicalParameterContextPreservationCandidate : ILogicalEntityPreservationCandidate<ILogicalParameterContext>
    {
    }
}
