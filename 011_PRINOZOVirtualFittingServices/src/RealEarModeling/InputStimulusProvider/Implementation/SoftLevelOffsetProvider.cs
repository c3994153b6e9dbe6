/*
 * Soft-level offset strategies. The no-op strategy always returns 0, and the other two return 5
 * only for certain environments. Those two differ only in whether telecoil environments that
 * include a loop also get the offset.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider.Implementation
{
    public class NoopSoftLevelOffsetProvider : ISoftLevelOffsetProvider
    {
        public int GetSoftLevelOffset(EnvironmentName environment)
        {
            return 0;
        }
    }

    public class TelecoilSoftLevelOffsetProvider : ISoftLevelOffsetProvider
    {
        public int GetSoftLevelOffset(EnvironmentName environment)
        {
            // Returns 5 for a telecoil environment without a loop or for streaming from a
            // non-acoustic source, and 0 for anything else.
            if (!environment.IsTelecoilWithoutLoopEnvironment && !environment.IsReceiveStreamingFromNonAcoustic)
                return 0;

            return 5;
        }
    }

    public class TelecoilWithTelecoilLoopSoftLevelOffsetProvider : ISoftLevelOffsetProvider
    {
        public int GetSoftLevelOffset(EnvironmentName environment)
        {
            // Returns 5 for any telecoil environment or non-acoustic streaming, so looped telecoil
            // environments are offset as well.
            if (!environment.IsTelecoilEnvironment && !environment.IsReceiveStreamingFromNonAcoustic)
                return 0;

            return 5;
        }
    }

}
