/*
 * Two variants of the indicator command that differ only in how an Indicator is turned into the
 * code that PlayIndicatorCommandBase uses. V1 maps every indicator to 0 and is marked as a hidden
 * command with Unsafe set. V2 maps only IdTone to 0 and returns null for every other indicator.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000")]
    [HiddenCommand(Unsafe = true)]
    public class PlayIndicatorCommandV1 : PlayIndicatorCommandBase
    {
        public static readonly byte PlayIndicatorCommandCode = 0x0C;

        public PlayIndicatorCommandV1(bool includeRepeatCount = false) : base(includeRepeatCount)
        {
        }

        protected override int? GetIndicatorCode(Indicator indicator)
        {
            // The indicator argument is ignored, so every request plays code 0.
            return 0;
        }
    }

    /// <exclude />
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000")]
    public class PlayIndicatorCommandV2 : PlayIndicatorCommandBase
    {
        public PlayIndicatorCommandV2(bool includeRepeatCount = false) : base(includeRepeatCount)
        {
        }

        protected override int? GetIndicatorCode(Indicator indicator)
        {
            switch (indicator)
            {
                case Indicator.IdTone:
                    return 0;
                default:
                    // Null means this version has no code for the indicator; what happens next is
                    // decided by the base class.
                    return null;
            }
        }
    }
}
