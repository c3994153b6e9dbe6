using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;
using System;

namespace ProFit.Application.FittingLogicCore.FeatureCommands
{
   /// <summary>
   /// An Asynchronous proxy for Swap Fit.
   /// </summary>
   internal class SwapFitProxy : AsynchronousFeatureCommandProxy
   {
      /// <summary>
      /// Holds only what was last passed to CancelPendingCommandsOnFailed; nothing in this class
      /// reads it to decide anything.
      /// </summary>
      private bool _cancelPendingCommandsOnFailed = false;
      private readonly FittingSide _side;

      /// <summary>
      /// Initializes a new instance of the <see cref="SwapFitProxy"/> class.
      /// </summary>
      public SwapFitProxy(FittingSide side) : base(Int32.MaxValue)
      {
         // Stored so progress reports carry the side given at construction, not the side passed to
         // BeginFeatureImpl.
         _side = side;
      }

      /// <summary>
      /// Determines whether this <paramref name="fi"/> is valid instrument for the specified feature.
      /// </summary>
      /// <param name="fi">The fitting instrument.</param>
      /// <returns></returns>
      public override bool IsInstrumentValidForFeature(IFittingInstrument fi)
      {
         return true;
      }

      /// <summary>
      /// Begins the implementation Feature.
      /// </summary>
      /// <param name="featureCommandServices">The feature command services.</param>
      protected override IAsyncResult BeginFeatureImpl(IBinauralFeatureCommandServices featureCommandServices, FittingSide side)
      {
         // A parameter of any other type, or none at all, makes the cast give null and the command
         // starts nothing.
         SwapFitWizardData smartCopyWizardData = FeatureParameter as SwapFitWizardData;

         if (smartCopyWizardData != null)
         {
            //The instrument prior to Swap Fit
            var priorInstrument = smartCopyWizardData.SavedSessionData[side].MarketedHearingAidController;

            // Both the saved session and the collected settings are indexed by the side passed in,
            // so both pairs must hold an entry for that side.
            SettingsData collectedSettings = smartCopyWizardData.SettingsData[side];

            // BinauralSyncKey is read once per side; when the swap is binaural both calls get the
            // same Guid, and otherwise they get null.
            return featureCommandServices.FeatureCommandAgent.BeginSwapFit(
               priorInstrument,
               collectedSettings.ReceiverType,
               collectedSettings.ReceiverMatrix,
               collectedSettings.Connector, collectedSettings.TubeSize,
               collectedSettings.Earpiece,
               collectedSettings.Earbud,
               collectedSettings.Vent,
               smartCopyWizardData.BinauralSyncKey,
               UpdateProgress);
         }

         // Returning null here means no async operation was started, so EndSwapFit has nothing to
         // wait on.
         return null;
      }

      /// <summary>
      /// Ends the implementation of Feature.
      /// </summary>
      /// <returns></returns>
      protected override FeatureCommandCompletionResults EndFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
      {
         FeatureCommandCompletionResults featureCommandCompletionResults = new FeatureCommandCompletionResults();

         // Starts as Failed so that a completion info always exists even if neither branch below
         // overwrites it.
         FeatureCommandCompletionInfo info = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed);



         try
         {
            // EndSwapFit may rethrow any error from the async swap; every exception is caught,
            // kept in the results and reported as Failed instead of escaping.
            featureCommandServices.FeatureCommandAgent.EndSwapFit(_AsyncResult);
            info = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.SuccessfullyCompleted);
         }
         catch (Exception e)
         {
            featureCommandCompletionResults.AddException(e);
            info = new FeatureCommandCompletionInfo(FeatureCommandCompletedStatus.Failed);
         }

         featureCommandCompletionResults.CompletedEventArgs =
            new FeatureCommandCompletedEventArgs(info);


         return featureCommandCompletionResults;
      }

      /// <summary>
      /// A started swap fit has no cancel command; nothing is sent.
      /// </summary>
      protected override void CancelFeatureImpl(IBinauralFeatureCommandServices featureCommandServices)
      {
      }

      /// <summary>
      /// Gets the unexpected errors message.
      /// </summary>
      /// <returns></returns>
      public override string GetUnexpectedErrorMessage()
      {
         // Always null, even after a failure, because errors are reported through the exceptions
         // in the completion results.
         return null; // Important to return null in success case so that the workflow does not say every time that there was a generic error
      }

      /// <summary>
      /// Sets a flag that requests the pending commands be cancelled when a feature command fails
      /// </summary>
      public override void CancelPendingCommandsOnFailed(bool flag)
      {
         _cancelPendingCommandsOnFailed = flag;
      }

      /// <summary>
      /// Returns a flag whether the pending commands should be cancelled when a feature command fails.
      /// </summary>
      /// <returns></returns>
      public override bool IsCancelPendingCommandsOnFailed()
      {
         return _cancelPendingCommandsOnFailed;
      }



      /// <summary>
      /// Sends an update of this operation's progress.
      /// </summary>
      /// <param name="percentComplete">Progress.</param>
      private void UpdateProgress(int percentComplete)
      {
         // The message is always empty; only the percentage and the side change.
         FireProgressEvent(string.Empty, percentComplete, _side);
      }
   }
}
