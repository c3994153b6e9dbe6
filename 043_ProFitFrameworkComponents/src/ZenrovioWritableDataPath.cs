/*
 * Supplies the folder for writable assets under the machine-wide application data folder, with one
 * shared instance created on demand through ThreadSafe.LazyInit.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;
using System.IO;

namespace ProFit.Framework.Components
{
	public class ZenrovioWritableDataPath : IWritableDataPath
    {
        private const string AssetsRelativePath = @"HearingVendor\ProFit\Assets";

        private static ZenrovioWritableDataPath _commonInstance;
        public static IWritableDataPath CommonInstance => ThreadSafe.LazyInit(ref _commonInstance);

        public string GetWritableDataPath()
        {
            // Only builds the path; the directory is not created here.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AssetsRelativePath);
        }
    }
}
