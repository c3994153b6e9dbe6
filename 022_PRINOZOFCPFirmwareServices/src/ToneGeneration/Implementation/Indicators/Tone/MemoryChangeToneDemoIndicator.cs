/*
 * Tone demo indicator for a memory change. It reads its tone, sine generator, unique tone and tone
 * index parameters at the memory's preset index and picks the matching indicator for that memory.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone
{
    public class MemoryChangeToneDemoIndicator : CommonToneDemoIndicatorV1
    {
        /// <summary>
        /// The four parameters are those of the memory, named with its number as preset index.
        /// </summary>
        public MemoryChangeToneDemoIndicator(int memoryNumber, string toneParameterName, string sineGenerationParameterName,
            string uniqueToneParameterName, string toneIndexParameterName, ICategorizedLogger logger = null)
                : base(GetIndicator(memoryNumber), new ParameterIdentifier(toneParameterName, memoryNumber),
                    new ParameterIdentifier(sineGenerationParameterName, memoryNumber), new ParameterIdentifier(uniqueToneParameterName, memoryNumber),
                    new ParameterIdentifier(toneIndexParameterName, memoryNumber), logger: logger)
        {}

        /// <summary>
        /// Memories 1 to 4 get their own indicator; any other number, such as 0 or 5, falls back to
        /// the generic MemoryChange, while the parameters are still read at that number as preset
        /// index.
        /// </summary>
        private static Indicator GetIndicator(int memoryNumber)
        {
            switch (memoryNumber)
            {
                case 1: return Indicator.MemoryChange1;
                case 2: return Indicator.MemoryChange2;
                case 3: return Indicator.MemoryChange3;
                case 4: return Indicator.MemoryChange4;
                default: return Indicator.MemoryChange;
            }
        }
    }
}
