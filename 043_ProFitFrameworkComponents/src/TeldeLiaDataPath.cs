using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;
using System.IO;

namespace PRINOZO.TeldeLia.ComponentFramework.Data
{
	/// <summary>
	/// Gives the common (read-only) data folder of the product data, its translations and version
	/// files, under the machine-wide application data folder beside the writable assets.
	/// </summary>
	public class TeldeLiaDataPath : ICommonDataPath
	{
		private const string CommonDataRelativePath = @"HearingVendor\ProFit\CommonData";

		private static TeldeLiaDataPath _commonInstance;

		public static ICommonDataPath CommonInstance => ThreadSafe.LazyInit(ref _commonInstance);

		public string GetCommonDataPath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CommonDataRelativePath);
		}
	}
}
