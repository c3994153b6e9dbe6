/*
 * Classifies fitting instrument sources. LoadedFromOfficeSystem counts as a loaded session, and
 * Live and Cloud count as live or cloud. Every other source is false for both checks.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    public static class FittingInstrumentSourceExtensions
    {
        public static bool IsLoadedSession(this FittingInstrumentSource source)
        {
            return source == FittingInstrumentSource.LoadedFromOfficeSystem;
        }

        public static bool IsLiveOrCloud(this FittingInstrumentSource source)
        {
            return source == FittingInstrumentSource.Live || source == FittingInstrumentSource.Cloud;
        }
    }
}
