/*
 * Wraps another copy command so that no single copy crosses the Eeprom boundary at
 * 2^(addressSizeInBits − 1). It validates the arguments, then breaks the source/target span into
 * ranges that each lie on one side of the boundary. Each range is passed to the wrapped command in
 * ascending order. Support for a bank pair is decided here from a fixed exclusion list, and
 * availability depends on the CopyMemory capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class EepromBoundaryAwareCopyMemoryCommand : ICopyMemoryCommand, ICapabilityDependentCommand
    {
        [SubMembersNeedDependencies]
        private readonly ICopyMemoryCommand _wrappedCommand;
        /// <summary>
        /// Sets the boundary as 1 &lt;&lt; (bits − 1): 17 gives 0x10000.
        /// </summary>
        private readonly int _addressSizeInBits;

        public EepromBoundaryAwareCopyMemoryCommand(ICopyMemoryCommand wrappedCommand, int addressSizeInBits)
        {
            if (wrappedCommand == null)
            {
                throw new ArgumentNullException("wrappedCommand", "Value cannot be null");
            }
            if (addressSizeInBits < 1)
            {
                throw new ArgumentOutOfRangeException("addressSizeInBits", addressSizeInBits, "Value cannot be less than one");
            }

            _wrappedCommand = wrappedCommand;
            _addressSizeInBits = addressSizeInBits;
        }

        /// <summary>
        /// Null banks, negative addresses and a length below one are rejected before any splitting.
        /// </summary>
        public void CopyMemory(MemoryIdentifier sourceMemory, int sourceWordAddress, MemoryIdentifier targetMemory, int targetWordAddress, int lengthInBytes)
        {
            if (sourceMemory == null)
            {
                throw new ArgumentNullException("sourceMemory", "Value cannot be null");
            }
            if (sourceWordAddress < 0)
            {
                throw new ArgumentOutOfRangeException("sourceWordAddress", sourceWordAddress, "Value cannot be less than zero");
            }
            if (targetMemory == null)
            {
                throw new ArgumentNullException("targetMemory", "Value cannot be null");
            }
            if (targetWordAddress < 0)
            {
                throw new ArgumentOutOfRangeException("targetWordAddress", targetWordAddress, "Value cannot be less than zero");
            }
            if (lengthInBytes < 1)
            {
                throw new ArgumentOutOfRangeException("lengthInBytes", lengthInBytes, "Value cannot be less than one");
            }

            // Ranges are copied one after another, so if one throws, the earlier ones are already
            // on the device.
            var ranges = BreakMemoryRanges(sourceMemory, sourceWordAddress, targetMemory, targetWordAddress, lengthInBytes);
            foreach (var range in ranges)
            {
                this._wrappedCommand.CopyMemory(sourceMemory, range.Item1, targetMemory, range.Item2, range.Item3);
            }
        }

        /// <summary>
        /// Returns (source, target, length) tuples. The source side is tested first, and the target
        /// side only if the source does not cross. Example with boundary 0x10000, source Eeprom at
        /// 0xFFF0 and length 0x20: rangeLength is 0x10, giving (0xFFF0, t, 0x10) and (0x10000, t +
        /// 0x10, 0x10).
        /// </summary>
        private IEnumerable<Tuple<int, int, int>> BreakMemoryRanges(MemoryIdentifier sourceMemory, int sourceAddress, MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            var ranges = new List<Tuple<int, int, int>>();
            var rangeLength = length;
            int boundary = 1 << (this._addressSizeInBits - 1);

            if (sourceMemory.Equals(MemoryIdentifier.Eeprom) && (sourceAddress < boundary) && ((sourceAddress + length) > boundary))
            {
                rangeLength = boundary - sourceAddress;
            }
            else if (targetMemory.Equals(MemoryIdentifier.Eeprom) && (targetAddress < boundary) && ((targetAddress + length) > boundary))
            {
                rangeLength = boundary - targetAddress;
            }

            if (rangeLength != length)
            {
                ranges.Add(Tuple.Create(sourceAddress, targetAddress, rangeLength));
                ranges.Add(Tuple.Create(sourceAddress + rangeLength, targetAddress + rangeLength, length - rangeLength));

                // if Eeprom - Eeprom then these are the only two memories that have the possibility of breaking memory range twice
                // this is because either one has the possibility of crossing the 2^(_addressSizeInBits - 1) boundary.
                if (sourceMemory.Equals(MemoryIdentifier.Eeprom) && targetMemory.Equals(MemoryIdentifier.Eeprom))
                {
                    // Each half is split again, and its source side now ends at or starts from the
                    // boundary, so it can split only on the target side. The recursion therefore
                    // stops after one more level and yields at most three ranges.
                    ranges = ranges.SelectMany(r => BreakMemoryRanges(sourceMemory, r.Item1, targetMemory, r.Item2, r.Item3)).ToList();
                }
            }
            else
            {
                // Neither side crosses, so the whole copy stays one range.
                ranges.Add(Tuple.Create(sourceAddress, targetAddress, length));
            }

            return ranges;
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.CopyMemory);
        }

        /// <summary>
        /// Returns false if either bank is one of the five listed banks and true for any other
        /// pair; the wrapped command is not consulted.
        /// </summary>
        public bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
        {
            if (new[]
                    {
                        MemoryIdentifier.NfmiEeprom, MemoryIdentifier.BluetoothLowEnergyNvm,
                        MemoryIdentifier.BluetoothLowEnergyRam, MemoryIdentifier.BluetoothLowEnergyNvr,
                        MemoryIdentifier.DspCm3Ram
                    }.Any(m => new[]{sourceMemoryBank, targetMemoryBank}.Contains(m)))
            {
                return false;
            }

            return true;
        }
    }
}
