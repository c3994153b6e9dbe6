/*
 * Turns a serial-number override code into up to two serial numbers. It runs the licensing
 * executable with the "serial" operation, the quoted license directory and the escaped code, then
 * reads the JSON reply as DecryptedSerialNumbers.
 */
using Newtonsoft.Json;
using ProFit.Framework.Components.SerialNumber;
using ProFit.Framework.Configuration;
using System;

namespace ProFit.Application.GlobalViews.SerialNumberOverride
{
    public static class SerialNumberOverrideDecryptor
    {
        public static Tuple<string, string> GetSerialNumber(string key)
        {
            DecryptedSerialNumbers decryptedSerialNumbers = JsonConvert.DeserializeObject<DecryptedSerialNumbers>(RenewalCode.RenewalCodeManager.RunLicensingAppAndGetResponse(
                "serial",
                $"\"{AppPathManager.CommonApplicationDataLicenseDirectory}\" {RenewalCode.RenewalCodeManager.QuoteArgument(key)}"));

            return new Tuple<string, string>(decryptedSerialNumbers.SerialNumber1, decryptedSerialNumbers.SerialNumber2);
        }
    }
}
