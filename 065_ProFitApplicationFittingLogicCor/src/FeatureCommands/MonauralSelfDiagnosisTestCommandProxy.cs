/*
 * Runs a self-check test on one side against the captured baseline, then reads the side's status
 * from the device and turns it into a completion result with a localized, side-specific
 * description. A cancel exception from the device is reported as Canceled. Any other exception is
 * stored in the results and reported as Failed with the unexpected-error text. The command is
 * valid only when a baseline has been captured, because the test compares against that baseline.
 */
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
    /// MonauralSelfDiagnosisTestCommandProxy
    /// </summary>
    internal class MonauralSelfDiagnosisTestCommandProxy : AsynchronousFeatureCommandProxy
    {
        #region Fields

        private readonly SelfDiagnosisManager _selfDiagnosisManager;
        /// <summary>
        /// Stored and returned through the pair of override methods at the end of the class; it has
        /// no other effect here.
        /// </summary>
        private bool _cancelPendingCommandsOnFailed;
        /// <summary>
        /// This drives every side-specific string, and it is also passed to the status query and
        /// the completed event.
        /// </summary>
        private readonly Side _side;
        #endregion

        #region Properties
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MonauralSelfDiagnosisTestCommandProxy"/> class.
        /// </summary>
        public MonauralSelfDiagnosisTestCommandProxy(Side side, SelfDiagnosisManager selfDiagnosisManager)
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
            // A missing service and a missing baseline both give false, so testing is blocked
            // until a baseline exists.
            return fi.SelfDiagnosisSideManager.SelfCheckService?.IsBaselineCaptured ?? false;
        }

        /// <summary>
        /// Begins the feature implementation.
        /// </summary>
        protected override IAsyncResult BeginFeatureImpl(IBinauralFeatureCommandServices featureCommandServices, FittingSide side)
        {
            // The progress text is chosen from the constructor's _side, not from the side
            // parameter passed to this method.
            FireProgressEvent(_side == Side.Right ? ProFitStringKeys.ProFit_Self_Test_Right_Ear : ProFitStringKeys.ProFit_Self_Test_Left_Ear);
            return featureCommandServices.FeatureCommandAgent.BeginSelfCheckTest();
        }

        /// <summary>
        /// End Feature Implementation
        /// </summary>
        protected override FeatureCommandCompletionResults EndFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
        {
            var commandCompletionResults = new FeatureCommandCompletionResults();
            var completeEventArgsInfo = new FeatureCommandCompletionInfo();
            try
            {
                // Ends the test started in BeginFeatureImpl. A cancel or failure surfaces as an
                // exception and skips the status read below.
                featureCommandServices.FeatureCommandAgent.EndSelfCheckTest(_AsyncResult);

                // The status is read without the cache, after the test has completed, so it is the
                // device's verdict on this run.
                SelfDiagnosisManager.SelfDiagnosisStatus selfDiagnosisStatus = _selfDiagnosisManager.GetNonCachedSelfDiagnosisStatus(_side, false);
                // Only Pass maps to SuccessfullyCompleted; every other status maps to Failed.
                completeEventArgsInfo.CompletedStatus = (selfDiagnosisStatus == SelfDiagnosisManager.SelfDiagnosisStatus.Pass)
                                                           ? FeatureCommandCompletedStatus.SuccessfullyCompleted
                                                           : FeatureCommandCompletedStatus.Failed;
                // The text is chosen from the same status value, so a Failed result always comes
                // with the failed-against-baseline message.
                completeEventArgsInfo.Description = GetSelfDiagnosisStatusDescription(selfDiagnosisStatus);
            }
            catch (SelfDiagnosticsCancelException)
            {
                // A cancellation is logged and not added to the results' exceptions, so a user
                // cancel is reported as Canceled rather than as an error.
                BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1);
                completeEventArgsInfo.CompletedStatus = FeatureCommandCompletedStatus.Canceled;
                completeEventArgsInfo.Description = _side == Side.Right
                                                        ? UITranslator.GetString(ProFitStringKeys.ProFit_Right_Ear_Self_Test_Cancelled)
                                                        : UITranslator.GetString(ProFitStringKeys.ProFit_Left_Ear_Self_Test_Cancelled);
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by the status query or the description
                // lookup, not only those from EndSelfCheckTest.
                commandCompletionResults.AddException(ex);
                completeEventArgsInfo.CompletedStatus = FeatureCommandCompletedStatus.Failed;
                completeEventArgsInfo.Description = GetUnexpectedErrorMessage();
            }

            // Reached on every path through the try/catch, so a completed event with the side is
            // attached whenever EndFeatureImpl returns.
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
        /// Maps a status to its localized text. Pass gets the side's pass message; every other
        /// status falls to the default branch.
        /// </summary>
        private string GetSelfDiagnosisStatusDescription(SelfDiagnosisManager.SelfDiagnosisStatus status)
        {
            switch (status)
            {
                case SelfDiagnosisManager.SelfDiagnosisStatus.Pass:
                    return _side == Side.Right ? UITranslator.GetString(ProFitStringKeys.ProFit_Right_Ear_Self_Test_Pass) : UITranslator.GetString(ProFitStringKeys.ProFit_Left_Ear_Self_Test_Pass);
                default:
                    return _side == Side.Right ? UITranslator.GetString(ProFitStringKeys.ProFit_Self_Test_Against_Base_Line_of_Right_Ear_Failed) : UITranslator.GetString(ProFitStringKeys.ProFit_Self_Test_Against_Base_Line_of_Left_Ear_Failed);
            }
        }

        /// <summary>
        /// Gets the message shown when the self test fails unexpectedly.
        /// </summary>
        public override string GetUnexpectedErrorMessage()
        {
            // Unlike the baseline and clear commands, this returns side-specific text regardless
            // of any progress state.
            return _side == Side.Right ? UITranslator.GetString(ProFitStringKeys.ProFit_Failed_to_test_Self_Check_in_Right_Ear) :
                                         UITranslator.GetString(ProFitStringKeys.ProFit_Failed_to_test_Self_Check_in_Left_Ear);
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
    }
}
