/*
 * Read-only view over a table of instrument values for non-legacy devices, keyed by Mda
 * identifiers plus two named FittingConfiguration and DeviceManufacturing identifiers. Every
 * property looks up and casts its value on each access; nothing is cached. Only IsDemoUnit and
 * IsScifAllowed check for the key and default to false; the other properties assume their key was
 * read.
 */
#nullable enable

using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Parameters;
using Mda = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda;

namespace ProFit.Framework.Communications.DirectParameterAccess
{
    public class PiccoloParameterAccessor : IParameterAccessor
    {
        /// <summary>
        /// Static initializers run in textual order, so these two must stay above
        /// PreVirtualHearingAidParameters; moving them below would put nulls into that array.
        /// </summary>
        private static ParameterIdentifier _sideParameterIdentifier = new ParameterIdentifier("FittingConfiguration", "Side");
        private static ParameterIdentifier _serialNumberParameter = new ParameterIdentifier("DeviceManufacturing", "SerialNumber");
        private readonly DigitalInstrumentValues _firmwareControlMdaValues;


        /// <summary>
        /// Only a stored value of exactly 8 counts as final programmed; the cast unboxes, so the
        /// stored value must be an int.
        /// </summary>
        public bool AidIsFinalProgrammed => (int) _firmwareControlMdaValues[Mda.ManufacturingState] == 8;

        /// <summary>
        /// The stored value's string form is parsed into Side, e.g. "Left" gives Side.Left; any
        /// text that does not parse falls back to Side.Right.
        /// </summary>
        public Side HearingAidSide => Enum.TryParse(_firmwareControlMdaValues[_sideParameterIdentifier].ToString(), out Side side) ? side : Side.Right;

        public bool FirmwareUpdateInProgress => (bool) _firmwareControlMdaValues[Mda.IsFirmwareUpdateInProgress];

        public int HearingAidLockCode => (int) _firmwareControlMdaValues[Mda.HearingAidLockCode];
        public bool IsBrandedBySuite => (bool) _firmwareControlMdaValues[Mda.IsBrandedBySuite];
        /// <summary>
        /// The key check matters because the factory reads only identifiers the device offers, so
        /// this value may be absent.
        /// </summary>
        public bool IsDemoUnit => _firmwareControlMdaValues.ContainsKey(Mda.IsDemoUnit) && (bool) _firmwareControlMdaValues[Mda.IsDemoUnit];
        public bool IsScifAllowed => _firmwareControlMdaValues.ContainsKey(Mda.IsScifAllowed) && (bool) _firmwareControlMdaValues[Mda.IsScifAllowed];
        public bool IsResetSettingsInProgress => (bool) _firmwareControlMdaValues[Mda.IsResetSettingsInProgress];

        public string SerialNumber => (string) _firmwareControlMdaValues[_serialNumberParameter];

        /// <summary>
        /// Here the unique ID is simply the serial number, unlike the legacy accessor.
        /// </summary>
        public string UniqueDeviceId => SerialNumber;
        
        /// <summary>
        /// The factory intersects this list with the device's available names, so any property that
        /// indexes the table directly needs its identifier listed here.
        /// </summary>
        public static readonly ParameterIdentifier[] PreVirtualHearingAidParameters =
        {
            Mda.ManufacturingState,
            Mda.IsDemoUnit,
            _serialNumberParameter,
            _sideParameterIdentifier,
            Mda.HearingAidLockCode,
            Mda.IsFirmwareUpdateInProgress,
            Mda.IsResetSettingsInProgress,
            Mda.IsBrandedBySuite,
            Mda.FittingProgress,
            Mda.PatientName,
            Mda.FitDepth,
            Mda.FittingFormula,
            Mda.IsScifAllowed,
            Mda.IsScifEnabled
            
        };

        public PiccoloParameterAccessor(DigitalInstrumentValues firmwareControlMdaValues)
        {
            // The table is required at construction, so every property can index it without a null
            // test.
            _firmwareControlMdaValues = firmwareControlMdaValues.ThrowIfNull(nameof(firmwareControlMdaValues));
        }
    }
}
