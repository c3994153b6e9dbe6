// Stand-in for the real-ear measurement device's tool (GallaviaRemTool), which no file holds: the device's own
// software is a device, so this is a plain stand-in with only the members the Gallavia operations and their provider
// (part 096, AutoRealEar/Gallavia) call. Connecting to the device refuses (NotSupportedException), so the launch
// operation ends in a critical tool error and the tool disconnects; the command wait, point conversion and logging
// work. It is compiled into App beside the operations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IEquipment = Gallavia.Common.IEquipment;
using IFittingSystem = Gallavia.FittingSystem.IFittingSystem;
using IMaxTMSPL = Gallavia.FittingSystem.IMaxTMSPL;
using ICurve = Gallavia.Audiometry.ICurve;
using IPoint = Gallavia.Audiometry.IPoint;
using ISide = Gallavia.Speechmap.ISide;
using IMode = Gallavia.Speechmap.IMode;
using ISpeechmap = Gallavia.Speechmap.ISpeechmap;
using ISpeechmapConfigs = Gallavia.Speechmap.ISpeechmapConfigs;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    public class GallaviaRemTool : RemTool
    {
        private const string NotAvailable = "The real-ear measurement device's software is not available.";

        private readonly IEquipment _equipment;
        private readonly string _displayName;

        public GallaviaRemTool(IEquipment equipment, string displayName)
        {
            _equipment = equipment;
            _displayName = displayName;
        }

        public override string Id => _equipment.serial;
        public override string DisplayName => _displayName ?? _equipment.model.label;
        public override string ModelName => _equipment.model.label;
        public override bool IsSimulated => _displayName?.EndsWith("(Simulated)", StringComparison.Ordinal) == true;
        public override RemToolCalibrationCapability CalibrationCapability => RemToolCalibrationCapability.Calibration;
        public override bool SupportsUnaidedMeasurement => false;

        /// <summary>
        /// One lock shared by all operations on the tool.
        /// </summary>
        public object LockOperationStateChanges { get; } = new object();

        public IFittingSystem FittingSystem { get; private set; }
        public ISpeechmap Speechmap { get; private set; }
        public ISpeechmapConfigs SpeechmapConfigurations { get; private set; }
        public IMode ModeOnEar { get; private set; }
        public List<IMaxTMSPL> MaxSoundLevels { get; private set; } = new List<IMaxTMSPL>();

        protected override void OnInitializeOperations()
        {
            LaunchOperation = new GallaviaRemLaunchOperation(this);
            CalibrationOperation = new GallaviaRemCalibrationOperation(this);
            AidedOperation = new GallaviaRemAidedOperation(this);
        }

        public void Launch()
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void SetClient()
        {
            throw new NotSupportedException(NotAvailable);
        }

        public void CheckCalibration()
        {
            throw new NotSupportedException(NotAvailable);
        }

        public ISide ConvertSide(FittingSide side)
        {
            throw new NotSupportedException(NotAvailable);
        }

        public bool IsModel(string model)
        {
            return string.Equals(ModelName, model, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A curve's points keyed by whole hertz; a missing curve gives null.
        /// </summary>
        public SortedList<int, double> ConvertPoints(ICurve curve)
        {
            if (curve?.points == null)
            {
                return null;
            }
            var points = new SortedList<int, double>();
            foreach (IPoint point in curve.points)
            {
                points[(int)Math.Round(point.frequency.hz)] = point.dB;
            }
            return points;
        }

        public void LogEquipmentDetails()
        {
            AutoRealEarHelper.LogMessage($"{nameof(GallaviaRemTool)}: {DisplayName} (model = {_equipment.model?.label}, serial = {_equipment.serial}, " +
                $"address = {_equipment.ipaddress}, server version = {_equipment.serverversion}, API version = {_equipment.apiversion})");
        }

        /// <summary>
        /// Sends a command and waits for the event that answers it or for the stop signal.
        /// </summary>
        public TResult ExecuteSynchronousCommand<TResult>(string logMessage, Func<bool> commandAction,
            Action<SynchronousCommand<TResult>> attachCompleteAction,
            Action<SynchronousCommand<TResult>> detachCompleteAction,
            WaitHandle stopSignal)
        {
            AutoRealEarHelper.LogMessage($"{nameof(GallaviaRemTool)}.{nameof(ExecuteSynchronousCommand)}: {logMessage}");
            using (var command = new SynchronousCommand<TResult>())
            {
                attachCompleteAction(command);
                try
                {
                    if (!commandAction())
                    {
                        throw new InvalidOperationException("Command not sent: " + logMessage);
                    }
                    if (WaitHandle.WaitAny(new[] { command.Completed, stopSignal }) != 0)
                    {
                        throw new OperationCanceledException("Stopped: " + logMessage);
                    }
                    return command.Result;
                }
                finally
                {
                    detachCompleteAction(command);
                }
            }
        }

        public class SynchronousCommand<TResult> : IDisposable
        {
            private readonly ManualResetEvent _completed = new ManualResetEvent(false);

            public TResult Result { get; private set; }

            internal WaitHandle Completed => _completed;

            public void OnComplete(object sender, TResult result)
            {
                Result = result;
                _completed.Set();
            }

            public void Dispose()
            {
                _completed.Dispose();
            }
        }
    }
}
