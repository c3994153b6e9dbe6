using System.Threading.Tasks;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// Checks for an invalid audiogram between the hearing aid and the chosen fitting in applicable fitting sides.
    /// </summary>
    /// <seealso cref="ProFit.Application.Main.StartFittingStateMachine.States.StartFittingStateBase" />
    public class CheckForInvalidAudiogramState : StartFittingStateBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckForInvalidAudiogramState" /> class.
        /// </summary>
        /// <param name="stateMachine">An objected conforming to IStartFittingStateMachine.</param>
        public CheckForInvalidAudiogramState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state and begins execution of the specific state.
        /// </summary>
        public override Task<StartFittingStateBase> EnterAsync()
        {
            bool alert = false;

            // Each side is checked on its own, and the alert is raised once for all sides.
            foreach (FittingSide fittingSide in StateMachine.FittingSide.GetSingleSideIterator())
            {
                var vha = StateMachine.ActiveDeviceModels[fittingSide].VirtualHearingAid;
                IPatientInformationFeature pif = vha.GetComponent<IPatientInformationFeature>();
                var fittingFormula = vha.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>().FittingFormula.Position;

                // CROS receivers are left out of the check.
                if (vha.HearingAidConfiguration.CrosDeviceType != PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.CrosReceiver)
                {
                    // The audiogram is checked against the side's formula without estimated
                    // points, so only measured points decide validity.
                    alert |= !pif.GetAudiogramForSide(fittingSide.ToPrinozo()).RemoveEstimatedPoints().IsValid(fittingFormula);
                }
            }

            if (alert)
            {
                // The alert only warns the user; the flow always goes on to clearing the data log.
                CommUI.AlertToInvalidAudiogram();
            }

            return Task.FromResult((StartFittingStateBase)StateMachine.StateFactory.CreateStartFittingState<ClearDataLogState>());
        }
    }
}
