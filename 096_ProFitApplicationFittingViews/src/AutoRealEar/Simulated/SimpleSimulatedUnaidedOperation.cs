/*
 * Simulates an unaided measurement, sending REUG curves for about one and a half seconds and then
 * completing. OnStart runs fifteen 100 ms steps. At each step it either reports stopped after
 * OnStop has cancelled the token source in _cancellationToken, or raises DataReceived once per
 * side of the tool's MeasureSide. Each event carries a new noisy REUG curve tagged with the tool's
 * medium input level.
 */
using System;
using System.Threading;
using ProFit.Application.FittingViews.AutoRealEar;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.AutoRealEar.Simulated
{
    /// <summary>
    /// A simple simulated REM tool unaided operation.</p>
    /// 
    /// Waits for one and a half seconds and then returns a reasonable looking result for the unaided response.</p>
    /// </summary>
    public class SimpleSimulatedUnaidedOperation :
        SimpleSimulatedRemOperation, IRemUnaidedOperation
    {
        /// <summary>
        /// Holds the running token source only during OnStart. The finally clears it, so a stop
        /// that comes before or after a run finds null and does nothing.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        public SimpleSimulatedUnaidedOperation(SimpleSimulatedRemTool tool) : base(tool)
        {
        }

        public override RemOperationType Operation => RemOperationType.UnaidedMeasurement;
        public override bool CanStop => true;

        public int MaxSoundLevel { get; private set; } = 0;

        public Action<IRemOperation, bool> MuteHandler { get; set; } = null;

        public event RemMeasurementDataHandler DataReceived = null;

        public void SetParameters(int maxSoundLevel)
        {
            MaxSoundLevel = maxSoundLevel;
        }

        protected override void OnStart()
        {
            try
            {
                // The source is both the field that OnStop cancels and the using variable that is
                // disposed when OnStart returns by either path.
                using (var cancellationToken = _cancellationToken = new CancellationTokenSource())
                {
                    // 15 steps of 100 ms give about 1.5 seconds. Every step sends a fresh curve,
                    // so listeners receive 15 updates per side when the run is not stopped.
                    for (int i = 0; i < 15; ++i)
                    {
                        Thread.Sleep(100);

                        if (_cancellationToken.IsCancellationRequested)
                        {
                            this.SetStopped();
                            return;
                        }
                        else
                        {
                            foreach (var side in new SideHelper(this.Tool.MeasureSide).SingleSideIterator)
                            {
                                // InputLevels[Medium] exists only after the tool's
                                // InitializeParameters has run, since that method creates the
                                // dictionary and fills all three categories. The curve is reported
                                // as a medium-level measurement with MeasurementType.NotApplicable
                                // and null for the last two arguments.
                                this.DataReceived?.Invoke(
                                    this,
                                    side,
                                    this.Tool.GenerateREUGCurve(),
                                    this.Tool.InputLevels[InputLevelCategory.Medium],
                                    MeasurementType.NotApplicable,
                                    InputLevelCategory.Medium,
                                    null,
                                    null);
                            }
                        }
                    }

                    this.SetComplete();
                }
            }
            finally
            {
                _cancellationToken = null;
            }
        }

        protected override void OnStop()
        {
            this._cancellationToken?.Cancel();
        }
    }
}
