/*
 * Stores settings of any type under string keys next to a fixed GUID given at construction, so
 * code holding the same instance can pass values between steps. Values are kept as object and cast
 * back to the requested type on read.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    public class TargetMatchSynchronizationData
    {
        public TargetMatchSynchronizationData(Guid binauralSynchronizationKey)
        {
            BinauralSynchronizationKey = binauralSynchronizationKey;
        }

        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public Guid BinauralSynchronizationKey { get; }

        public void SetValue<T>(string key, T value)
        {
            _settings[key] = value;
        }

        public T GetValue<T>(string key)
        {
            // Throws for a key that was never set, and throws InvalidCastException when T differs
            // from the stored type, so call ContainsKey first when unsure.
            return (T)_settings[key];
        }

        public bool ContainsKey(string key)
        {
            return _settings.ContainsKey(key);
        }
    }
}
