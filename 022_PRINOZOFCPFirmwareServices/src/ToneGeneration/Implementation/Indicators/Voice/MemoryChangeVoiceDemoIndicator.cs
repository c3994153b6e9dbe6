/*
 * Builds a V1 voice demo for a memory change. The given parameter names are paired with the memory
 * number to form the speech, level and optional cue-enable identifiers. The memory number also
 * selects which demo indicator is played.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice
{
    public class MemoryChangeVoiceDemoIndicator : CommonVoiceDemoIndicatorV1
    {
        /// <summary>
        /// The speech and cue parameters are those of the memory, named with its number as preset
        /// index; without cue toggling the cue parameter is left out.
        /// </summary>
        public MemoryChangeVoiceDemoIndicator(int memoryNumber, bool allowCueToggle, string speechIndexParameterName,
            string speechLevelParameterName, string cueEnableParameterName, ICategorizedLogger logger = null)
            : base(GetIndicator(memoryNumber), PhrasePresentationType.MemoryChange,
                new ParameterIdentifier(speechIndexParameterName, memoryNumber), new ParameterIdentifier(speechLevelParameterName, memoryNumber),
                allowCueToggle ? new ParameterIdentifier(cueEnableParameterName, memoryNumber) : (ParameterIdentifier?)null, logger)
        {}

        /// <summary>
        /// Memories 1 to 4 get their own demo indicator; for example 3 gives DemoMemoryChange3,
        /// while 0, 5 or any negative number falls through to DemoIndicatorMemoryChange.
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
