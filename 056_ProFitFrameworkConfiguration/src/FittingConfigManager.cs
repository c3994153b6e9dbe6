namespace ProFit.Framework.Configuration
{
    /// <summary>
    /// The fitting's configuration values by key, read as the other settings are: from the application's own config
    /// first, then from the config files added at run time. A key that no setting holds reads as 0.
    /// </summary>
    public class FittingConfigManager
    {
        public static FittingConfigManager Instance { get; } = new FittingConfigManager();

        public int GetValue_asInt(string key)
        {
            return AppConfigSettings.GetAppSettingInteger(key) ?? 0;
        }
    }
}
