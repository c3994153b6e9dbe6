using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace ProFit.Application.GlobalViews.Utils
{
    /// <summary>
    /// How a detected aid can join the current session.
    /// </summary>
    public enum SessionCompatibility
    {
        Incompatible,
        IncompatibleCros,
        SwapFit,
        SessionConnect,

        // 042 Commands/Directors: names the commands and directors use
        SideCompatible_StyleIncompatible = 4,
    }
}
