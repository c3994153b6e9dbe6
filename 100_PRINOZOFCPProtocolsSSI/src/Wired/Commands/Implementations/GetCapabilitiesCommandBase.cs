using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents an SSI command to get capabilities.
    /// </summary>
    public abstract class GetCapabilitiesCommandBase : IGetCapabilitiesCommand
    {
        /// <summary>
        /// Keys are single-bit masks; a set bit with no key is ignored.
        /// </summary>
        private readonly Dictionary<ulong, Capability> _bitFlagToCapabilityDictionary;
        private readonly CachedCommand<HashSet<Capability>> _cachedCommand;

        /// <summary>
        /// The logger for this class and child classes.
        /// </summary>
        [NeedsDependency]
        protected readonly ICategorizedLogger Logger;
        
        /// <summary>
        /// <para>Creates a new instance of <see cref="GetCapabilitiesCommandBase"/>.</para>
        /// <para>
        /// If no dictionary is given, then the empty dictionary will be used.
        /// This will result in returning an empty hash set as a list of capabilities
        /// since there are no bit flags mapped to capabilities.
        /// </para>
        /// </summary>
        /// <param name="bitFlagToCapabilityDictionary">
        /// (Optional) The dictionary which contains bit flag to capability mappings.
        /// If no dictionary is given, then the empty dictionary will be used.
        /// </param>
        protected GetCapabilitiesCommandBase(Dictionary<ulong, Capability> bitFlagToCapabilityDictionary)
        {
            _bitFlagToCapabilityDictionary = bitFlagToCapabilityDictionary ?? new Dictionary<ulong, Capability>();
            // The device is queried lazily and the result is cached, so the device is read only on
            // the first call.
            _cachedCommand = new CachedCommand<HashSet<Capability>>(GetCapabilitiesFromAid);
        }
        
        /// <inheritdoc />
        public HashSet<Capability> GetCapabilities()
        {
            // The cached value is served; the argument false is what this class always passes to
            // the cache.
            return _cachedCommand.Command(false);
        }

        /// <summary>
        /// Gets the buffer that represents the capabilities from the DUT.
        /// </summary>
        /// <returns>The buffer that represents the capabilities of the DUT.</returns>
        protected abstract byte[] GetCapabilitiesBuffer();
        
        /// <summary>
        /// Gets the capabilities from the DUT.
        /// </summary>
        /// <returns>A <see cref="HashSet{T}"/> of <see cref="Capability"/> instances.</returns>
        protected virtual HashSet<Capability> GetCapabilitiesFromAid()
        {
            var capabilitiesBody = GetCapabilitiesBuffer();
            var capabilitiesBits = TranslateCapabilitiesBufferIntoUnsignedLong(capabilitiesBody);
            
            var capabilities = new HashSet<Capability>();

            // At most 64 bits are scanned, and no more than the buffer holds; a 2-byte buffer
            // checks bits 0 to 15 only.
            for (var bitCounter = 0; bitCounter < sizeof(ulong) * 8 && bitCounter < capabilitiesBody.Length * 8; bitCounter++)
            {
                var capabilityBitFlag = 1UL << bitCounter;
                if ((capabilitiesBits & capabilityBitFlag) != 0 && _bitFlagToCapabilityDictionary.ContainsKey(capabilityBitFlag))
                {
                    // Several bits may map to the same Capability; the set keeps only one copy.
                    capabilities.Add(_bitFlagToCapabilityDictionary[capabilityBitFlag]);
                }
            }

            // Logged only when the device is actually queried, not on cached calls.
            Logger.Info(string.Format(CultureInfo.InvariantCulture, "Get Capabilities -> {0}", string.Join(", ", capabilities.Select(cap => cap.Name))));
            return capabilities;
        }

        /// <summary>
        /// Changes the given buffer of capabilities into a ulong representatin of the byte array.
        /// </summary>
        /// <param name="capabilitiesBuffer">The buffer that represents the capabilities on the DUT.</param>
        /// <returns>The ulong that represents the given buffer.</returns>
        protected virtual ulong TranslateCapabilitiesBufferIntoUnsignedLong(byte[] capabilitiesBuffer)
        {
            ulong capabilitiesBits = 0;
            // Bytes past the eighth are ignored, because a ulong holds only 64 bits.
            for (var byteCounter = 0; byteCounter < sizeof(ulong) && byteCounter < capabilitiesBuffer.Length; byteCounter++)
            {
                // Byte 0 is least significant: {0x01, 0x02} gives 0x0201. Callers reverse
                // big-endian replies before passing them in.
                capabilitiesBits += (ulong)capabilitiesBuffer[byteCounter] << (byteCounter * 8);
            }

            return capabilitiesBits;
        }
    }
}
