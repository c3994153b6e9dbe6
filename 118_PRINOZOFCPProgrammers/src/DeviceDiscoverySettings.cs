/*
 * Stores device discovery settings as a string-keyed object dictionary and reads them back with
 * typed lookups that fall back to a default when a key is absent.
 */
namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.Runtime.Serialization;

    using PRINOZO.Common.Extensions.System;

    [Serializable]
    public class DeviceDiscoverySettings : Dictionary<string, object>, IDeviceDiscoverySettings
    {
        public DeviceDiscoverySettings()
        {
        }

        protected DeviceDiscoverySettings(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }

    public static class DeviceDiscoverySettingsExtensions
    {
        [Pure]
        public static T GetSetting<T>(this IDeviceDiscoverySettings deviceDiscoverySettings, string key, T defaultValue)
        {
            if (deviceDiscoverySettings == null)
            {
                throw new ArgumentNullException(nameof(deviceDiscoverySettings));
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // A value that is present must already be a T: a boxed int read as long throws, since
            // no conversion is tried.
            if (deviceDiscoverySettings.TryGetValue(key, out object value))
            {
                if (value is T result)
                {
                    return result;
                }

                // A stored null is returned only when T is a Nullable value type. For a string or
                // other reference type, null fails the pattern match and throws.
                if (value == null && Nullable.GetUnderlyingType(typeof(T)) != null)
                {
                    return default(T);
                }

                throw new ArgumentException($"The setting represented by {key} is not of type {typeof(T).Name}", nameof(key));
            }
            else
            {
                return defaultValue;
            }
        }

        [Pure]
        public static T GetSetting<T>(this IDeviceDiscoverySettings deviceDiscoverySettings, string key)
        {
            // A missing key gives default(T), such as 0 for int or null for string.
            return deviceDiscoverySettings.GetSetting(key, default(T));
        }
    }
}
