/*
 * Hands out a new HttpClientService, with its own HttpClient, on every call; the caller owns it
 * and must dispose it.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
	public class HttpClientFactory 
		: IHttpClientFactory
	{
		private static HttpClientFactory _common;

		public static IHttpClientFactory Common
		{
			get { return ThreadSafe.LazyInit(ref _common); }
		}

		public IHttpClient CreateHttpClient()
		{
			return new HttpClientService();
		}		
	}
}
