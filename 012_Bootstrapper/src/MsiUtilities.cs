/*
 * Finds the versions of installed products that share an upgrade code by calling into the Windows
 * Installer library. Each related product code is enumerated by index and then queried for its
 * version string, and the results come back in enumeration order.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Bootstrapper
{
    class MsiUtilities
    {
        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, int dwReserved, int iProductIndex, StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint MsiGetProductInfo(string productCode, string property, StringBuilder valueBuf, ref int len);

        public static List<string> GetInstalledVersionsFromUpgradeCode(string upgradeCode)
        {
            var installedVersions = new List<string>();
            // The capacity of 39 holds a braced product code GUID (38 characters) plus its
            // terminating null.
            StringBuilder productCode = new StringBuilder(39);

            // Index i counts up from 0, and any nonzero return ends the loop, including the one
            // meaning no more related products.
            for (int i = 0; MsiEnumRelatedProducts(upgradeCode, 0, i, productCode) == 0; i++)
            {
                string pCode = productCode.ToString();
                StringBuilder version = new StringBuilder(256);
                // len passes the buffer size in and receives the length written; a nonzero return,
                // such as for a too-small buffer, skips that product.
                int len = version.Capacity;

                if (MsiGetProductInfo(pCode, "VersionString", version, ref len) == 0)
                {
                    installedVersions.Add(version.ToString());
                }

                // Reset the product code buffer
                productCode.Clear();
                productCode.Length = 39;
            }

            return installedVersions;
        }
    }
}
