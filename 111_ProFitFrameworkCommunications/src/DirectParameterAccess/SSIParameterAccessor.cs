/*
 * Legacy counterpart of the Piccolo accessor, reading string-named MDA_ identifiers from the same
 * kind of value table. Its values differ in type and meaning: the aid state is a uint, the side is
 * a boolean flag, firmware update activity is a numeric status, SCIF is never allowed, and the
 * unique ID is derived from the table rather than from the serial number. As in the Piccolo
 * accessor, only IsDemoUnit tolerates a missing key.
 */
#nullable enable

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ParameterIdentifier = PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier;

namespace ProFit.Framework.Communications.DirectParameterAccess
{
    public class SSIParameterAccessor : IParameterAccessor
    {
        private readonly DigitalInstrumentValues _firmwareControlMdaValues;

        /// <summary>
        /// Unboxing requires the exact stored type, so this casts to uint where the Piccolo
        /// accessor casts to int; only a value of 8 counts as final programmed.
        /// </summary>
        public bool AidIsFinalProgrammed => (uint) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_AidState"] == 8;

        /// <summary>
        /// True maps to Right and false to Left; unlike the Piccolo accessor there is no fallback
        /// parse.
        /// </summary>
        public Side HearingAidSide => (bool) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_IsRightSideAid"]
            ? Side.Right
            : Side.Left;

        /// <summary>
        /// Any non-zero status, e.g. 3, counts as an update in progress; only 0 means none.
        /// </summary>
        public bool FirmwareUpdateInProgress => (uint) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_FirmwareUpdateStatus"] != 0;

        public int HearingAidLockCode => (int) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_HearingAidLockCode"];

        public bool IsBrandedBySuite => (bool) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_IsBrandedBySuite"];

        public bool IsDemoUnit
        {
            get
            {
                // A fresh identifier is built on every get, and a missing key yields false rather
                // than an indexer lookup.
                var isDemoUnitParameter = new ParameterIdentifier("MDA_IsDemoUnit");
                return _firmwareControlMdaValues.ContainsKey(isDemoUnitParameter) &&
                       (bool) _firmwareControlMdaValues[isDemoUnitParameter];
            }
        }

        /// <summary>
        /// Constant false; no value is read for SCIF on these devices.
        /// </summary>
        public bool IsScifAllowed => false;

        public bool IsResetSettingsInProgress => (bool) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_IsResetSettingsInProgress"];

        public string SerialNumber => (string) _firmwareControlMdaValues[(ParameterIdentifier) "MDA_SerialNumber"];
        
        /// <summary>
        /// Computed by an extension over the whole value table, not taken from SerialNumber.
        /// </summary>
        public string UniqueDeviceId => _firmwareControlMdaValues.GetUniqueDeviceId();
        /// <summary>
        /// The fitting formula is read with the pre-read list below.
        /// </summary>
        public FittingFormulaName FittingFormula => FittingFormulaName.FromId(Convert.ToInt32(_firmwareControlMdaValues[(ParameterIdentifier) "MDA_FittingFormula"]));

        /// <summary>
        /// The factory reads only names from this list that the device also offers, so every
        /// identifier indexed above must appear here.
        /// </summary>
        public static readonly ParameterIdentifier[] PreVirtualHearingAidParameters = 
        {
            new ParameterIdentifier("MDA_AidState"),
            new ParameterIdentifier("MDA_IsDemoUnit"),
            new ParameterIdentifier("MDA_SerialNumber"),
            new ParameterIdentifier("MDA_IsRightSideAid"),
            new ParameterIdentifier("MDA_HearingAidLockCode"),
            new ParameterIdentifier("MDA_FirmwareUpdateStatus"),
            new ParameterIdentifier("MDA_IsResetSettingsInProgress"),
            new ParameterIdentifier("MDA_IsBrandedBySuite"),
            new ParameterIdentifier("MDA_HybridIdPartA"),
            new ParameterIdentifier("MDA_HybridIdPartB"),
            new ParameterIdentifier("MDA_HybridIdPartC"),
            new ParameterIdentifier("MDA_FittingFormula")
        };

        public SSIParameterAccessor(DigitalInstrumentValues firmwareControlMdaValues)
        {
            // The table is required at construction, so properties can index it without a null
            // test.
            _firmwareControlMdaValues = firmwareControlMdaValues.ThrowIfNull(nameof(firmwareControlMdaValues));
        }
    }
}
