using Himsa.IMC2.DataDefinitions;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    /// <summary>
    /// Tool for the IMC2 OTOsuite.exe measurement software
    /// </summary>
    internal class OTOSuiteRemTool : IMCRemTool
    {
        public OTOSuiteRemTool(OfficeSystem.Noah4.IModule module) : base(module)
        {
        }

        /// <summary>
        /// Allows 120 seconds for the measurement software to launch.
        /// </summary>
        protected override int LaunchTimeoutInMilliseconds => 120000;
        /// <summary>
        /// The ISTS input levels this tool accepts, in dB SPL.
        /// </summary>
        public override IEnumerable<int> SupportedISTSLevels => new[] { 50, 55, 60, 65, 70, 75, 80, 85, 90 };
        public override IEnumerable<int> SupportedMPOSweepLevels => RemTool.AllowedMPOSweepLevels;
        internal override bool SupportsStoreData => true;
        // For LI Right SII, 80 dB SPL is too soft, instead 105 dB SPL is required.
        public override bool UsesHighVocalEffortForLoudInput => true;

        public override IEnumerable<MeasurementConditions> CreateMPOSweepConditions(int mpoSweepLevel)
        {
            return new[]
            {
                CreateMeasurementConditions(IMCMeasureSide, TMeasurementIdentification.REAR, mpoSweepLevel, TSignalType.reScanSSN, TVocalEffort.Loud, 0)
            };
        }

        /// <summary>
        /// Which ended status counts as success depends on the operation. Verification controller
        /// expects "Ready", calibration expects "Success", and every other operation expects a null
        /// status.
        /// </summary>
        public override bool ValidateEndedStatus(IMCRemOperation operation, string toolStatus)
        {
            switch (operation.Operation)
            {
                case RemOperationType.VerificationController:
                    return toolStatus == "Ready";

                case RemOperationType.Calibration:
                    return toolStatus == "Success";
            }

            return toolStatus == null;
        }

        protected override void OnData(DataReady data)
        {
            if (data.Status == DataReadyType.measuringViaCommand)
            {
                // Treat this as an error. We should not expect any INTERNAL events, as we are bypassing the native Proprietary measure buttons.
                OnError(new ErrorInfo { ErrorType = IMCErrorType.InternalMeasurement, StatusText = data.StatusText });
                // The event is not passed on to the base class once it has been turned into an
                // error.
                return;
            }

            // Handle all of the other events normally.
            base.OnData(data);
        }
    }
}
