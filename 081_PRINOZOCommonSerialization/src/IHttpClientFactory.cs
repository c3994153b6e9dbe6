namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Creates <see cref="IHttpClient"/> instances.
    /// </summary>
    public interface IHttpClientFactory
    {
        IHttpClient CreateHttpClient();
    }
}
