/*
 * Extension methods that read device identity values. One group joins three hybrid ID parameters
 * into a single hex string, and another reads a serial number from either of two parameter
 * locations. Each method returns null when the needed parameters are missing rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory {
    public static class MdaExtensions {

        private static readonly ParameterIdentifier HybridIdPartA = new ParameterIdentifier("MDA_HybridIdPartA");
        private static readonly ParameterIdentifier HybridIdPartB = new ParameterIdentifier("MDA_HybridIdPartB");
        private static readonly ParameterIdentifier HybridIdPartC = new ParameterIdentifier("MDA_HybridIdPartC");
        private static readonly ParameterIdentifier SerialNumber = "MDA_SerialNumber";
        private static readonly ParameterIdentifier PiccoloSerialNumber = new ParameterIdentifier("BleSystem", "SerialNumber");

        /// <summary>
        /// All three parts are needed to form an ID, so they are checked and read together as one
        /// list.
        /// </summary>
        public static readonly IReadOnlyList<ParameterIdentifier> HybridIdParameters = new[] { HybridIdPartA, HybridIdPartB, HybridIdPartC };

        /// <summary>
        /// Returns null if any one of the three parts is missing. For example, A = 255, B = 16, C =
        /// 1 gives "000000FF-00000010-0001"; the last part is padded to only four hex digits.
        /// </summary>
        public static string GetUniqueDeviceId(this DigitalInstrumentValues instrumentValues)
        {
            if (!instrumentValues.TryGetValue(HybridIdPartA, out var valueA) ||
                !instrumentValues.TryGetValue(HybridIdPartB, out var valueB) ||
                !instrumentValues.TryGetValue(HybridIdPartC, out var valueC))
            {
                return null;
            }

            // Invariant culture keeps the text identical regardless of the machine's locale.
            return FormattableString.Invariant($"{valueA:X8}-{valueB:X8}-{valueC:X4}");
        }

        /// <summary>
        /// Blocks the calling thread until the async read finishes.
        /// </summary>
        public static string GetUniqueDeviceId(this IDigitalParameterAccess access)
        {
            return GetUniqueDeviceIdAsync(access).AwaitSynchronously();
        }

        public static async Task<string> GetUniqueDeviceIdAsync(this IDigitalParameterAccess access)
        {
            // If the access does not report containing the hybrid ID list, null is returned
            // without reading anything.
            if (!access.Contains(HybridIdParameters))
            {
                return null;
            }

            DigitalInstrumentValues values = await access.ReadValuesAsync(HybridIdParameters, true, true).ConfigureAwait(false);

            return GetUniqueDeviceId(values);
        }
        /// <summary>
        /// MDA_SerialNumber is preferred; the BleSystem serial is used only when the MDA parameter
        /// is absent, and null is returned when neither exists.
        /// </summary>
        public static async Task<string> GetSerialNumberAsync(this IDigitalParameterAccess access)
        {
            ParameterIdentifier serialNumberIdentifier = default(ParameterIdentifier);
            bool found = false;
            if (access.Contains(SerialNumber))
            {
                found = true;
                serialNumberIdentifier = SerialNumber;
            }
            else if (access.Contains(PiccoloSerialNumber))
            {
                found = true;
                serialNumberIdentifier = PiccoloSerialNumber;
            }

            if (!found)
            {
                return null;
            }

            return await access.ReadValueAsync<string>(serialNumberIdentifier, true, true).ConfigureAwait(false);

        }

    }

}
