/*
 * Adjusts the shared IMC REM tool for one module. The measurement-in-progress query also accepts
 * RetIncompatibleAmrpVersion, a go-to-position error stops the running operation before the base
 * handler runs, and an operation counts as ended only when the tool status is empty.
 */
using ProFit.OfficeSystem.Noah4;
using System.Linq;
using Himsa.IMC2.DataDefinitions;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    class AvantREMTool : IMCRemTool
    {
        public AvantREMTool(IModule module) : base(module)
        {
        }

        /// <summary>
        /// For GetMeasurementInProgress, RetIncompatibleAmrpVersion joins whatever results the
        /// caller allows; every other command passes through unchanged.
        /// </summary>
        public override IMC2RetParam ExecuteCommand(IMCCommandEnum command, int info, ref object data, IMC2RetParam[] allowedResults = null)
        {
            if (command == IMCCommandEnum.GetMeasurementInProgress)
            {
                IMC2RetParam[] amrpVersion = {IMC2RetParam.RetIncompatibleAmrpVersion};
                if (allowedResults == null)
                {
                    allowedResults = amrpVersion;
                }
                else
                {
                    // Concat builds a new array, so the caller's array is untouched;
                    // {RetParamSuccess} becomes {RetParamSuccess, RetIncompatibleAmrpVersion}.
                    allowedResults = allowedResults.Concat(amrpVersion).ToArray();
                }
            }

            return base.ExecuteCommand(command, info, ref data, allowedResults);
        }

        /// <summary>
        /// Called when an error has been received by the communications module.
        /// </summary>
        /// <param name="error">Error information.</param>
        protected override void OnError(ErrorInfo error)
        {
            // Fatal error - no wait time
            if (error.ErrorType == IMCErrorType.GoToPosition)
            {
                // Stopping and the base handling both happen under the state lock.
                lock (LockOperationStateChanges)
                {
                    IMCRemOperation op = CurrentOperation;
                    if (op != null)
                    {
                        if (op.State == RemOperationState.Executing || op.State == RemOperationState.Stopping)
                        {
                            if (op.CanStop)
                            {
                                op.Stop();
                            }
                        }
                    }
                    base.OnError(error);
                }
            }
            else
            {
                base.OnError(error);
            }
        }

        public override bool ValidateEndedStatus(IMCRemOperation operation, string toolStatus)
        {
            // A null status does not equal string.Empty, so it returns false.
            return toolStatus == string.Empty;
        }
    }
}
