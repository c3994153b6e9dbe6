/*
 * Builds a command that asks which memory spaces the device supports, and maps the returned IDs to
 * MemoryIdentifier objects. The dictionary given to the constructor decides which IDs can be
 * resolved. The usual order is to send the command from CreateCommand, then pass its resulting set
 * to GetSupportedMemories.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetMemoryTargetsV1 instead.")]
    public class SystemGetMemoryTargetsCommandFactory : DeviceSubCommandFactory, ISystemGetMemoryTargetsCommandFactory
    {
        /// <summary>
        /// Maps numeric memory space IDs to their identifiers; it is required, and the constructor
        /// rejects null.
        /// </summary>
        private readonly Dictionary<int, MemoryIdentifier> _memorySpacesDictionary;

        public override byte CommandCode { get; } = 0x14;
        public override int CapabilityBitIndex { get; } = 0x14;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        /// <summary>
        /// Passes null to the base constructor.
        /// </summary>
        public SystemGetMemoryTargetsCommandFactory(Dictionary<int, MemoryIdentifier> memorySpacesDictionary)
            : base(null)
        {
            _memorySpacesDictionary = memorySpacesDictionary.ThrowIfNull(nameof(memorySpacesDictionary));
        }
        
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, GetSubCommandBytes(), true);
        }

        /// <summary>
        /// Each ID must be in the dictionary, and the first unknown ID throws without returning a
        /// partial list. The list follows the set's own enumeration order, and an empty set gives
        /// an empty list.
        /// </summary>
        public IList<MemoryIdentifier> GetSupportedMemories(ISet<int> supportedMemorySpaceIds)
        {
            var supportedMemories = new List<MemoryIdentifier>();

            foreach (var id in supportedMemorySpaceIds)
            {
                if (!_memorySpacesDictionary.ContainsKey(id))
                {
                    throw new InvalidOperationException($"Memory space with Id {id} not found. Check if the protocol supports this memory space.");
                }

                supportedMemories.Add(_memorySpacesDictionary[id]);
            }

            return supportedMemories;
        }
    }
}
