/*
 * Downloads a URL to a file by copying the response stream into a file opened through
 * IDirectoryService, with DirectoryService.Common as the default.
 */
using System.Threading.Tasks;

namespace PRINOZO.Common.Serialization
{
	using PRINOZO.Common.Extensions.System;

	public static class HttpClientFactoryExtensions
	{
		public static async Task DownloadFileAsync(this IHttpClientFactory httpClientFactory, string sourceFileUrl, string destinationFilePath, IDirectoryService directoryService = null)
		{
			using (var client = httpClientFactory.CreateHttpClient())
			using (var httpStream = await client.GetStreamAsync(sourceFileUrl).ConfigureAwait(false))
			{
				// The file is created only after GetStreamAsync succeeds, so a failed request
				// leaves no empty file behind; with the default service an existing file is
				// overwritten.
				directoryService = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
				using (var fileStream = directoryService.CreateFile(destinationFilePath))
					await httpStream.CopyToAsync(fileStream).ConfigureAwait(false);
			}
		}
	}
}
