/*
 * Clears the stored data log for each fitted side that is a virgin aid, or whose instrument
 * reports a data-log-cleared time before a fixed cutoff. Virgin aids are cleared without reading
 * the instrument. A null reference raised while a side's firmware control is null is reported as a
 * communications exception for that side. Swap fits continue to ClearHearingAidLockCodeState, and
 * other types to ApplyBestFitState.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Components;


namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class ClearDataLogState : StartFittingStateBase
    {
        public ClearDataLogState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override Task<StartFittingStateBase> EnterAsync()
        {
            foreach (var side in this.StateMachine.FittingSide.GetSingleSideIterator())
            {
                // The continue skips the instrument read for virgin aids.
                if (this.StateMachine.StartFittingAids[side].FittingProgress == FittingProgress.Virgin)
                {
                    ProFitController.Instance.SessionController.FittingController.Model.FittingDataManager.Instruments[side].DataLogSideManager.ClearDataLog(true);
                    continue;
                }

                try
                {
                    // Reads Mda.DataLogClearedTime from the instrument through the firmware's
                    // digital parameter access.
                    var dataLogClearedTime = this.StateMachine.ActiveDeviceModels[side].FirmwareControl.GetComponent<IDigitalParameterAccess>().ReadValue<DateTime>(Mda.DataLogClearedTime, true, true);

                    // A cleared time earlier than the cutoff causes the local data log to be
                    // cleared.
                    if (dataLogClearedTime < new DateTime(2001, 1, 1))
                    {
                        ProFitController.Instance.SessionController.FittingController.Model.FittingDataManager.Instruments[side].DataLogSideManager.ClearDataLog(true);
                    }
                }
                catch (NullReferenceException exception) when (this.StateMachine.ActiveDeviceModels[side].FirmwareControl == null)
                {
                    // Reached only when the firmware control has become null; other null
                    // references propagate unchanged.
                    throw new CommunicationsException(side, $"Unexpected {side} side disconnect.", exception);
                }
            }

            return this.StateMachine.FittingType == FittingType.SwapFit
                       ? Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<ClearHearingAidLockCodeState>())
                       : Task.FromResult((StartFittingStateBase)this.StateMachine.StateFactory.CreateStartFittingState<ApplyBestFitState>());
        }
    }
}
