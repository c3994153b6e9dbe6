/*
 * Performs an unaided in-situ measurement through an IMC tool. OnIMCStart applies the max sound
 * level, sets measurement conditions for the medium input level, clears the curves and sends the
 * start command. OnData reacts to the tool's replies: it forwards received points as data, sets a
 * reset event when measuring begins, and passes that event to End when the in-situ run ends.
 * OnStop sends the matching stop command.
 */
using Himsa.IMC2.DataDefinitions;
using ProFit.Framework.Components;
using System;
using System.Threading;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    internal class IMCRemUnaidedOperation : IMCRemOperation, IRemUnaidedOperation
    {
        /// <summary>
        /// Set when the tool reports measuringInSitu and handed to End on endInSitu; it is reset
        /// with the operation.
        /// </summary>
        private readonly ManualResetEvent _inSituSignal = new ManualResetEvent(false);

        public IMCRemUnaidedOperation(IMCRemTool imcTool)
            : base(imcTool)
        {
        }

        public override RemOperationType Operation => RemOperationType.UnaidedMeasurement;
        public override bool CanStop => true;

        public int MaxSoundLevel { get; private set; }

        public event RemMeasurementDataHandler DataReceived;

        public Action<IRemOperation, bool> MuteHandler { get; set; }

        protected override void Dispose(bool disposing)
        {
            _inSituSignal.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stored only; OnIMCStart applies it, so it has to be set before the start.
        /// </summary>
        public void SetParameters(int maxSoundLevel)
        {
            MaxSoundLevel = maxSoundLevel;
        }

        protected override void OnReset()
        {
            base.OnReset();
            _inSituSignal.Reset();
        }

        protected override void OnIMCStart()
        {
            IMCTool.SetMaxSoundLevel(MaxSoundLevel);
            IMCTool.SetMeasurementConditions(IMCTool.CreateREUGConditions(IMCTool.InputLevels[InputLevelCategory.Medium]));
            // Clears the existing curves before the start command, so only data from this run is
            // received.
            IMCTool.ClearAllMeasurementCurves(true);

            object obj = null;
            IMCTool.ExecuteCommand(IMCCommandEnum.startInSitu, 0, ref obj);
        }

        protected override void OnStop()
        {
            object obj = null;
            IMCTool.ExecuteCommand(IMCCommandEnum.stopInSitu, 1, ref obj);
        }

        public override void OnData(DataReady data)
        {
            switch (data.Status)
            {
                case DataReadyType.endInSitu:
                    End(data.StatusText, _inSituSignal);
                    break;
                case DataReadyType.gotData:
                    if (data.Data != null)
                    {
                        var dataPoints = GetDataPoints(data, true);
                        // Every data block is reported at the medium input level and as
                        // NotApplicable, matching the single condition set in OnIMCStart. Data
                        // events with no data are dropped.
                        DataReceived?.Invoke(this, IMCTool.ConvertSide(data.Side), dataPoints, IMCTool.InputLevels[InputLevelCategory.Medium], MeasurementType.NotApplicable);
                    }
                    break;
                case DataReadyType.measuringInSitu:
                    _inSituSignal.Set();
                    break;
            }
        }
    }
}
