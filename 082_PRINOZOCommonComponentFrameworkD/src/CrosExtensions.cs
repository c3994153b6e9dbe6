/*
 * Extension methods for CrosDeviceType: two predicates and a two-way mapping between the enum and
 * the string names used by Piccolo.
 */
using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public static class CrosExtensions
    {
        /// <summary>
        /// These three strings are the only ones FromPiccoloEnumString accepts, and the string
        /// switch matches them exactly and case-sensitively.
        /// </summary>
        const string piccoloCrosHearingAid = "HearingAid";
        const string piccoloCrosReceiver = "WiCrosRx";
        const string piccoloCrosTransmitter = "WiCrosTx";

        public static bool IsPartOfCrosSystem(this CrosDeviceType crosDeviceType)
        {
            return (crosDeviceType != CrosDeviceType.NotApplicable);
        }

        /// <summary>
        /// Only Receiver counts; Transmitter and HearingAidOnly return false.
        /// </summary>
        public static bool IsCrosReceiver(this CrosDeviceType crosDeviceType)
        {
            return (crosDeviceType == CrosDeviceType.Receiver);
        }

        /// <summary>
        /// NotApplicable and any other unlisted value throw ArgumentException, so check
        /// IsPartOfCrosSystem first when a device may not be part of a CROS system.
        /// </summary>
        public static string ToPiccoloEnumString(this CrosDeviceType crosDeviceType)
        {
            switch (crosDeviceType)
            {
                case CrosDeviceType.HearingAidOnly:
                    return piccoloCrosHearingAid;
                case CrosDeviceType.Receiver:
                    return piccoloCrosReceiver;
                case CrosDeviceType.Transmitter:
                    return piccoloCrosTransmitter;
                default:
                    throw new ArgumentException("Unknown crosDeviceType value:  " + crosDeviceType.ToString(), nameof(crosDeviceType));
            }
        }

        /// <summary>
        /// The inverse of ToPiccoloEnumString: for example, Receiver maps to WiCrosRx and back. A
        /// null or unknown string falls to the default case and throws ArgumentException.
        /// </summary>
        public static CrosDeviceType FromPiccoloEnumString(this string piccoloEnumString)
        {
            switch (piccoloEnumString)
            {
                case piccoloCrosHearingAid:
                    return CrosDeviceType.HearingAidOnly;
                case piccoloCrosReceiver:
                    return CrosDeviceType.Receiver;
                case piccoloCrosTransmitter:
                    return CrosDeviceType.Transmitter;
                default:
                    throw new ArgumentException("Unknown CrosDeviceType enum string from Piccolo:  " + piccoloEnumString, nameof(piccoloEnumString));
            }
        }
    }
}
