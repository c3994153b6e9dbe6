using System;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using Shared.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>Executes one feature command on two fitting instruments.</summary>
    /// <remarks>Exactly one command is supported; to execute another command, create another instance.
    /// An instance does not retain its state between command invocations.</remarks>
    public class FeatureCommandExecutor : IFeatureCommandExecutor, IDisposable
    {
        /// <summary>Fires to communicate the need to execute an undoable command.</summary>
        public event EventHandler<SideEventArgs> PreFeatureCommandInitiated;
        /// <summary>Fires after <see cref="PreFeatureCommandInitiated"/>; signifies when a  command is about to be initiated.</summary>
        public event EventHandler<SideEventArgs> FeatureCommandInitiated;
        /// <summary>Signifies when a command is about to be initiated; relays to the executor's parent.</summary>
        protected virtual void OnFeatureCommandInitiated(SideEventArgs args)
        {
            // Set before any handler runs, so a listener that queries InProgress during
            // FeatureCommandInitiated already sees true, and so Cancel, which returns early while
            // InProgress is false, can act once the command has begun.
            InProgress = true;

            if (FeatureCommandInitiated != null)
            {
                FeatureCommandInitiated(this, args);
            }

            // The proxy events are subscribed on each initiation and unsubscribed in
            // OnFeatureCommandCompleted, so a run that never completes leaves these handlers
            // attached; every initiation has to be matched by exactly one completion or the
            // handlers are added twice.
            FeatureCommandProxy.ProgressEvent += FeatureCommandProxy_ProgressEvent;
            FeatureCommandProxy.FeatureCommandCompleted += FeatureCommandProxy_FeatureCommandCompleted;
        }

        /// <summary>
        /// Backing store for a weak event; subscribers are held through WeakMulticastDelegate, so a
        /// listener that is otherwise unreferenced can stop receiving completion without
        /// unsubscribing.
        /// </summary>
        private WeakMulticastDelegate<EventHandler<FeatureCommandCompletedEventArgs>> _FeatureCommandCompleted;
        /// <summary>Fires when a requested command is completed.</summary>
        [WeakEvent("_FeatureCommandCompleted")]
        public event EventHandler<FeatureCommandCompletedEventArgs> FeatureCommandCompleted
        {
            add { WeakMulticastDelegate<EventHandler<FeatureCommandCompletedEventArgs>>.Add(ref _FeatureCommandCompleted, value); }
            remove { WeakMulticastDelegate<EventHandler<FeatureCommandCompletedEventArgs>>.Remove(ref _FeatureCommandCompleted, value); }
        }
        /// <summary>Signifies when a command has been completed; relays to the executor's parent.</summary>
        protected virtual void OnFeatureCommandCompleted(FeatureCommandCompletedEventArgs eventArgs)
        {
            // Unsubscribing before raising completion stops a late progress or completion event
            // from the proxy reaching this executor after listeners have been told the command
            // finished.
            FeatureCommandProxy.ProgressEvent -= FeatureCommandProxy_ProgressEvent;
            FeatureCommandProxy.FeatureCommandCompleted -= FeatureCommandProxy_FeatureCommandCompleted;

            // Cleared before listeners are notified, so a listener may start another command from
            // inside its completion handler.
            InProgress = false;

            if (_FeatureCommandCompleted != null)
            {
                _FeatureCommandCompleted.Invoke(this, eventArgs);
            }
        }

        private WeakMulticastDelegate<FeatureCommandProgressEventHandler> _FeatureCommandProgress;
        /// <summary>Fires to report the progress of a requested command.</summary>
        [WeakEvent("_FeatureCommandProgress")]
        public event FeatureCommandProgressEventHandler FeatureCommandProgress
        {
            add { WeakMulticastDelegate<FeatureCommandProgressEventHandler>.Add(ref _FeatureCommandProgress, value); }
            remove { WeakMulticastDelegate<FeatureCommandProgressEventHandler>.Remove(ref _FeatureCommandProgress, value); }
        }

        private WeakMulticastDelegate<UnexpectedExceptionEatenEventHandler> _UnexpectedExceptionEaten;
        /// <summary>Fires when an unexpected exception has been raised and logged.</summary>
        [WeakEvent("_UnexpectedExceptionEaten")]
        public event UnexpectedExceptionEatenEventHandler UnexpectedExceptionEaten
        {
            add { WeakMulticastDelegate<UnexpectedExceptionEatenEventHandler>.Add(ref _UnexpectedExceptionEaten, value); }
            remove { WeakMulticastDelegate<UnexpectedExceptionEatenEventHandler>.Remove(ref _UnexpectedExceptionEaten, value); }
        }

        private IBinauralFeatureCommandServices _CurrentFeatureCommandServices;
        /// <summary>The left fitting instrument the command runs on.</summary>
        public IFittingInstrument LeftInstrument { get; }
        /// <summary>The right fitting instrument the command runs on.</summary>
        public IFittingInstrument RightInstrument { get; }
        /// <summary>The proxy that carries out the feature command.</summary>
        public IFeatureCommandProxy FeatureCommandProxy { get; }
        /// <summary>True during the time that a command has been called but has not completed.</summary>
        public bool InProgress { get; private set; }

        internal FeatureCommandExecutor(IFittingInstrument leftInstrument, IFittingInstrument rightInstrument,
                                                       IFeatureCommandProxy featureCommandProxy)
        {
            LeftInstrument = leftInstrument;
            RightInstrument = rightInstrument;
            FeatureCommandProxy = featureCommandProxy;
        }

        /// <inheritdoc />
        public void SetFeatureParameter(object featureParameter)
        {
            FeatureCommandProxy.FeatureParameter = featureParameter;
        }

        /// <summary>Finds and exposes progress fed back by the feature agent, exposed through the command executor.</summary>
        private void FeatureCommandProxy_ProgressEvent(object sender, FeatureCommandProgressArgs e)
        {
            if (_FeatureCommandProgress != null)
            {
                _FeatureCommandProgress.Invoke(this, e);
            }
        }

        /// <summary>Handles command completion of the underlying command executor.</summary>
        private void FeatureCommandProxy_FeatureCommandCompleted(object sender, TimedOutEventArgs e)
        {
            // On timeout the command is cancelled first; End still runs afterwards in both cases,
            // so completion is always reported exactly once from here.
            if (e.timedOut)
            {
                Cancel();
            }

            End();
        }

        /// <summary>Fires to communicate the need to execute an undoable command.</summary>
        /// <param name="side">Stores which sides the feature command applies to.</param>
        public void Begin(FittingSide side)
        {
            if (PreFeatureCommandInitiated != null)
            {
                // Raised before initiation so an undo listener can record state before anything
                // changes on the instruments.
                PreFeatureCommandInitiated(this, new SideEventArgs(side));
            }

            // Initiation, and with it the proxy subscriptions and InProgress, happens before side
            // validation, so even a command with no valid side passes through a full initiate and
            // complete cycle and listeners always see a matching pair.
            OnFeatureCommandInitiated(new SideEventArgs(side));

            FittingSide sideToRun = DetermineValidSideForFeature(side);

            if (sideToRun == FittingSide.None)
            {
                // No side can take the command: failure results are built for the requested side,
                // not the resolved one, and completion is raised without ever calling
                // BeginFeature.
                FeatureCommandCompletionResults nullCompletionresults = FeatureCommandProxy.GetFailedCompletionResults(side);
                OnFeatureCommandCompleted(nullCompletionresults.CompletedEventArgs);
            }
            else
            {
                try
                {
                    // Both instruments are always passed; sideToRun tells the proxy which of them
                    // to act on.
                    var fis = new Pair<IFittingInstrument>(GetFittingInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Left), GetFittingInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Right));
                    _CurrentFeatureCommandServices = FeatureCommandProxy.BeginFeature(fis, sideToRun);
                }
                catch (Exception ex)
                {
                    // A throwing BeginFeature is logged and reported, then completed as failed for
                    // the resolved side, so listeners still receive completion and the proxy
                    // handlers are removed.
                    HandleException(ex);
                    FeatureCommandCompletionResults completionResults = FeatureCommandProxy.GetFailedCompletionResults(sideToRun);
                    OnFeatureCommandCompleted(completionResults.CompletedEventArgs);
                }
            }
        }

        /// <summary>Stops any undoable feature command that is in progress.</summary>
        public void Cancel()
        {
            if (!InProgress)
            {
                return;
            }

            try
            {
                // May be called from the timeout path, where End follows immediately; a failing
                // cancel is logged and swallowed so that End still runs.
                FeatureCommandProxy.CancelFeature(_CurrentFeatureCommandServices);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>Ends an undoable feature command that is in progress.</summary>
        private void End()
        {
            FeatureCommandCompletionResults results = FeatureCommandProxy.EndFeature(_CurrentFeatureCommandServices);
            // Cleared so a later Cancel or End cannot act on services from a finished run.
            _CurrentFeatureCommandServices = null;

            // Exceptions the proxy collected are reported one by one through
            // UnexpectedExceptionEaten before completion is raised.
            foreach (Exception exception in results.GetExceptions())
            {
                HandleException(exception);
            }

            OnFeatureCommandCompleted(results.CompletedEventArgs);
        }

        /// <summary>Standard exception handling for exceptions that are not handled specifically.</summary>
        /// <param name="ex">Supplies the expected input.</param>
        private void HandleException(Exception ex)
        {
            string message = FeatureCommandProxy.GetUnexpectedErrorMessage();
            //Catch exceptions from the agent that weren't handled
            BasicLogManager.GetLogger(GetType()).Info(message, ex);
            if (_UnexpectedExceptionEaten != null)
            {
                _UnexpectedExceptionEaten.Invoke(this, new UnexpectedExceptionEatenEventArgs(ex, message));
            }
        }

        /// <summary>Determines which side or sides can perform the feature.</summary>
        /// <param name="side">Supplies which side the instrument is associated to.</param>
        /// <returns>The side to run the feature on, or <see cref="FittingSide.None"/> if no side can perform it.</returns>
        public FittingSide DetermineValidSideForFeature(FittingSide side)
        {
            // Unspecified means both sides: if both are valid it stays Unspecified, otherwise it
            // narrows to the one valid side, for example only the left connected gives Left, and
            // neither gives None.
            if (side == FittingSide.Undefined)
            {

                bool sideLeftSupportsFeature = IsSideValidForFeature(PRINOZO.Common.ComponentFramework.Data.Side.Left);
                bool sideRightSupportsFeature = IsSideValidForFeature(PRINOZO.Common.ComponentFramework.Data.Side.Right);

                if (sideLeftSupportsFeature && sideRightSupportsFeature)
                {
                    return FittingSide.Undefined;
                }
                else if (sideLeftSupportsFeature)
                {
                    return FittingSide.Left;
                }
                else if (sideRightSupportsFeature)
                {
                    return FittingSide.Right;
                }
                else
                {
                    return FittingSide.None;
                }
            }
            else if (!IsSideValidForFeature(side.ToPrinozo()))
            {
                return FittingSide.None;
            }
            else
            {
                return side;
            }
        }

        /// <summary>True if the instrument can perform the feature.</summary>
        /// <param name="side">Supplies which side the instrument is associated to.</param>
        /// <returns>True if the instrument is capable of performing this feature.</returns>
        public bool IsCommandAvailable(FittingSide side)
        {
            FittingSide sideToRun = DetermineValidSideForFeature(side);
            return sideToRun != FittingSide.None;
        }

        /// <summary>True if the instrument is connected and in an active mode.</summary>
        /// <param name="side">Supplies which side must be validated.</param>
        /// <returns>True if the side is connected and ready.</returns>
        private bool IsSideValidForFeature(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            // The connection check runs first, and because of short-circuiting the proxy's
            // instrument check is reached only for a connected live or cloud side.
            bool sideIsValid = CanAttemptFeatureCommands(side) &&

                              FeatureCommandProxy.IsInstrumentValidForFeature(GetFittingInstrument(side));
            return sideIsValid;
        }

        /// <summary>Indicates if a command can be attempted on the given <see cref="Side"/>.</summary>
        /// <param name="side">The <see cref="Side"/> to check.</param>
        /// <returns>True if the side can be attempted; otherwise, false.</returns>
        private bool CanAttemptFeatureCommands(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            // Any side other than Left or Right is rejected here, because GetFittingInstrument
            // maps everything that is not Left to the right instrument.
            if (!(side == PRINOZO.Common.ComponentFramework.Data.Side.Left || side == PRINOZO.Common.ComponentFramework.Data.Side.Right))
            {
                return false;
            }

            IFittingInstrument fi = GetFittingInstrument(side);

            // Only a live or cloud source with a live, test-fit or demo-fit connection established
            // qualifies; other connection states return false.
            bool result = fi.Source.IsLiveOrCloud() &&
                (
                    //Live Fitting Connected;
                    fi.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatus == FittingConnectionStatus.FittingConnectionEstablished
                    //Test Fit Connected
                    || fi.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatus == FittingConnectionStatus.FittingConnectionEstablished_TestFit
                    //Demo Fit Connected;
                    || fi.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatus == FittingConnectionStatus.FittingConnectionEstablished_DemoFit
                    );

            return result;
        }

        /// <summary>Gets the instrument for the given side.</summary>
        /// <param name="side">Supplies the side that the component has.</param>
        /// <returns>The associated instrument.</returns>
        protected IFittingInstrument GetFittingInstrument(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            // Any value other than Left yields the right instrument.
            return side == PRINOZO.Common.ComponentFramework.Data.Side.Left ? LeftInstrument : RightInstrument;
        }

        /// <summary>Disposes the underlying feature command proxy.</summary>
        public void Dispose()
        {
            FeatureCommandProxy.Dispose();
        }
    }
}
