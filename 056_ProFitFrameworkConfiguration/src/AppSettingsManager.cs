/*
 * Wraps an ApplicationSettingsBase and exposes three named settings: an email address stored
 * DPAPI-encrypted for the current Windows user, and two booleans. Each setter assigns the value
 * and saves at once. Each getter falls back to an empty string or a default when the value is
 * missing or unreadable. It subscribes to the settings object's PropertyChanged and re-raises
 * ApplicationSettingChanged only for those three names; Dispose removes the subscription.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace ProFit.Framework.Configuration
{
    public class AppSettingsManager : IAppSettingsManager, IDisposable
    {
        private readonly ApplicationSettingsBase _applicationSettingsBase;
        /// <summary>
        /// Passed as the optional entropy to both Protect and Unprotect; the bytes must match, or
        /// earlier stored values decrypt to an empty string.
        /// </summary>
        private static readonly byte[] Salt = Encoding.Unicode.GetBytes("Adding salt is redundant");
        private bool _isDisposed;

        public AppSettingsManager(ApplicationSettingsBase applicationSettingsBase)
        {
            if(applicationSettingsBase == null)
            {
                throw new ArgumentNullException("applicationSettingsBase");
            }
            _applicationSettingsBase = applicationSettingsBase;
            _applicationSettingsBase.PropertyChanged += ApplicationSettingsPropertyChangedEventHandler;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        /// <summary>
        /// The event subscription is removed only on the Dispose path; _isDisposed makes repeated
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;
            if (disposing)
            {
                _applicationSettingsBase.PropertyChanged -= ApplicationSettingsPropertyChangedEventHandler;
            }
            _isDisposed = true;
        }

        public event PropertyChangedEventHandler ApplicationSettingChanged;

        public string LastLoggedCloudEmailAddress
        {
            get { return GetAppSettingWithDecryption("LastLoggedCloudEmailAddress"); }
            set { SaveAppSettingWithEncryption("LastLoggedCloudEmailAddress", value); }
        }
        public bool IsAutomaticTelehearLoginEnabled
        {
            get { return GetAppSetting("IsAutomaticTelehearLoginEnabled", false); }
            set { SaveAppSetting("IsAutomaticTelehearLoginEnabled", value); }
        }
        public bool IsCloudRemoteCareViewExpanded 
        {
            get { return GetAppSetting("IsCloudRemoteCareViewExpanded", true); }
            set {SaveAppSetting("IsCloudRemoteCareViewExpanded", value); }
        }

        [ExcludeFromCodeCoverage]
        private void ApplicationSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (string.Equals("LastLoggedCloudEmailAddress", eventArgs.PropertyName, StringComparison.Ordinal))
            {
                OnApplicationSettingChanged("LastLoggedCloudEmailAddress");
            }
            else if (string.Equals("IsAutomaticTelehearLoginEnabled", eventArgs.PropertyName, StringComparison.Ordinal))
            {
                OnApplicationSettingChanged("IsAutomaticTelehearLoginEnabled");
            }
            else if (string.Equals("IsCloudRemoteCareViewExpanded", eventArgs.PropertyName, StringComparison.Ordinal))
            {
                OnApplicationSettingChanged("IsCloudRemoteCareViewExpanded");
            }

        }

        private void OnApplicationSettingChanged(string settingName)
        {
            // Copying to a local keeps the null check and the invocation on the same delegate,
            // even if a handler is removed in between.
            var handler = ApplicationSettingChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(settingName));
            }
        }

        private void SaveAppSettingWithEncryption(string key, string value)
        {
            // Null or empty values are stored unencrypted, so clearing the address stores no
            // ciphertext; if encryption fails, an empty string is stored.
            _applicationSettingsBase[key] = string.IsNullOrEmpty(value) ? value : EncryptString(value);
            _applicationSettingsBase.Save();
        }

        private void SaveAppSetting<T>(string key, T value)
        {
            _applicationSettingsBase[key] = value;
            _applicationSettingsBase.Save();
        }

        private string GetAppSettingWithDecryption(string key)
        {
            try
            {
                // A missing key or a null value makes ToString throw, which the catch turns into
                // an empty string.
                var encryptedValue = _applicationSettingsBase[key].ToString();
                return string.IsNullOrEmpty(encryptedValue) ? encryptedValue : DecryptString(encryptedValue);
            }
            catch
            {
                return string.Empty;
            }
        }
        
        private T GetAppSetting<T>(string key, T defaultValue = default(T))
        {            
            try
            {
                // An unknown key or a stored value that does not cast to T throws and yields
                // defaultValue, e.g. IsCloudRemoteCareViewExpanded reads true when unset.
                return (T)_applicationSettingsBase[key];
            }
            catch
            {
                return defaultValue;
            }
        }

        private static string EncryptString(string input)
        {
            try
            {
                // The UTF-16 bytes are encrypted with CurrentUser scope, so only the same Windows
                // account can decrypt them; Base64 makes the result storable as a string setting.
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(input), Salt, DataProtectionScope.CurrentUser));
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string DecryptString(string encryptedData)
        {
            try
            {
                // Bad Base64, another user's ciphertext or different entropy all throw and give an
                // empty string.
                var decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), Salt, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
