/*
 * Keeps one change-tracking buffer per memory bank, creating each one the first time a bank is
 * used, and routes parameter reads, writes, commits and rollbacks through those buffers. Reads
 * group the requested keys by bank, let the derived class refresh each buffer from the device,
 * then decode values from the buffer. Writes encode values into buffer segments and stage them on
 * the bank's buffer; mirrored pairs go to the preferred non-volatile location and are copied,
 * shifted by the mirrored area's byte offset, into the volatile bank. Committing pushes volatile
 * banks first and records which mirrored areas they touched, then hands those areas to the
 * non-volatile buffers before committing them, and finally drains the queued Committed handlers.
 * Derived classes supply the device read and the construction of each buffer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Parameters.BufferChangeTracking;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Parameters.BufferManagement
{
    public abstract class ChangeTrackingBufferManager : IBufferManager, ICanGetParameterData
    {
        /// <summary>
        /// Internal, only for use by the DeviceSettings in FCP_Core until the protocols used there have been
        /// migrating to use the new buffer managers
        /// </summary>
        internal event EventHandler Committed
        {
            // Each subscription is queued, invoked once by the next CommitWritesAsync and then
            // dropped, so a handler must subscribe again for later commits; Rollback discards
            // queued handlers without calling them, and unsubscribing throws.
            add => _commitQueue.Enqueue(value);
            remove => throw new NotSupportedException();
        }

        protected ChangeTrackingBufferManager(IParameterDefinitionStorage parameterDefinitionStorage,
            IProtocol protocol, ICategorizedLogger logger)
        {
            Logger = logger.ThrowIfNull(nameof(logger));
            Protocol = protocol.ThrowIfNull(nameof(protocol));
            ParameterDefinitionStorage =
                parameterDefinitionStorage.ThrowIfNull(nameof(parameterDefinitionStorage));
            // The bank count is only a capacity hint; entries are added lazily by
            // InitializeBuffer.
            _buffers = new Dictionary<string, IChangeTrackingBuffer>(parameterDefinitionStorage.MemoryBankCount);

            // When the protocol offers a preset-changed notifier, a preset switch invalidates the
            // ranges listed in PresetChangeModifiedRanges; without one no such invalidation
            // happens.
            var presetChangedNotifier = Protocol.GetComponent<IPresetChangedNotifier>();
            if (presetChangedNotifier != null) presetChangedNotifier.PresetChanged += OnPresetChanged;
        }

        public void UpdateFromDevice(IEnumerable<ParameterKey> parameters, bool verify = true,
            bool forceRead = false)
        {
            // Blocks the caller until the async overload finishes.
            UpdateFromDeviceAsync(parameters, verify, forceRead).AwaitSynchronously();
        }

        public async Task UpdateFromDeviceAsync(IEnumerable<ParameterKey> parameters,
            bool verify = true, bool forceRead = false)
        {
            // The keys are materialized once because they are enumerated once for the bank names
            // and again per bank. Banks are refreshed one after another; e.g. keys A1, B1, A2 give
            // one call for bank A with A1 and A2, then one for bank B with B1.
            ICollection<ParameterKey> parametersAsCollection = parameters.AsCollection();
            foreach (string entry in parametersAsCollection.Select(p => p.MemoryBank).Distinct())
            {
                // The abstract overload takes forceRead before verify, so the arguments are passed
                // in that swapped order.
                await UpdateFromDeviceAsync(
                        GetBuffer(entry),
                        parametersAsCollection.Where(p => p.MemoryBank == entry),
                        forceRead, verify)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Derived classes bring device data for the given keys into the buffer; callers pass
        /// forceRead and verify positionally in this order.
        /// </summary>
        protected abstract Task UpdateFromDeviceAsync(IChangeTrackingBuffer buffer,
            IEnumerable<ParameterKey> parameters, bool forceRead = false, bool verify = true);

        public IDictionary<ParameterKey, object> GetParameterValues(string memoryBankName,
            IEnumerable<ParameterKey> parameterKeys, bool verify = true, bool forceRead = false)
        {
            return GetParameterValuesAsync(memoryBankName, parameterKeys, verify, forceRead).AwaitSynchronously();
        }

        public virtual async Task<IDictionary<ParameterKey, object>> GetParameterValuesAsync(string memoryBankName,
            IEnumerable<ParameterKey> parameterKeys, bool verify = true, bool forceRead = false)
        {
            // Both arguments are checked before any buffer is created.
            parameterKeys.ThrowIfNull(nameof(parameterKeys));
            memoryBankName.ThrowIfNull(nameof(memoryBankName));

            IChangeTrackingBuffer buffer = GetBuffer(memoryBankName);

            ICollection<ParameterKey> parameters = parameterKeys.AsCollection();
            // The buffer is refreshed first so the decoding below reads the data that refresh left
            // in it.
            await UpdateFromDeviceAsync(buffer, parameters, forceRead, verify).ConfigureAwait(false);
            
            return ParameterDefinitionStorage.DecodeParameters(buffer, parameters);
        }

        public virtual void WriteValues(
            IEnumerable<KeyValuePair<ParameterKey, object>> parameterValues)
        {
            // A null sequence throws, while an empty one stages nothing.
            if (parameterValues == null) throw new ArgumentNullException(nameof(parameterValues));

            foreach (KeyValuePair<ParameterKey, object> kvp in parameterValues)
                WriteParameterValueToBuffer(kvp.Key, kvp.Value, SetDataOnBuffer);
        }

        public virtual void WriteValues(
            IEnumerable<KeyValuePair<MirroredParameterPair, object>> parameterValues)
        {
            WriteMirroredParameterValuesToBuffers(parameterValues, SetDataOnBuffer);
        }

        public void OverrideDeviceValues(
            IEnumerable<KeyValuePair<MirroredParameterPair, object>> parameterValues)
        {
            // Same routing as the mirrored WriteValues, but every segment, including the volatile
            // copy, goes through ForceSetDeviceData instead of SetData.
            WriteMirroredParameterValuesToBuffers(parameterValues, ForceSetDeviceDataOnBuffer);
        }

        /// <summary>
        /// Lets the pending-write and device-override paths share the encoding and mirroring logic,
        /// differing only in which buffer method receives each segment.
        /// </summary>
        private delegate void UpdateBufferAction(IChangeTrackingBuffer targetBuffer, IBufferSegment segment);

        private static void SetDataOnBuffer(IChangeTrackingBuffer targetBuffer, IBufferSegment segment)
        {
            targetBuffer.SetData(segment);
        }

        private static void ForceSetDeviceDataOnBuffer(IChangeTrackingBuffer targetBuffer, IBufferSegment segment)
        {
            targetBuffer.ForceSetDeviceData(segment);
        }

        private void WriteMirroredParameterValuesToBuffers(
            IEnumerable<KeyValuePair<MirroredParameterPair, object>> parameterValues,
            UpdateBufferAction updateBufferAction)
        {
            foreach (KeyValuePair<MirroredParameterPair, object> kvp in
                parameterValues.ThrowIfNull(nameof(parameterValues)))
            {
                // The segments written here are reused for the volatile copy, so the value is
                // encoded only once.
                ParameterKey parameter = kvp.Key.PreferNonVolatile;
                IBufferSegment[] segments = WriteParameterValueToBuffer(parameter, kvp.Value, updateBufferAction);
                UpdateVolatileParameterIfMirrored(kvp.Key, segments, updateBufferAction);
            }
        }

        /// <summary>
        /// Encodes one value into one or more segments, applies each to the bank's buffer and
        /// returns them so the caller can mirror them elsewhere.
        /// </summary>
        private IBufferSegment[] WriteParameterValueToBuffer(ParameterKey parameter, object value,
            UpdateBufferAction updateBufferAction)
        {
            IChangeTrackingBuffer targetBuffer = GetBuffer(parameter.MemoryBank);
            IBufferSegment[] segments =
                ParameterDefinitionStorage.EncodeParameter(new KeyValuePair<ParameterKey, object>(parameter, value));
            foreach (IBufferSegment segment in segments)
                updateBufferAction(targetBuffer, segment);
            return segments;
        }

        private void UpdateVolatileParameterIfMirrored(MirroredParameterPair modifiedParameter,
            IBufferSegment[] parameterDataSegments, UpdateBufferAction updateBufferAction)
        {
            if (modifiedParameter.IsMirrored)
            {
                // With nothing encoded there is nothing to mirror, and the lookup below needs a
                // first segment.
                if (parameterDataSegments.Length == 0)
                    return;

                IChangeTrackingBuffer targetBuffer = GetBuffer(modifiedParameter.Volatile.MemoryBank);
                // The mirrored area is chosen by the first segment's location alone, and First
                // throws if no area's non-volatile range contains it. With an offset of 0x100, a
                // segment at 0x20 is written at 0x120 in the volatile bank.
                int volatileParameterDataOffset = ParameterDefinitionStorage.MirroredBuffers.First(x =>
                        x.NonVolatileRange.Range.Contains(parameterDataSegments[0].Location))
                    .ByteOffsetFromNonVolatileToVolatile;
                foreach (IBufferSegment segment in parameterDataSegments)
                {
                    var adjustedSegment = new BufferSegment(segment.Location.OffsetByBytes(volatileParameterDataOffset),
                        segment.Data, false);
                    updateBufferAction(targetBuffer, adjustedSegment);
                }
            }
        }

        public virtual void WriteBufferSegments(string memoryBankName, IEnumerable<IBufferSegment> segmentsToWrite)
        {
            // A null bank name throws, but null segments are silently ignored.
            if (memoryBankName == null) throw new ArgumentNullException(nameof(memoryBankName));
            if (segmentsToWrite == null) return;
            IChangeTrackingBuffer buffer = GetBuffer(memoryBankName);
            uint memoryBankAddress = ParameterDefinitionStorage.MemoryBankAddress(memoryBankName);
            // Banks at address zero are written unchanged. Otherwise, e.g. a bank at 0x4000
            // receives a segment at 0x4010 at 0x10 in its own buffer. An existing
            // BufferSegmentCollection is reused instead of being copied.
            if (memoryBankAddress != 0)
            {
                // Think of the memory banks with non-zero offsets as sub-regions within the context of a single
                // bank in their entirety. To write to that bank at the correct location, these sub-regions must
                // be aligned relative to their memory region (a sort of sub-bank). Doing so maintains both the
                // ability to use absolute (whole memory bank) addresses in these buffers, while also abstracting
                // them into their own 'memory bank' which can have some spurious writes performed on it without
                // affecting the containing memory bank.
                var bufferSegmentCollection =
                    segmentsToWrite as BufferSegmentCollection ?? new BufferSegmentCollection(segmentsToWrite);
                buffer.SetData(bufferSegmentCollection.OffsetByBytes(-(int) memoryBankAddress));
            }
            else
            {
                buffer.SetData(segmentsToWrite);
            }
        }

        /// <summary>
        /// Overwrites a whole array parameter in one step; the byte count must equal the
        /// definition's size, so partial writes are rejected.
        /// </summary>
        public virtual void WriteMemoryBlock(ParameterKey location, EndiannessAwareByteArray bytes)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));

            ParameterDefinition<EndiannessAwareByteArray> definition =
                ParameterDefinitionStorage.DefinitionFor<EndiannessAwareByteArray>(location);

            // The target byte order comes from the definition's MinValue.
            Endianness endianness = definition.MinValue.EffectiveEndianness;

            if (definition.ByteSize != bytes.Count)
                throw new InvalidOperationException(
                    FormattableString.Invariant($"WriteMemoryBlock only works with full ArrayParameterDefinitions. Parameter ({location}) size: {definition.ByteSize}  buffer size: {bytes.Count}"));

            IChangeTrackingBuffer buffer = GetBuffer(location.MemoryBank);

            // Bytes without an endianness are written as they are; otherwise they are converted to
            // the parameter's byte order before staging.
            if (bytes.EffectiveEndianness != Endianness.None)
                bytes = bytes.ConvertTo(endianness);

            buffer.SetBytes(bytes.ToArray(), definition.ByteOffset, 0, -1);
        }

        public void CommitWrites(bool verify = true)
        {
            CommitWritesAsync(verify).AwaitSynchronously();
        }

        public async Task CommitWritesAsync(bool verify = true)
        {
            // Every loaded buffer is committed, whether or not it has pending changes; banks that
            // were never loaded are skipped.
            List<MemoryIdentifier> changedMemoryBankNames = GetLoadedBufferNames().Select(MemoryIdentifier.ByName).ToList();
            List<MemoryIdentifier> volatileBanks = changedMemoryBankNames.Where(mem => mem.IsVolatile).ToList();
            List<MemoryIdentifier> nonVolatileBanks = changedMemoryBankNames.Where(mem => !mem.IsVolatile).ToList();
            var allMirroredAreasAndBuffers = new List<Tuple<MirroredBufferArea, IChangeTrackingBuffer>>();

            foreach (MemoryIdentifier volatileBank in volatileBanks)
            {
                IChangeTrackingBuffer buffer = GetBuffer(volatileBank.Name);
                // Pending ranges are captured before this buffer commits so the mirrored areas
                // touched by the commit can be found.
                AddressRangeCollection changedRanges = buffer.GetPendingRanges();
                if (changedRanges.Any())
                    allMirroredAreasAndBuffers.AddRange(
                        ParameterDefinitionStorage.MirroredBuffers
                            .Where(m => m.VolatileRange.MemoryBank == volatileBank.Name)
                            .Where(m => changedRanges.Combine().IntersectWith(m.VolatileRange.Range) != null)
                            .Select(m => Tuple.Create(m, buffer)));

                await buffer.CommitAsync(verify).ConfigureAwait(false);
            }

            // Non-volatile banks commit after all volatile ones, so the mirrored volatile data
            // handed to them has already been committed.
            foreach (MemoryIdentifier nonVolatileBank in nonVolatileBanks)
            {
                List<Tuple<MirroredBufferArea, IChangeTrackingBuffer>> mirroredRanges = allMirroredAreasAndBuffers
                    .Where(n => n.Item1.NonVolatileRange.MemoryBank == nonVolatileBank.Name)
                    .ToList();
                IChangeTrackingBuffer nonVolatileBuffer = GetBuffer(nonVolatileBank.Name);
                foreach (Tuple<MirroredBufferArea, IChangeTrackingBuffer> mirroredRangeAndBuffer in mirroredRanges)
                {
                    IChangeTrackingBuffer buffer = mirroredRangeAndBuffer.Item2;
                    MirroredBufferArea mirroredRange = mirroredRangeAndBuffer.Item1;
                    // Gives the non-volatile buffer the volatile bank, its buffer and both ranges;
                    // what gets copied is decided by the buffer.
                    nonVolatileBuffer.CommitRangeIfMirrored(
                        MemoryIdentifier.ByName(mirroredRange.VolatileRange.MemoryBank), buffer,
                        mirroredRange.VolatileRange.Range,
                        mirroredRange.NonVolatileRange.Range);
                }

                await nonVolatileBuffer.CommitAsync(verify).ConfigureAwait(false);
            }

            // Handlers run only after every bank committed; if a bank commit throws, they stay
            // queued. An exception from one handler is logged and the remaining handlers still
            // run.
            while (_commitQueue.TryDequeue(out EventHandler eventHandler))
            {
                try
                {
                    eventHandler(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unable to perform commit action", ex);
                }
            }
        }

        public virtual void Rollback()
        {
            // Each loaded buffer discards its staged changes; queued commit handlers are then
            // dropped without being called.
            foreach (string bufferName in GetLoadedBufferNames()) GetBuffer(bufferName).Rollback();

            EventHandler eventHandler;
            while (_commitQueue.TryDequeue(out eventHandler)) ; //Rollback is done clear all queued commit messages to prevent useless notifications
        }

        public void InvalidateCachedVolatileMemory()
        {
            // Only volatile banks lose their cached data; the list is materialized before the
            // buffers are touched.
            foreach (IChangeTrackingBuffer buffer in GetLoadedBufferNames().Select(MemoryIdentifier.ByName)
                .Where(mem => mem.IsVolatile).Select(mem => GetBuffer(mem.Name)).ToList()) buffer.InvalidateAllCachedMemory();
        }

        protected bool IsBufferLoaded(string memoryBankName)
        {
            return _buffers.ContainsKey(memoryBankName);
        }

        /// <summary>
        /// Reverse lookup by reference; returns null when no bank, or more than one bank, uses the
        /// given buffer.
        /// </summary>
        protected string GetMemoryBankNameFromBuffer(IChangeTrackingBuffer buffer)
        {
            var result = _buffers.Where(kvp => kvp.Value == buffer).ToList();
            if (result.Count != 1) return null;
            return result[0].Key;
        }

        /// <summary>
        /// Missing buffers are created on demand unless throwIfNotInitialized is set, in which case
        /// an unknown bank throws.
        /// </summary>
        protected IChangeTrackingBuffer GetBuffer(string memoryBankName, bool throwIfNotInitialized = false)
        {
            if (_buffers.ContainsKey(memoryBankName)) return _buffers[memoryBankName];
            if (throwIfNotInitialized)
                throw new InvalidOperationException(
                    "The buffer must be initialized before GetBuffer is called, or a protocol must be specified.");

            return InitializeBuffer(memoryBankName);
        }

        protected IChangeTrackingBuffer InitializeBuffer(string memoryBankName)
        {
            // Creating a second buffer for the same bank is an error; GetBuffer avoids it by
            // checking first.
            if (IsBufferLoaded(memoryBankName))
                throw new InvalidOperationException(
                    FormattableString.Invariant($"A buffer has already been created for the specified memory bank: '{memoryBankName}'."));

            var memoryBankSizeInBytes = ParameterDefinitionStorage.MemoryBankSizeInBytes(memoryBankName);

            // The protocol must expose memory bank properties, because the word size below is read
            // from them.
            var memoryBankPropertyCommand = Protocol.GetComponent<IMemoryBankPropertyProvider>();

            if (memoryBankPropertyCommand == null)
                throw new InvalidOperationException(
                    FormattableString.Invariant($"Cannot find an {nameof(IMemoryBankPropertyProvider)} command in current protocol."));

            MemoryIdentifier id = MemoryIdentifier.ByName(memoryBankName);

            var bytesPerWord = memoryBankPropertyCommand.MemoryBankProperties[id].WordSizeInBytes;

            // The bank's address becomes the buffer's byte offset, matching the offsetting done in
            // WriteBufferSegments.
            var byteOffset = (int)ParameterDefinitionStorage.MemoryBankAddress(id.Name);

            var buffer = DoInitializeBuffer(memoryBankName, memoryBankSizeInBytes, bytesPerWord, byteOffset);

            AddBuffer(memoryBankName, buffer);

            return buffer;
        }

        protected abstract IChangeTrackingBuffer DoInitializeBuffer(string memoryBankName, int memoryBankSizeInBytes,
            int bytesPerWord, int byteOffset = 0);

        protected void AddBuffer(string memoryBankName, IChangeTrackingBuffer buffer)
        {
            // The indexer replaces any buffer already registered under this name.
            _buffers[memoryBankName] = buffer;
        }

        protected IEnumerable<string> GetLoadedBufferNames()
        {
            // Returns the live key collection, so callers that might add buffers while iterating
            // must copy it first.
            return _buffers.Keys;
        }

        private void OnPresetChanged(object sender, EventArgs args)
        {
            foreach (KeyValuePair<string, AddressRangeCollection> kvp in
                ParameterDefinitionStorage.PresetChangeModifiedRanges.Where(x => x.Value.Any()))
            {
                // A listed bank that has not been loaded yet gets a buffer created here just to be
                // invalidated.
                IChangeTrackingBuffer buffer = GetBuffer(kvp.Key);
                foreach (AddressRange addressRange in kvp.Value)
                {
                    buffer.InvalidateCachedMemory(addressRange);
                }
            }
        }

        protected IProtocol Protocol { get; }
        protected IParameterDefinitionStorage ParameterDefinitionStorage { get; }
        protected ICategorizedLogger Logger { get; }
        private readonly Dictionary<string, IChangeTrackingBuffer> _buffers;

        /// <summary>
        /// Concurrent so handlers can be queued and drained without extra locking.
        /// </summary>
        private readonly ConcurrentQueue<EventHandler> _commitQueue = new ConcurrentQueue<EventHandler>();
    }
}
