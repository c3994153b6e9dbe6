/*
 * Plays tones at a given frequency and acoustic level. A tone can be started open-ended, played
 * for a fixed duration, repeated with tone and silence durations, or awaited until it completes,
 * and StopToneAsync stops it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.AcousticTranslations.Implementation;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IAcousticToneGenerator
    {
        Task StartToneAsync(int frequency, double acousticLevel);
        Task PlayToneAsync(int frequency, double acousticLevel, TimeSpan duration);
        /// <summary>
        /// Takes no duration and yields a bool once playback has been awaited.
        /// </summary>
        Task<bool> PlayToneAndWaitTillCompleteAsync(int frequency, double acousticLevel);
        Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration);
        /// <summary>
        /// Same as the previous overload, but with an explicit repeat count; the previous overload
        /// takes none.
        /// </summary>
        Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration, int repeatCount);
        Task StopToneAsync();
    }
}
