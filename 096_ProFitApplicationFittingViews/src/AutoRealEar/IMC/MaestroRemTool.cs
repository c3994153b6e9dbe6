/*
 * IMC tool for the Maestro measurement software. It enables MPO sweep levels and data storage only
 * when the EnableAdvancedREMForAllMfg setting is true, defines the MPO sweep as a single ReScanSSN
 * condition at loud vocal effort, and filters some errors that arrive while the launch operation
 * is running.
 */
using Himsa.IMC2.DataDefinitions;
using ProFit.Framework.Configuration;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    /// <summary>
    /// Tool for the IMC2 Maestro.exe measurement software, and complaint REMUs
    /// </summary>
    internal class MaestroRemTool : IMCRemTool
    {
        public MaestroRemTool(OfficeSystem.Noah4.IModule module) : base(module)
        {
        }

        /// <summary>
        /// Returns null rather than an empty list when the setting is off or missing, because
        /// GetValueOrDefault turns a missing setting into false.
        /// </summary>
        public override IEnumerable<int> SupportedMPOSweepLevels => AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg").GetValueOrDefault() ? RemTool.AllowedMPOSweepLevels : null;
        internal override bool SupportsStoreData => AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg").GetValueOrDefault();

        public override IEnumerable<MeasurementConditions> CreateMPOSweepConditions(int mpoSweepLevel)
        {
            return new[]
            {
                CreateMeasurementConditions(IMCMeasureSide, TMeasurementIdentification.REAR, mpoSweepLevel, TSignalType.ReScanSSN, TVocalEffort.Loud, 0)
            };
        }

        protected override void OnError(ErrorInfo error)
        {
            // User-cancelled and general errors are logged and dropped only while the launch
            // operation is current and executing or stopping. Any other error, or an error at
            // another time, goes to the base handler.
            if (CurrentOperation == LaunchOperation && (LaunchOperation.State == RemOperationState.Executing || LaunchOperation.State == RemOperationState.Stopping))
            {
                if (error.ErrorType == IMCErrorType.UserCancelled || error.ErrorType == IMCErrorType.General)
                {
                    AutoRealEarHelper.LogMessage($@"MaestroRemTool.OnError: Ignoring error - {error.ErrorType} ({error.StatusText})");
                    return;
                }
            }

            base.OnError(error);
        }
    }
}
