/*
 * Settable record of which fitting side needs an upgrade, and whether one is available.
 */
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications
{
    public interface IUpgradeRequiredInfo
    {
        FittingSide UpgradeRequiredSide { get; set; }

        bool IsUpgradeAvailable { get; set; }
    }
}
