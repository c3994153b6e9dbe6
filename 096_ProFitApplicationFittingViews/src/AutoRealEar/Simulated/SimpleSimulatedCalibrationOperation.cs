/*
 * Simulates a calibration by sending noisy coupler curves for about one second and then
 * completing. OnStart runs twenty 50 ms steps. At each step it either stops, when OnStop has
 * cancelled the token source kept in _cancellationToken, or raises DataReceived once per side of
 * the tool's MeasureSide with a newly generated curve.
 */
using System.Threading;
using ProFit.Application.FittingViews.AutoRealEar;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.Simulated
{
    /// <summary>
    /// A simple simulated REM tool calibration operation.</p>
    /// 
    /// Waits one second and then reports complete.</p>
    /// </summary>
    public class SimpleSimulatedCalibrationOperation :
        SimpleSimulatedRemOperation, IRemCalibrationOperation
    {
        /// <summary>
        /// Set only while OnStart runs. OnStop reads it to request cancellation, and it is null
        /// before and after a run, so a stop at those times does nothing.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        public SimpleSimulatedCalibrationOperation(SimpleSimulatedRemTool tool) : base(tool)
        {
        }

        public override RemOperationType Operation => RemOperationType.Calibration;
        public override bool CanStop => true;

        public int MaxSoundLevel { get; private set; } = 0;

        public event RemCalibrationDataHandler DataReceived;

        public void SetParameters(int maxSoundLevel)
        {
            MaxSoundLevel = maxSoundLevel;
        }

        protected override void OnStart()
        {
            try
            {
                // The using block disposes the source when OnStart leaves, and the finally below
                // then clears the field.
                using (var cancellationToken = _cancellationToken = new CancellationTokenSource())
                {
                    // 20 steps of 50 ms give roughly one second before SetComplete.
                    for (int i = 0; i < 20; ++i)
                    {
                        Thread.Sleep(50);

                        if (_cancellationToken.IsCancellationRequested)
                        {
                            this.SetStopped();
                            return;
                        }
                        else
                        {
                            foreach (var side in new SideHelper(this.Tool.MeasureSide).SingleSideIterator)
                            {
                                this.DataReceived?.Invoke(this, side, Tool.GenerateCalibrationData());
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
