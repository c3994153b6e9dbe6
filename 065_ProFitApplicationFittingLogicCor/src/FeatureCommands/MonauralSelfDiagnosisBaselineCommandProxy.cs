using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FeatureCommands
{
    /// <summary>
    /// MonauralSelfDiagnosisBaselineCommandProxy
    /// </summary>
    internal class MonauralSelfDiagnosisBaselineCommandProxy : AsynchronousFeatureCommandProxy
    {
       
        #region Fields

        /// <summary>
        /// This flag is only stored here and reported back through IsCancelPendingCommandsOnFailed;
        /// nothing in this class acts on it.
        /// </summary>
        private bool _cancelPendingCommandsOnFailed;
        private readonly FittingSide _side;
        private bool _isInProgress;
        #endregion

        #region Properties
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MonauralSelfDiagnosisBaselineCommandProxy"/> class.
        /// </summary>
        public MonauralSelfDiagnosisBaselineCommandProxy(Side side)
        {
            // The side is fixed at construction and used for the completion text. BeginFeatureImpl
            // receives its own side argument for the progress text.
            _side = side.ToFittingSide();
        }

        #endregion // Constructor



        #region AsynchronousFeatureCommandProxy Implementation

        /// <summary>
        /// Determines whether [is instrument valid for feature] [the specified fi].
        /// </summary>
        public override bool IsInstrumentValidForFeature(IFittingInstrument fi)
        {
            // Any instrument that has a self-check service is valid. Unlike clear and test, no
            // captured baseline is required.
            return fi.SelfDiagnosisSideManager.SelfCheckService != null;
        }

        /// <summary>
        /// Begins the feature implementation.
        /// </summary>
        protected override IAsyncResult BeginFeatureImpl(IBinauralFeatureCommandServices featureCommandServices, FittingSide side)
        {
            // The progress event fires before the device command starts, so the UI shows progress
            // while the call runs.
            FireProgressEvent(side == FittingSide.Right ? ProFitStringKeys.ProFit_Getting_Baseline_Right_Ear : ProFitStringKeys.ProFit_Getting_Baseline_Left_Ear);
            return featureCommandServices.FeatureCommandAgent.BeginSelfCheckBaseLine();
        }

        /// <summary>
        /// End Feature Implementation
        /// </summary>
        protected override FeatureCommandCompletionResults EndFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
            var completeEventArgsInfo = new FeatureCommandCompletionInfo();
            var commandCompletionResults = new FeatureCommandCompletionResults();
            try
            {
                // A self-diagnostics failure from the device is an expected outcome. It becomes a
                // Failed status with a side-specific message and no exception added.
                featureCommandServices.FeatureCommandAgent.EndSelfCheckBaseLine(_AsyncResult);
                completeEventArgsInfo.CompletedStatus = FeatureCommandCompletedStatus.SuccessfullyCompleted;
                completeEventArgsInfo.Description =
                    UITranslator.GetString(_side == FittingSide.Right ? ProFitStringKeys.ProFit_Right_Ear_got_Baseline : ProFitStringKeys.ProFit_Left_Ear_got_Baseline);
            }
            catch (SelfDiagnosticsFailException)
            {
                completeEventArgsInfo.CompletedStatus = FeatureCommandCompletedStatus.Failed;
                completeEventArgsInfo.Description = UITranslator.GetString(
                    _side == FittingSide.Right
                        ? ProFitStringKeys.ProFit_Failed_to_get_Baseline_in_Right_Ear
                        : ProFitStringKeys.ProFit_Failed_to_get_Baseline_in_Left_Ear);
            }
            catch (Exception ex)
            {
                commandCompletionResults.AddException(ex);
                // Any other error is added to the results and replaces the info object, so a
                // description set earlier is discarded.
                completeEventArgsInfo = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed, GetUnexpectedErrorMessage());
            }

            commandCompletionResults.CompletedEventArgs = new FeatureCommandCompletedEventArgs(completeEventArgsInfo);
            // The in-progress flag is cleared on every path, after the unexpected-error message
            // has been read in the catch above.
            _isInProgress = false;
            return commandCompletionResults;
        }
        
        /// <summary>
        /// Cancels the feature implementation.
        /// </summary>
        protected override void CancelFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
        }

        /// <summary>
        /// Gets the message shown when the baseline fails unexpectedly.
        /// </summary>
        public override string GetUnexpectedErrorMessage()
        {
            // The message is empty unless a baseline command actually started.
            if (_isInProgress)
            {
                return UITranslator.GetString(_side == FittingSide.Right
                    ? ProFitStringKeys.ProFit_Failed_to_get_Self_Basline_in_Right_Ear
                    : ProFitStringKeys.ProFit_Failed_to_get_Self_Basline_in_Left_Ear);
            }

            // Callers get an empty string, not null, when nothing is in progress.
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

        #region Public Methods

        /// <summary>
        /// Begin Feature
        /// </summary>
        public override IBinauralFeatureCommandServices BeginFeature(Pair<IFittingInstrument> fittingInstruments, FittingSide attemptedSide)
        {
            // If communications service is not usable, probably because we are trying to get feature command services for the fow while 
            // disconnected from instrument, the command is not marked as in progress
            if (fittingInstruments[attemptedSide].GetUsableFeatureCommandServices() != null)
                _isInProgress = true;

            return base.BeginFeature(fittingInstruments, attemptedSide);
        }

        #endregion // Public Methods
    }
}
