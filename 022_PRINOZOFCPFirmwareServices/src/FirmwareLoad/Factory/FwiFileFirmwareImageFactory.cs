/*
 * Supplies a firmware image by loading the file at a path fixed at construction through
 * FwiFileEntity.LoadAsync. The directory service falls back to DirectoryService.Common. Each
 * GetFwiFirmwareImageAsync call loads the file again.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Factory
{
	public class FwiFileFirmwareImageFactory : IFwiFirmwareImageFactory
	{
		private readonly string _firmwarePath;
		private readonly IDirectoryService _directoryService;
		
		public FwiFileFirmwareImageFactory(
			string firmwareImagePath,
			IDirectoryService directoryService = null)
		{
			_directoryService = directoryService ?? DirectoryService.Common;
			// A null or whitespace path is rejected at construction, not when loading.
			_firmwarePath = firmwareImagePath.ThrowIfNullOrWhiteSpace(nameof(firmwareImagePath));
		}

		public async Task<IFwiFirmwareImage> GetFwiFirmwareImageAsync()
		{
			return await FwiFileEntity
				.LoadAsync(_firmwarePath, _directoryService)
				.ConfigureAwait(false);
		}
	}
}
