using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice
{
    /// <summary>
    /// Voice demo indicator for a memory change, chosen by memory number.
    /// </summary>
    public class MemoryChangeVoiceDemoIndicator : CommonVoiceDemoIndicatorV1
    {
        /// <summary>
        /// Memories 1 to 4 each have their own indicator; any other number uses the generic
        /// memory-change indicator.
        /// </summary>
        private static Indicator GetIndicator(int memoryNumber)
        {
            switch (memoryNumber)
            {
                case 1:
                    return Indicator.DemoMemoryChange1;
                case 2:
                    return Indicator.DemoMemoryChange2;
                case 3:
                    return Indicator.DemoMemoryChange3;
                case 4:
                    return Indicator.DemoMemoryChange4;
            }
            return Indicator.DemoIndicatorMemoryChange;
        }
    }
}
