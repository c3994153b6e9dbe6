using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// A unit of work that constitutes part of the start fitting state machine.
    /// </summary>
    public abstract class StartFittingStateBase
    {
        /// <summary>
        /// Asynchronously performs the work for this state.
        /// </summary>
        /// <returns>The next state.</returns>
        public abstract Task<StartFittingStateBase> EnterAsync();

        /// <summary>
        /// Instance of the state machine that contains this state instance.
        /// </summary>
        public IStartFittingStateMachine StateMachine { get; }

        /// <summary>
        /// Instance of communications manager if applicable.
        /// </summary>
        public ICommunicationsManager? CommunicationsManager => StateMachine.CommunicationsManager;

        /// <summary>
        /// Instance of UI manager if applicable.
        /// </summary>
        public ICommunicationsUI? CommUI => StateMachine.CommunicationsUI;

        /// <summary>
        /// Logger instance.
        /// </summary>
        protected PRINOZO.Common.Logging.Logger Log { get; }

        /// <summary>
        /// Builds new state.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="stateMachine"/> is null.</exception>
        protected StartFittingStateBase(IStartFittingStateMachine stateMachine)
        {
            // Throws ArgumentNullException for a null state machine, so every state can use
            // StateMachine without null checks.
            StateMachine = stateMachine.ThrowIfNull(nameof(stateMachine));
            Log = PRINOZO.Common.Logging.Logger.Common();
        }

        /// <summary>
        /// Implement this method to handle and clean up after stopping of the state machine.
        /// 
        /// This method should not consume a ton of time, because until it is completed, the user cannot move to another form of the applications.
        /// </summary>
        public virtual void OnStateMachineStopped()
        {
        }

        /// <summary>
        /// Does either aid communicate wirelessly?
        /// </summary>
        public bool IsEitherAidWireless()
        {
            // Returns true as soon as one aid is Bluetooth to the mobile device; with no active
            // aids it returns false.
            foreach (var dm in StateMachine.ActiveDeviceModels)
            {
                if (dm.VirtualHearingAid.IsBluetoothToMobileDevice())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks <see cref="IDeviceModel.AnyParameterValueIsOutOfRange"/> to see if any values are outside their min-max parameters and shows the error message if required.
        /// </summary>
        /// <param name="commitBeforeCheck">Should we commit changes before refreshing <see cref="IDeviceModel.AnyParameterValueIsOutOfRange"/></param>
        /// <returns>True if we shouldn't continue because state is bad</returns>
        protected async Task<bool> CheckOutOfRangeParametersAndShowErrorMessageIfRequired(bool commitBeforeCheck)
        {
            // Diagnostics fittings never block on out-of-range values.
            if (StateMachine.FittingType is FittingType.Diagnostics)
            {
                return false;
            }

            // Gathers every bad side, so a binaural fitting with both aids bad reports both.
            FittingSide invalidDeviceSide = FittingSide.None;

            //Assuming they can be run in parallel, if they are not we might be forced to run these sequentially.
            var taskList = new List<Task>();
            foreach (var deviceModel in StateMachine.ActiveDeviceModels)
            {
                //Refresh the AnyParameterValueIsOutOfRange property
                if (commitBeforeCheck)
                {
                    // Committing changes refreshes AnyParameterValueIsOutOfRange; without a commit
                    // the current flag value is used.
                    ICommunicationsTask checkTask = new TaskWriteChanges(deviceModel.Side, false);
                    taskList.Add(CommunicationsManager!.TaskRunner.ExecuteTaskAsync(checkTask));
                }
            }

            //Wait for checks to complete
            await Task.WhenAll(taskList).ConfigureAwait(false);

            //Evaluate results
            foreach (var deviceModel in StateMachine.ActiveDeviceModels)
            {
                //Is the parameter out of range?
                if (deviceModel.AnyParameterValueIsOutOfRange)
                {
                    // Sides are added up, so the log message below names every bad side found so
                    // far, not just this aid.
                    invalidDeviceSide = invalidDeviceSide.AddSide(deviceModel.Side);

                    //Log devices have out of range parameters as a fatal.
                    var outOfRangeParams = deviceModel.OutOfRangeParameterIdentifiers.ToList();
                    var exceptionStringBuilder = new System.Text.StringBuilder();

                    // The per-value details are logged elsewhere; this message lists only the
                    // parameter identifiers.
                    exceptionStringBuilder.AppendLine(FormattableString.Invariant($"Out of range parameters detected for {invalidDeviceSide}. See errors logged above for value/range details."));
                    for (int i = 0; i < outOfRangeParams.Count; i++)
                    {
                        exceptionStringBuilder.AppendLine(FormattableString.Invariant($"\t{outOfRangeParams[i]}"));
                    }
                    var exception = new InvalidOperationException(exceptionStringBuilder.ToString());
                    // Logged as fatal with an exception attached so the out-of-range list is kept
                    // with the error.
                    Log.Fatal(nameof(StartFittingStateBase), "Unable to start fitting due to bad device state.", exception);
                }
            }

            //Disallow if we found a bad fitting
            if (invalidDeviceSide != FittingSide.None)
            {
                // Shown once for all bad sides together, after every aid has been checked.
                CommUI!.ShowUnableToStartFittingDueToBadDevice(invalidDeviceSide);
                // True tells the caller to stop the fitting start.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Task run directly without a UI lock
        /// </summary>
        protected Task PerformLongTermActionWithoutUiThreadLock(Func<Task> toDo)
        {
            // Task.Run moves the work onto the thread pool, so the UI thread is not held while it
            // runs.
            return Task.Run(toDo);
        }
    }
}
