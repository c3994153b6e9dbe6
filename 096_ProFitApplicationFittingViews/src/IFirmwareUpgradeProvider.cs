using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
    public interface IFirmwareUpgradeProvider
    {
        ILongRunningProcessRunner FirmwareDownloader { get; }

        void BeginFirmwareUpdate(FittingSide side);

        /// <summary>
        /// This method takes a prinozo Side, while the other members here take a FittingSide.
        /// </summary>
        Framework.Utils.IProductUpdatePath GetUpgradeInfo(PRINOZO.Common.ComponentFramework.Data.Side side);

        /// <summary>
        /// Return true if a new firmware is available.
        /// </summary>
        bool IsFirmwareUpdateAvailable(FittingSide side);
    }
}
