using System;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.ComponentFramework.Data
{
    /// <summary>
    /// The program's common data: the Assets folder beside the program, which holds the product
    /// data exports (ZenrovioProductData) and the firmware metadata.
    /// </summary>
    public static class TeldeLiaDataPath
    {
        public static ICommonDataPath CommonInstance { get; } = new CommonDataPath(Path.Combine(AppContext.BaseDirectory, "Assets"));
    }
}
