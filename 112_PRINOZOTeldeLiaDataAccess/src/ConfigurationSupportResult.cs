namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// Whether the product data lets a hearing aid configuration run a firmware configuration;
    /// InvalidConfiguration when the configuration itself is not known.
    /// </summary>
    public enum ConfigurationSupportResult
    {
        InvalidConfiguration,
        NotSupported,
        Supported,
    }
}
