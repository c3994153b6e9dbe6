using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Best fit sub service implementation for the wireless feature
    /// </summary>
    public class WirelessBestFitSubService : BestFitSubServiceBase
    {
        /// <inheritdoc />
        public override void ApplyBestFitSingle(
            int presetIndex, 
            ITarget target,
            PatientAgeGroup patientAgeGroup, 
            BestFitSideContext bestFitSideContext,
            BestFitPreferences preferences)
        {
        }
    }
}
