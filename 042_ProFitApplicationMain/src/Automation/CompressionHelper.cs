using System;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Automation
{
    /// <summary>
    /// Packs the JSON replies of the automation service in the program's compressed string form (018's
    /// StringExtensions.CompressString: the UTF-8 length, then the gzip-compressed text), as bytes.
    /// </summary>
    internal static class CompressionHelper
    {
        public static byte[] CompressString(string value)
        {
            return Convert.FromBase64String(value.CompressString());
        }
    }
}
