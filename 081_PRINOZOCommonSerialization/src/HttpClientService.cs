/*
 * Owns one HttpClient for its whole lifetime and exposes only GetStreamAsync; disposing the
 * service disposes that client, and later requests then fail.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PRINOZO.Common.Serialization
{
	public sealed class HttpClientService 
		: IHttpClient, IDisposable
	{
		private readonly HttpClient _httpClient;

		public HttpClientService()
		{
			_httpClient = new HttpClient();
		}

		public Task<Stream> GetStreamAsync(string requestUri)
		{
			return _httpClient.GetStreamAsync(requestUri);
		}
		
		public void Dispose()
		{
			_httpClient.Dispose();
		}		
	}
}
