/*
 * Reads the hearing-aid configuration key from the side's firmware and maps it to a marketed
 * configuration with NGDataUtils. It needs the FirmwareControl and that control's
 * IHearingAidConfigurationAccess component. When either is missing it throws
 * InvalidOperationException before anything is read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// Internal, so only code in this assembly can create and queue it.
    /// </summary>
    internal class TaskReadMarketedHearingAidConfiguration : CommunicationsTask<IMarketedHearingAidConfiguration>
    {
        public TaskReadMarketedHearingAidConfiguration(Side side) : base(side)
        {
        }

        public override bool IsWriteTask => false;

        protected override async Task<IMarketedHearingAidConfiguration> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = new CancellationToken())
        {
            var firmwareControl = taskDataProvider.GetFirmwareControl(Side);
            if (firmwareControl == null)
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Cannot create {nameof(MarketedHearingAidConfiguration)} without a {"FirmwareControl"}."));

            var hacService = firmwareControl.GetComponent<IHearingAidConfigurationAccess>();
            if (hacService == null)
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Cannot find a component that implements {nameof(IHearingAidConfigurationAccess)}. You are probably missing the Factory that creates this."));

            // The key is read asynchronously and passed unchanged to the mapping; a failure of the
            // read propagates to the caller.
            var key = await hacService.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            return NGDataUtils.GetMarketedConfiguration(key);
        }
    }
}
