/*
 * Contract for playing named indicator sounds, singly or one after another from a sequence of
 * keys, with a forced stop and a ForceStopped event.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Helpers.SoundEnvironments
{
    public interface IIndicatorsSoundEnvironment
    {
        void Dispose();
        void PlayIndicator(string name);
        void PlaySoundsSequentially(System.Collections.Generic.IEnumerable<string> soundKeys);
        void ForceStop();

        event EventHandler ForceStopped;
    }
}
