/*
 * Refreshes a change-tracking buffer from the device for a set of parameters, then copies the
 * freshly read bytes into each buffer that mirrors them. Parameter keys are turned into address
 * ranges through the definition storage, and the buffer reads those ranges. Each range it reports
 * as read is matched against the mirror pairs for this buffer's bank to work out where the same
 * bytes live in the target bank. New buffers get a reader, writer and copier bound to one bank,
 * built from the protocol's components and the shared logger.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.BufferChangeTracking;
using PRINOZO.FCP.Parameters.BufferIO;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferManagement
{
    public class RangeReadingBufferManager : ChangeTrackingBufferManager
    {
        public RangeReadingBufferManager(IParameterDefinitionStorage parameterDefinitionStorage, IProtocol protocol, ICategorizedLogger logger)
            : base(parameterDefinitionStorage, protocol, logger) { }

        protected override async Task UpdateFromDeviceAsync(IChangeTrackingBuffer buffer, System.Collections.Generic.IEnumerable<ParameterKey> parameters, bool forceRead = false, bool verify = true)
        {
            buffer.ThrowIfNull("buffer");
            parameters.ThrowIfNull("parameters");

            var memoryBankNameFromBuffer = GetMemoryBankNameFromBuffer(buffer);

            var readAddressCollection = new AddressRangeCollection();

            // Ranges from every parameter are gathered into one collection so the buffer gets a
            // single read request; an unknown key aborts the whole call before anything is read.
            foreach (var parameterKey in parameters)
            {
                var parameterDefinition = ParameterDefinitionStorage.DefinitionFor(parameterKey);

                if (parameterDefinition == null)
                {
                    throw new System.ArgumentException("Invalid parameter key specified: {0}".FormatInvariant(parameterKey), "parameters");
                }

                var ranges = parameterDefinition.GetAddressRanges();

                readAddressCollection.AddRanges(ranges);
            }

            // Each collected range is invalidated in the buffer before the read; without
            // forceRead, the buffer's cached state is left as it is.
            if (forceRead)
            {
                foreach (var range in readAddressCollection)
                {
                    buffer.InvalidateCachedMemory(range);
                }
            }

            // The returned segments, not the requested ranges, drive the mirroring below, so only
            // what the buffer reports as updated is propagated.
            var updatedFromDevice = await buffer.UpdateFromDeviceAsync(readAddressCollection, verify).ConfigureAwait(false);

            /* Any of the source range, if present in any buffer marked as a mirror source should
             * have their corresponding target mirrored range contents updated. */

            var mirroredBufferCopyRanges = ParameterDefinitionStorage.MirroredBuffers
                .Select(m => m.AsSourceDestinationPair(memoryBankNameFromBuffer))
                .Where(p => p != null)
                .ToList();

            foreach (var sourceReadRange in updatedFromDevice.ToAddressRangeCollection())
            {
                var updatedRanges = mirroredBufferCopyRanges.Select(p =>
                   {
                       // Worked example: a mirror source at byte 40 with 16 bytes and a target at
                       // byte 200, read range at 48 with 32 bytes, overlap at 48 with 8 bytes,
                       // relative offset 8, target range at 208 with 8 bytes.
                       var intersection = sourceReadRange.IntersectWith(p.Item1.Range);

                       // A read range that misses this pair's source range yields null, which the
                       // Where below drops.
                       if (intersection == null)
                           return null;

                       /* This is the "relative" starting index of the intersection area within source.
                        * For instance, if source is at byte index 100, and the read range starts at
                        * byte index 105, then the intersection's starting index is 5. */
                       var intersectionRelativeToSourceStart = intersection.ByteIndex - p.Item1.Range.ByteIndex;

                       /* The intersection should also update the target range starting at byte index
                        * 5 in its own address space. */
                       var newTargetIntersection = new AddressRange(p.Item2.Range.ByteIndex + intersectionRelativeToSourceStart, intersection.ByteCount);
                       var newCopyRangeSource = new MemoryAddressRange(p.Item1.MemoryBank, intersection);
                       var newCopyRangeTarget = new MemoryAddressRange(p.Item2.MemoryBank, newTargetIntersection);
                       return System.Tuple.Create(newCopyRangeSource, newCopyRangeTarget);
                   })
                   .Where(p => p != null);

                // ToList evaluates the lazy projection once before any target buffer is touched;
                // each target bank's buffer is found by name through GetBuffer.
                foreach (var updatedRangeSourceTarget in updatedRanges.ToList())
                {
                    var sourceRange = updatedRangeSourceTarget.Item1.Range;
                    var targetMemoryBankName = updatedRangeSourceTarget.Item2.MemoryBank;
                    var targetRange = updatedRangeSourceTarget.Item2.Range;

                    GetBuffer(targetMemoryBankName).UpdateFromMirroredRange(buffer, sourceRange, targetRange);
                }
            }
        }

        /// <summary>
        /// Reader, writer and copier are all bound to the same named bank; transient ranges are
        /// looked up by bank name, and bytesPerWord and byteOffset pass through unchanged.
        /// </summary>
        protected override IChangeTrackingBuffer DoInitializeBuffer(string memoryBankName, int memoryBankSizeInBytes, int bytesPerWord, int byteOffset = 0)
        {
            var memory = MemoryIdentifier.ByName(memoryBankName);

            var buffer = new ChangeTrackingBuffer(
                memoryBankSizeInBytes,
                new MemoryRangeReader(memory, Protocol.GetComponent<IReadStrategy>()),
                new MemoryDataWriter(memory, Protocol.GetComponent<ISupportedWriteStrategiesCollection>(), Logger),
                new MemoryRangeCopier(memory, Protocol.GetComponent<Protocols.SSI.Wired.Commands.ICopyMemoryCommand>(), Protocol.GetComponent<IMemoryBankPropertyProvider>(), Logger),
                ParameterDefinitionStorage.TransientAddressRanges[memoryBankName],
                bytesPerWord,
                byteOffset
                );

            return buffer;
        }
    }
}
