using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace ProFit.Framework.Communications.DiscoveryData
{
    /// <summary>
    /// Stand-in (refuses): the wireless discovery data as parameter values. The characteristic gives the aid's raw
    /// discovery bytes; their layout (which parameter lies where) is not known, so the values can't be decoded here and
    /// the read refuses; the discovery reader then reports the aid as not read.
    /// </summary>
    public static class HearingAidInfoGattCharacteristicExtensions
    {
        public static Task<DigitalInstrumentValues> GetWirelessDiscoveryDataAsync(this IHearingAidInfoGattCharacteristic characteristic)
        {
            throw new NotSupportedException("The layout of the aid's wireless discovery data is not known here.");
        }
    }
}
