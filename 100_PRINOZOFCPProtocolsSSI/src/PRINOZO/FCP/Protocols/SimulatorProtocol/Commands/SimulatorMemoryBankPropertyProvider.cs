/*
 * Supplies memory properties for each memory identifier through MemoryBankProperties. The
 * parameterless constructor keeps the built-in table, and the second constructor replaces it with
 * a dictionary from the caller.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatorMemoryBankPropertyProvider : IMemoryBankPropertyProvider
    {
        /// <summary>
        /// Each entry is built from two numbers. Some identifiers share the same first number, such
        /// as DspCm3Ram and M2Memory with 5. NfmiEeprom is the only entry whose second number is 4;
        /// all the others use 1.
        /// </summary>
        private Dictionary<MemoryIdentifier, MemoryProperties> _properties = new Dictionary<MemoryIdentifier, MemoryProperties>
        {
            {MemoryIdentifier.Xram, new MemoryProperties(0, 1)},
            {MemoryIdentifier.Yram, new MemoryProperties(1, 1)},
            {MemoryIdentifier.Pram, new MemoryProperties(2, 1)},
            {MemoryIdentifier.Eeprom, new MemoryProperties(3, 1)},
            {MemoryIdentifier.DspCm3Ram, new MemoryProperties(5, 1)},
            {MemoryIdentifier.M2Memory, new MemoryProperties(5, 1)},
            {MemoryIdentifier.RadioGroup, new MemoryProperties(4, 1)},
            {MemoryIdentifier.SurfRegisters, new MemoryProperties(4, 1)},
            {MemoryIdentifier.BluetoothEeprom, new MemoryProperties(6, 1)},
            {MemoryIdentifier.BluetoothRam, new MemoryProperties(7, 1)},
            {MemoryIdentifier.BluetoothLowEnergyNvm, new MemoryProperties(6, 1)},
            {MemoryIdentifier.BluetoothLowEnergyRam, new MemoryProperties(7, 1)},
            {MemoryIdentifier.NfmiEeprom, new MemoryProperties(8, 4)},
            {MemoryIdentifier.BluetoothLowEnergyNvr, new MemoryProperties(9, 1)},
        };

        public SimulatorMemoryBankPropertyProvider() { }

        public SimulatorMemoryBankPropertyProvider(Dictionary<MemoryIdentifier, MemoryProperties> properties)
        {
            // The given dictionary is stored by reference, not copied, so later changes by the
            // caller show through MemoryBankProperties. A null argument is stored as well.
            _properties = properties;
        }

        /// <summary>
        /// Returns the live dictionary rather than a read-only view, so callers can add or change
        /// entries through it.
        /// </summary>
        public IDictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties => _properties;
    }
}
