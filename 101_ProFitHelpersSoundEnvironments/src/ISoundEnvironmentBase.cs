/*
 * Common contract for sound environments: setup through Initialize, Stop, per-identifier playback,
 * muting, volume and 3D event positions, plus listener placement and an Update call.
 */
using System;

namespace ProFit.Helpers.SoundEnvironments
{
    public interface ISoundEnvironmentBase : IDisposable
    {
        SoundEnvironment SoundEnvironment { get; }
        int SoundEnvironmentSpeakerSetup { get; }

        void Initialize();
        void Stop();

        void SetSoundPlaying(string identifier, bool play);
        void MuteAll();
        void UnMuteAll();
        void Update();

        void SetVolume(string identifier, float volume);
        float GetVolume(string identifier);

        void Set3DListenerPosition(string position);
        /// <summary>
        /// Listener placement takes position, velocity, forward and up vectors as separate X, Y and
        /// Z components; the other overload takes a single string instead.
        /// </summary>
        void Set3DListenerPosition(float posX, float posY, float posZ,
                                    float velX, float velY, float velZ,
                                    float forX, float forY, float forZ,
                                    float upX, float upY, float upZ);
        /// <summary>
        /// Each per-event call addresses one sound by the same string identifier used by
        /// SetSoundPlaying and SetVolume.
        /// </summary>
        void SetIsActive(string identifier, bool isActive);
        void SetEventPosition(string identifier, float X, float Y, float Z);
        float GetEventX(string identifier);
        float GetEventY(string identifier);
        float GetEventZ(string identifier);
    }
}
