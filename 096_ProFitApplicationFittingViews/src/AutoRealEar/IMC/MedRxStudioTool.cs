using Himsa.IMC2.DataDefinitions;
using ProFit.Framework.Configuration;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    /// <summary>
    /// Tool for the IMC2 MedRxStudio.exe measurement software
    /// </summary>
    internal class MedRxStudioTool : IMCRemTool
    {
        public MedRxStudioTool(OfficeSystem.Noah4.IModule module) : base(module)
        {
        }

        /// <summary>
        /// Allows 30 seconds for the measurement software to launch.
        /// </summary>
        protected override int LaunchTimeoutInMilliseconds => 30000;
        internal override bool SupportsStoreData => AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg").GetValueOrDefault();

        public override IEnumerable<MeasurementConditions> CreateMPOSweepConditions(int mpoSweepLevel)
        {
            return new[]
            {
                CreateMeasurementConditions(IMCMeasureSide, TMeasurementIdentification.REAR, mpoSweepLevel, TSignalType.sensoVoiceSSN, TVocalEffort.None, 0)
            };
        }

        public override IMC2RetParam ExecuteCommand(IMCCommandEnum command, int info, ref object data, IMC2RetParam[] allowedResults = null)
        {
            if (command == IMCCommandEnum.setMeasurementConditions)
            {
                // For setMeasurementConditions only, REPLY_REJECTED is added to the allowed
                // results. Any results the caller passed are kept, and the extra one is appended
                // after them.
                var additionalResults = new[] { IMC2RetParam.REPLY_REJECTED };
                allowedResults = allowedResults == null ? additionalResults : allowedResults.Concat(additionalResults).ToArray();
            }

            return base.ExecuteCommand(command, info, ref data, allowedResults);
        }

        protected override void OnData(DataReady data)
        {
            // MedRxStudio does not consistently mark each point as Completed as expected by our data handling code.
            // On every Data event, mark any finished points as completed, regardless of their current status.
            if (data.Status == DataReadyType.gotData && data.Data != null)
            {
                // Only points with status Reply_OK are promoted. This happens before base.OnData,
                // so the base handling already sees them as Completed.
                foreach (var point in data.Data.Where(d => d.Status == TPointStatus.Reply_OK))
                {
                    point.Status = TPointStatus.Completed;
                }
            }

            base.OnData(data);
        }

        protected override void OnError(ErrorInfo error)
        {
            // The error object is changed in place before the base class handles it, so every
            // later handler sees Interference.
            if (error.ErrorType == IMCErrorType.FitInvalid)
            {
                AutoRealEarHelper.LogMessage($@"{nameof(MedRxStudioTool)}.{nameof(OnError)}: Translating error - {error.ErrorType} ({error.StatusText}) --> {IMCErrorType.Interference}");

                // MedRxStudio returns a Fit Invalid property while we are measuring with noise. Overwrite it with Interference.
                error.ErrorType = IMCErrorType.Interference;
            }

            base.OnError(error);
        }
    }
}
