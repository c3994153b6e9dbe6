/*
 * Defines a fixed set of named memory-bank identifiers: two groups of lazily created static
 * instances, one per bank, plus collections that group them and lookups over them. The constructor
 * is private and equality is not overridden, so identity is by reference, and the collection
 * builders, ByName and IsVolatile all compare instances rather than names. The volatile
 * collections are derived from each group's full list by removing its non-volatile members, and
 * IsVolatile checks membership in either one. Some names appear in both groups as separate
 * instances, so equal names do not mean equal identifiers.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;
using PRINOZO.Common.Extensions.System;
#endregion

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Human-friendly identifier used to reference a unique persistent memory bank on a software-structure-interface-compliant device.
    /// </summary>
    public sealed class MemoryIdentifier
    {
        /// <summary>
        /// ByName and IsPreBuiltSsiIdentifierName match this text case-insensitively. Four names
        /// are shared by an SSI instance and a Piccolo instance: BLE_NVM, BLE_RAM, BLE_NVR and
        /// NFMI_EEPROM.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Private, so the only instances are the ones created by the static getters in this class.
        /// The name is stored as given, without checks.
        /// </summary>
        private MemoryIdentifier(string name) => Name = name;

        public override string ToString() => Name;

        #region SSI Memory Banks

        /// <summary>
        /// Each backing field is passed by reference to ThreadSafe.LazyInit, together with a
        /// factory that builds its instance on first access of the matching property.
        /// </summary>
        private static MemoryIdentifier _xram;
        private static MemoryIdentifier _yram;
        private static MemoryIdentifier _pram;
        private static MemoryIdentifier _eram;
        private static MemoryIdentifier _eeprom;
        private static MemoryIdentifier _bluetoothEeprom;
        private static MemoryIdentifier _bluetoothRam;
        private static MemoryIdentifier _bluetoothLowEnergyNvm;
        private static MemoryIdentifier _bluetoothLowEnergyRam;
        private static MemoryIdentifier _bluetoothLowEnergyNvr;
        private static MemoryIdentifier _nfmiEeprom;
        private static MemoryIdentifier _dspCm3Ram;
        private static MemoryIdentifier _m2Memory;
        private static MemoryIdentifier _radioGroup;
        private static MemoryIdentifier _surfRegisters;

        /// <summary>
        /// Cached group collections, each built from the bank properties on its first read. Reading
        /// a collection therefore also creates every bank it lists.
        /// </summary>
        private static IReadOnlyCollection<MemoryIdentifier> _allSsi;
        private static IReadOnlyCollection<MemoryIdentifier> _allSsiNonVolatile;
        private static IReadOnlyCollection<MemoryIdentifier> _allSsiVolatile;

        public static MemoryIdentifier Xram => ThreadSafe.LazyInit(ref _xram, () => new MemoryIdentifier("XRAM"));

        public static MemoryIdentifier Yram => ThreadSafe.LazyInit(ref _yram, () => new MemoryIdentifier("YRAM"));

        public static MemoryIdentifier Pram => ThreadSafe.LazyInit(ref _pram, () => new MemoryIdentifier("PRAM"));

        public static MemoryIdentifier Eram => ThreadSafe.LazyInit(ref _eram, () => new MemoryIdentifier("ERAM"));

        public static MemoryIdentifier Eeprom => ThreadSafe.LazyInit(ref _eeprom, () => new MemoryIdentifier("EEPROM"));

        public static MemoryIdentifier BluetoothEeprom => ThreadSafe.LazyInit(ref _bluetoothEeprom, () => new MemoryIdentifier("Bluetooth_EEPROM"));

        public static MemoryIdentifier BluetoothRam => ThreadSafe.LazyInit(ref _bluetoothRam, () => new MemoryIdentifier("Bluetooth_RAM"));

        /// <summary>
        /// Shares the name BLE_NVM with the Piccolo BleRadioNonVolatile, but the two are different
        /// objects, so Contains, Except and Union treat them as distinct.
        /// </summary>
        public static MemoryIdentifier BluetoothLowEnergyNvm => ThreadSafe.LazyInit(ref _bluetoothLowEnergyNvm, () => new MemoryIdentifier("BLE_NVM"));

        public static MemoryIdentifier BluetoothLowEnergyRam => ThreadSafe.LazyInit(ref _bluetoothLowEnergyRam, () => new MemoryIdentifier("BLE_RAM"));

        public static MemoryIdentifier BluetoothLowEnergyNvr => ThreadSafe.LazyInit(ref _bluetoothLowEnergyNvr, () => new MemoryIdentifier("BLE_NVR"));

        public static MemoryIdentifier NfmiEeprom => ThreadSafe.LazyInit(ref _nfmiEeprom, () => new MemoryIdentifier("NFMI_EEPROM"));

        public static MemoryIdentifier DspCm3Ram => ThreadSafe.LazyInit(ref _dspCm3Ram, () => new MemoryIdentifier("DSP_CM3_RAM"));

        public static MemoryIdentifier M2Memory => ThreadSafe.LazyInit(ref _m2Memory, () => new MemoryIdentifier("M2_Memory"));

        public static MemoryIdentifier RadioGroup => ThreadSafe.LazyInit(ref _radioGroup, () => new MemoryIdentifier("Radio_Group"));

        public static MemoryIdentifier SurfRegisters => ThreadSafe.LazyInit(ref _surfRegisters, () => new MemoryIdentifier("SURF_Registers"));

        /// <summary>
        /// This order is the search order for ByName. ERAM is in this list, so ByName can find it
        /// and IsVolatile is true for it.
        /// </summary>
        public static IReadOnlyCollection<MemoryIdentifier> AllSsi => ThreadSafe.LazyInit(ref _allSsi, () => new[] {
            Xram,
            Yram,
            Pram,
            Eram,
            Eeprom,
            BluetoothEeprom,
            BluetoothRam,
            DspCm3Ram,
            M2Memory,
            RadioGroup,
            SurfRegisters,
            NfmiEeprom,
            BluetoothLowEnergyNvm,
            BluetoothLowEnergyRam,
            BluetoothLowEnergyNvr
        });

        /// <summary>
        /// AllSsiVolatile subtracts exactly this list, so a bank added to AllSsi but not here is
        /// reported as volatile by IsVolatile.
        /// </summary>
        public static IReadOnlyCollection<MemoryIdentifier> AllSsiNonVolatile => ThreadSafe.LazyInit(ref _allSsiNonVolatile, () => new[] {
            Eeprom,
            BluetoothEeprom,
            BluetoothLowEnergyNvm,
            BluetoothLowEnergyNvr,
            NfmiEeprom
        });

        /// <summary>
        /// Except compares by reference, so it removes exactly the five instances listed above and
        /// keeps the other ten.
        /// </summary>
        public static IReadOnlyCollection<MemoryIdentifier> AllSsiVolatile => ThreadSafe.LazyInit(ref _allSsiVolatile, () => AllSsi.Except(AllSsiNonVolatile).ToList());

        #endregion

        #region Piccolo Memory Banks

        /// <summary>
        /// Some field names differ from their property names: _eMemory backs EzairoPMemory,
        /// _xMemory backs EzairoXMemory, _yMemory backs EzairoYMemory and _cm3 backs EzairoCm3.
        /// </summary>
        private static MemoryIdentifier _eMemory;
        private static MemoryIdentifier _xMemory;
        private static MemoryIdentifier _yMemory;
        private static MemoryIdentifier _cm3;
        private static MemoryIdentifier _ezairoFlash;
        private static MemoryIdentifier _ezairoEeprom;
        private static MemoryIdentifier _bleRadioNonVolatile;
        private static MemoryIdentifier _bleRadioRam;
        private static MemoryIdentifier _bleRadioNonVolatileRecord;
        private static MemoryIdentifier _nfmiRadioNonVolatile;
        private static MemoryIdentifier _receiverNonVolatile;

        private static IReadOnlyCollection<MemoryIdentifier> _allPiccoloVolatile;
        private static IReadOnlyCollection<MemoryIdentifier> _allPiccolo;
        private static IReadOnlyCollection<MemoryIdentifier> _all;


        public static MemoryIdentifier EzairoPMemory => ThreadSafe.LazyInit(ref _eMemory, () => new MemoryIdentifier("PMEM"));

        public static MemoryIdentifier EzairoXMemory => ThreadSafe.LazyInit(ref _xMemory, () => new MemoryIdentifier("XMEM"));

        public static MemoryIdentifier EzairoYMemory => ThreadSafe.LazyInit(ref _yMemory, () => new MemoryIdentifier("YMEM"));

        public static MemoryIdentifier EzairoCm3 => ThreadSafe.LazyInit(ref _cm3, () => new MemoryIdentifier("CM3"));

        public static MemoryIdentifier EzairoFlash => ThreadSafe.LazyInit(ref _ezairoFlash, () => new MemoryIdentifier("EzairoFlash"));

        public static MemoryIdentifier EzairoEeprom => ThreadSafe.LazyInit(ref _ezairoEeprom, () => new MemoryIdentifier("NVM"));

        /// <summary>
        /// Same name as the SSI BluetoothLowEnergyNvm, but a different instance; ByName("BLE_NVM")
        /// returns the SSI one, never this one.
        /// </summary>
        public static MemoryIdentifier BleRadioNonVolatile => ThreadSafe.LazyInit(ref _bleRadioNonVolatile, () => new MemoryIdentifier("BLE_NVM"));

        public static MemoryIdentifier BleRadioRam => ThreadSafe.LazyInit(ref _bleRadioRam, () => new MemoryIdentifier("BLE_RAM"));

        public static MemoryIdentifier BleRadioNonVolatileRecord => ThreadSafe.LazyInit(ref _bleRadioNonVolatileRecord, () => new MemoryIdentifier("BLE_NVR"));

        public static MemoryIdentifier NfmiRadioNonVolatile => ThreadSafe.LazyInit(ref _nfmiRadioNonVolatile, () => new MemoryIdentifier("NFMI_EEPROM"));

        public static MemoryIdentifier ReceiverNonVolatile => ThreadSafe.LazyInit(ref _receiverNonVolatile, () => new MemoryIdentifier("RicNvm"));

        /// <summary>
        /// Reads AllPiccolo, which forces it to be built, and removes five non-volatile banks by
        /// reference. That leaves six: PMEM, XMEM, YMEM, CM3, EzairoFlash and the Piccolo BLE_RAM.
        /// Unlike the SSI side, the excluded list is written inline rather than exposed as its own
        /// property.
        /// </summary>
        public static IReadOnlyCollection<MemoryIdentifier> AllPiccoloVolatile => ThreadSafe.LazyInit(ref _allPiccoloVolatile, () => AllPiccolo.Except(
            new[]
            {
                EzairoEeprom,
                BleRadioNonVolatile,
                BleRadioNonVolatileRecord,
                NfmiRadioNonVolatile,
                ReceiverNonVolatile
            }).ToList());

        public static IReadOnlyCollection<MemoryIdentifier> AllPiccolo => ThreadSafe.LazyInit(ref _allPiccolo, () => new[] {
            EzairoPMemory,
            EzairoXMemory,
            EzairoYMemory,
            EzairoCm3,
            EzairoFlash,
            EzairoEeprom,
            BleRadioNonVolatile,
            BleRadioRam,
            BleRadioNonVolatileRecord,
            NfmiRadioNonVolatile,
            ReceiverNonVolatile
        });

        #endregion

        /// <summary>
        /// Union keeps AllPiccolo's order first, then appends AllSsi, dropping only reference
        /// duplicates. No instance is in both groups, so the result holds all 26 identifiers,
        /// including the four pairs that share a name.
        /// </summary>
        public static IReadOnlyCollection<MemoryIdentifier> All => ThreadSafe.LazyInit(ref _all, () => AllPiccolo.Union(AllSsi).ToList());

        public static MemoryIdentifier ByName(string name)
        {
            // Searches only AllSsi, in its listed order, so a Piccolo-only name such as PMEM or
            // RicNvm fails, and a shared name yields the SSI instance. For example, ByName("xram")
            // returns Xram. A null name matches nothing, because string.Equals returns false for a
            // null argument, so it throws.
            var memory = AllSsi.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (memory == null)
                throw new ArgumentException(FormattableString.Invariant($"No memory bank exists with the specified name.  Name: \"{name}\"."), nameof(name));

            return memory;
        }

        /// <summary>
        /// Same case-insensitive search over AllSsi as ByName, but a miss returns false instead of
        /// throwing. This makes it usable as a guard before calling ByName.
        /// </summary>
        public static bool IsPreBuiltSsiIdentifierName(string name) => AllSsi.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) != null;

        /// <summary>
        /// True for the ten SSI volatile banks and the six Piccolo volatile ones, and false for
        /// everything else, such as Eeprom. Each pair of same-named SSI and Piccolo instances falls
        /// on the same side, so both members of a pair give the same answer.
        /// </summary>
        public bool IsVolatile => AllSsiVolatile.Contains(this) || AllPiccoloVolatile.Contains(this);
    }
}
