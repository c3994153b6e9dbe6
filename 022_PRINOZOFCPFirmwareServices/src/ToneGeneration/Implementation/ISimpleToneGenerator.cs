/*
 * PlayTone takes the frequency as an unsigned 16-bit value, so at most 65535, plus an acoustic
 * level; StopTone takes no arguments.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public interface ISimpleToneGenerator
    {
        void PlayTone(ushort frequency, double acousticLevel);
        void StopTone();
    }
}
