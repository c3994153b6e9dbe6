/*
 * Clears the captured self-check baseline on one side and then checks the device's fresh
 * self-diagnosis status to decide whether the clear worked. BeginFeatureImpl returns the
 * IAsyncResult of BeginSelfCheckClear, and EndFeatureImpl finishes that operation through the
 * inherited _AsyncResult. The manager supplied to the constructor is queried only after the end
 * call returns. The result is judged by the status read back from the device, not by whether the
 * end call completed.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FeatureCommands
{
    /// <summary>
    /// MonauralSelfDiagnosisClearCommandProxy
    /// </summary>
    internal class MonauralSelfDiagnosisClearCommandProxy : AsynchronousFeatureCommandProxy
    {
        #region Fields

        /// <summary>
        /// Only stored and returned through CancelPendingCommandsOnFailed and
        /// IsCancelPendingCommandsOnFailed; nothing else in this class reads it.
        /// </summary>
        private bool _cancelPendingCommandsOnFailed;
        private readonly SelfDiagnosisManager _selfDiagnosisManager;
        /// <summary>
        /// Kept as Side because GetNonCachedSelfDiagnosisStatus takes a Side; it is converted with
        /// ToFittingSide only when the completed event is built.
        /// </summary>
        private readonly Side _side;
        #endregion

        #region Properties
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MonauralSelfDiagnosisClearCommandProxy"/> class.
        /// </summary>
        public MonauralSelfDiagnosisClearCommandProxy(Side side, SelfDiagnosisManager selfDiagnosisManager)
        {
            _side = side;
            _selfDiagnosisManager = selfDiagnosisManager;
        }

        #endregion // Constructor



        #region AsynchronousFeatureCommandProxy Implementation

        /// <summary>
        /// Determines whether [is instrument valid for feature] [the specified fi].
        /// </summary>
        public override bool IsInstrumentValidForFeature(IFittingInstrument fi)
        {
            // If there is no self-check service, or the service has no captured baseline, the
            // result is false, so a clear is offered only when there is a baseline to remove.
            return fi.SelfDiagnosisSideManager.SelfCheckService?.IsBaselineCaptured ?? false;
        }

        /// <summary>
        /// Begins the feature implementation.
        /// </summary>
        protected override IAsyncResult BeginFeatureImpl(IBinauralFeatureCommandServices featureCommandServices, FittingSide side)
        {
            // Unlike the test command, no progress event is fired before the clear starts.
            return featureCommandServices.FeatureCommandAgent.BeginSelfCheckClear();
        }

        /// <summary>
        /// End Feature Implementation
        /// </summary>
        protected override FeatureCommandCompletionResults EndFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
            var commandCompletionResults = new FeatureCommandCompletionResults();
            var completeEventArgsInfo = new FeatureCommandCompletionInfo();

            // No try/catch surrounds this call, so any exception it throws leaves EndFeatureImpl
            // before a status is read or a completed event is built.
            featureCommandServices.FeatureCommandAgent.EndSelfCheckClear(_AsyncResult);

            // This read happens after the clear has finished, so the status reflects the device
            // after the clear.
            SelfDiagnosisManager.SelfDiagnosisStatus selfDiagnosisStatus = _selfDiagnosisManager.GetNonCachedSelfDiagnosisStatus(_side, false); // Don't Cache
            // The clear counts as successful only when the status is NoBaselineExists; any other
            // status, such as a baseline still being reported, yields Failed. No description is
            // set in either case.
            completeEventArgsInfo.CompletedStatus = (selfDiagnosisStatus == SelfDiagnosisManager.SelfDiagnosisStatus.NoBaselineExists)
                                                        ? FeatureCommandCompletedStatus.SuccessfullyCompleted
                                                        : FeatureCommandCompletedStatus.Failed;
            commandCompletionResults.CompletedEventArgs = new FeatureCommandCompletedEventArgs(completeEventArgsInfo, _side.ToFittingSide());
            return commandCompletionResults;
        }

        /// <summary>
        /// Cancels the feature implementation.
        /// </summary>
        protected override void CancelFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
        }

        /// <summary>
        /// Gets the message shown when clearing fails unexpectedly.
        /// </summary>
        public override string GetUnexpectedErrorMessage()
        {
            // Returns the empty string in every state, so an unexpected failure of a clear carries
            // no message text.
            return string.Empty;
        }

        /// <summary>
        /// Cancel pending commands on failed
        /// </summary>
        public override void CancelPendingCommandsOnFailed(bool flag)
        {
            _cancelPendingCommandsOnFailed = flag;
        }

        /// <summary>
        /// Determines whether [is cancel pending commands on failed].
        /// </summary>
        public override bool IsCancelPendingCommandsOnFailed()
        {
            return _cancelPendingCommandsOnFailed;
        }
        #endregion

        #region Private Methods

        #endregion // Private Methods
    }
}
