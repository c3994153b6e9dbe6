/*
 * Keeps a local image of a device memory area in two masked byte layers: values known to be on the
 * device, and values waiting to be written. A read fetches from the reader only the bytes covered
 * by neither layer, widened to word bounds and with transient ranges left out, and then lays the
 * pending bytes over the device bytes. Writes collect in the pending layer until Commit sends the
 * merged data for the ranges whose pending bytes differ from the device bytes. The returned result
 * then becomes device data and the pending layer is cleared. Addresses are relative to the buffer:
 * ByteOffset is added before device I/O and subtracted from what comes back.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.BufferIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferChangeTracking
{
	public class ChangeTrackingBuffer : IChangeTrackingBuffer
	{
		/// <summary>
		/// Device layer: the bytes last read from or written to the device, with a mask of which
		/// bytes are known. InvalidateCachedMemory replaces it rather than changing it in place.
		/// </summary>
		private BufferBitmask _deviceValues;
		/// <summary>
		/// Pending layer: bytes staged by SetData or SetBytes. Rollback clears it, and so does a
		/// Commit that returns normally.
		/// </summary>
		private BufferBitmask _pendingValues;

		/// <summary>
		/// Scratch arrays of ByteCount bytes, handed to Intersection and Merge as backing storage.
		/// Arrays 1 and 2 are used both by GetDataFromBuffers and by CommitAsync.
		/// </summary>
		private readonly byte[] _backingBuffer1;
		private readonly byte[] _backingBuffer2;
		private readonly byte[] _backingBuffer3;
		private readonly byte[] _backingBuffer4;

		private readonly ICanReadMemoryData _reader;
		private readonly ICanCopyMemoryData _copier;
		private readonly ICanWriteMemoryData _writer;
		/// <summary>
		/// Ranges that are never fetched from the device and that Read refuses.
		/// </summary>
		private readonly AddressRangeCollection _transientRanges;

		/// <summary>
		/// copier and transientRanges are stored without a null check. The size and the word size
		/// must be at least 1, and the offset must not be negative.
		/// </summary>
		public ChangeTrackingBuffer(int sizeInBytes, ICanReadMemoryData reader, ICanWriteMemoryData writer, ICanCopyMemoryData copier,
									AddressRangeCollection transientRanges, int wordSizeInBytes = 1, int byteOffset = 0)
		{
			_copier = copier;
			_transientRanges = transientRanges;
			_reader = reader.ThrowIfNull(nameof(reader));
			_writer = writer.ThrowIfNull(nameof(writer));
			ByteCount = sizeInBytes.ThrowIfLessThan(nameof(sizeInBytes), 1);
			ByteOffset = byteOffset.ThrowIfNegative(nameof(byteOffset));
			WordSizeInBytes = wordSizeInBytes.ThrowIfLessThan(nameof(wordSizeInBytes), 1);
			_backingBuffer1 = new byte[ByteCount];
			_backingBuffer2 = new byte[ByteCount];
			_backingBuffer3 = new byte[ByteCount];
			_backingBuffer4 = new byte[ByteCount];
			_deviceValues = new BufferBitmask(ByteCount, new byte[ByteCount], new byte[ByteCount]);
			_pendingValues = new BufferBitmask(ByteCount, new byte[ByteCount], new byte[ByteCount]);
		}

		#region CONTRACTS

		public int ByteCount { get; }
		public int WordSizeInBytes { get; }

		/// <summary>
		/// Position of this buffer's byte 0 in the device address space.
		/// </summary>
		public int ByteOffset { get; }

		#endregion CONTRACTS

		#region IO

		/// <summary>
		/// Blocks until the async version completes.
		/// </summary>
		public BufferSegmentCollection UpdateFromDevice(AddressRangeCollection addressRangesToRead, bool verify = true)
		{
			return UpdateFromDeviceAsync(addressRangesToRead, verify).AwaitSynchronously();
		}

		public async Task<BufferSegmentCollection> UpdateFromDeviceAsync(AddressRangeCollection addressRangesToRead, bool verify = true)
		{
			addressRangesToRead.ThrowIfNull(nameof(addressRangesToRead));
			// Only bytes unknown to both layers are fetched, because the pending layer is laid
			// over the device layer when reading anyway.
			var exceptionRanges = addressRangesToRead.Except(_deviceValues.Mask, _pendingValues.Mask);
			if (exceptionRanges.Count == 0)
			{
				return new BufferSegmentCollection();
			}
			// Transient ranges are removed after widening, so widening to word bounds cannot pull
			// them back into the read.
			var expandedRanges = exceptionRanges.ExpandRangesToWordBounds(WordSizeInBytes).Except(_transientRanges);
			if (ByteOffset > 0)
			{
				// The ranges are shifted to device addresses for the read. For example, with
				// ByteOffset 0x100, buffer bytes 0..4 are read at 0x100..0x104.
				expandedRanges = expandedRanges.OffsetBy(ByteOffset);
			}
			var readSegments = await _reader.ReadDataAsync(expandedRanges, verify).ConfigureAwait(false);
			if (ByteOffset > 0)
			{
				// The segments are shifted back so the device layer stays relative to the buffer.
				readSegments = readSegments.OffsetByBytes(-ByteOffset);
			}
			// Every byte that was read, including the widened bytes nobody asked for, becomes a
			// known device value.
			_deviceValues.AddSegments(readSegments);
			return readSegments;
		}

		/// <summary>
		/// Fills this device layer from another buffer's known values for a mirrored range, without
		/// any device I/O. Returns an empty collection if the target is already fully known.
		/// </summary>
		public BufferSegmentCollection UpdateFromMirroredRange(IChangeTrackingBuffer sourceBuffer, AddressRange sourceRange, AddressRange targetRange)
		{
			sourceRange.ThrowIfNull(nameof(sourceRange));
			targetRange.ThrowIfNull(nameof(targetRange));
			sourceBuffer.ThrowIfNull(nameof(sourceBuffer));
			if (sourceRange.BitCount != targetRange.BitCount)
			{
				throw new ArgumentException("Source and target address ranges must have the same lengths.");
			}
			var knownTargetValues = GetKnownValues(targetRange).ToAddressRangeCollection();
			if (knownTargetValues.Contains(targetRange))
			{
				return new BufferSegmentCollection();
			}
			// For example, a source at byte 10 and a target at byte 40 give an offset of 30, so
			// source byte 12 lands on target byte 42.
			var offset = targetRange.ByteIndex - sourceRange.ByteIndex;
			// Bytes already known in the target are subtracted, so existing values there are kept.
			var newSourceData = sourceBuffer.GetKnownValues(sourceRange).OffsetByBytes(offset).Subtract(knownTargetValues);
			_deviceValues.AddSegments(newSourceData);
			return newSourceData;
		}

		public void SetData(IEnumerable<IBufferSegment> segmentsToCopy)
		{
			segmentsToCopy.ThrowIfNull(nameof(segmentsToCopy));
			foreach (var segment in segmentsToCopy)
			{
				SetData(segment);
			}
		}

		/// <summary>
		///   Sets the bytes in the buffer to be copied into the device memory on the next Commit.
		/// </summary>
		public void SetData(IBufferSegment segmentToCopy)
		{
			// The end byte minus ByteOffset must fit within ByteCount. The segment is stored
			// without any shift.
			if (segmentToCopy.Location.EndByte - ByteOffset > ByteCount)
			{
				throw new ArgumentException($"The change tracking buffer of size {ByteCount} is not large enough to hold {segmentToCopy.Location}.");
			}
			_pendingValues.AddSegment(segmentToCopy);
		}

		public void SetBytes(byte[] data, int destinationByteOffset = 0, int sourceOffset = 0, int sourceLength = -1)
		{
			data.ThrowIfNull(nameof(data));
			if (data.Length == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(data));
			}
			sourceOffset.ThrowIfOutOfBounds(nameof(sourceOffset), 0, data.Length + 1);
			destinationByteOffset.ThrowIfOutOfBounds(nameof(destinationByteOffset), 0, ByteCount);
			if (sourceLength < 0)
			{
				// A negative length means "to the end of data": 10 bytes with sourceOffset 3 give
				// a length of 7.
				sourceLength = data.Length - sourceOffset;
			}
			if (sourceOffset + sourceLength > data.Length)
			{
				throw new ArgumentException($"Buffer of size {data.Length} is not large enough to provide bytes {sourceOffset} through {sourceOffset + sourceLength}.");
			}
			if (destinationByteOffset + sourceLength > ByteCount)
			{
				throw new ArgumentException($"The change tracking buffer of size {ByteCount} is not large enough to hold bytes {destinationByteOffset} through {destinationByteOffset + sourceLength}.");
			}
			sourceLength = sourceLength < 0 ? data.Length - sourceOffset : sourceLength;
			// The bytes are copied into a new array, so the caller may reuse data after the call.
			var tempArray = new byte[sourceLength];
			Array.Copy(data, sourceOffset, tempArray, 0, sourceLength);
			IBufferSegment segmentToCopy = new BufferSegment(destinationByteOffset, tempArray, false);
			_pendingValues.AddSegment(segmentToCopy);
		}

		/// <summary>
		/// Combines both layers over addressRange, with pending bytes laid over device bytes, and
		/// never reads the device.
		/// </summary>
		public BufferSegmentCollection GetKnownValues(AddressRange addressRange)
		{
			if (addressRange == null)
			{
				throw new ArgumentNullException(nameof(addressRange));
			}
			return GetDataFromBuffers(addressRange).ToBufferSegmentCollection(addressRange);
		}

		#endregion IO

		#region READING

		/// <summary>
		/// Reads from startByteIndex to the end of the buffer. For example, ByteCount 16 with start
		/// 4 reads 12 bytes.
		/// </summary>
		public byte[] ReadToEnd(int startByteIndex = 0)
		{
			if (startByteIndex >= ByteCount)
			{
				throw new ArgumentOutOfRangeException(nameof(startByteIndex), startByteIndex,
													  "Specified index exceeds the bounds of the buffer.");
			}

			var bytesToRead = ByteCount - startByteIndex;
			var range = new AddressRange(startByteIndex, bytesToRead);
			return Read(range);
		}

		public byte[] Read(AddressRange rangeToRead)
		{
			return Read((IEnumerable<AddressRange>)new AddressRangeCollection { rangeToRead });
		}

		/// <summary>
		/// Any bytes not yet known are fetched from the device first. The result then covers the
		/// whole combined span of the requested ranges, with pending bytes laid over device bytes.
		/// </summary>
		public byte[] Read(IEnumerable<AddressRange> rangesToRead)
		{
			rangesToRead.ThrowIfNullOrEmpty(nameof(rangesToRead));
			var specifiedRanges = rangesToRead as AddressRangeCollection ?? new AddressRangeCollection(rangesToRead);
			if (specifiedRanges.Overlaps(_transientRanges))
			{
				throw new InvalidOperationException("Cannot read from address ranges that are outside defined memory blocks.");
			}
			// The combined span of all requested ranges is used both for the bounds check and for
			// the final read.
			var combinedRange = specifiedRanges.Combine();
			if (combinedRange.EndByte > ByteCount)
			{
				throw new ArgumentOutOfRangeException(nameof(rangesToRead), combinedRange.EndByte, "Specified range exceeds the bounds of the buffer.");
			}
			UpdateFromDevice(specifiedRanges);
			var buffers = GetDataFromBuffers(specifiedRanges, combinedRange);
			var allBytes = buffers.Read(combinedRange);
			// Null means the merged layers could not supply the combined range.
			if (allBytes == null)
			{
				throw new InvalidOperationException($"Could not read range {combinedRange} from memory area {buffers.ToAddressRangeCollection()}");
			}
			return allBytes.Data;
		}

		#endregion READING

		#region WRITING

		public void Rollback()
		{
			_pendingValues.Clear();
		}

		/// <summary>
		/// Drops pending bytes that equal the device bytes before reporting, so staging an
		/// unchanged value leaves no pending range. This changes the pending layer.
		/// </summary>
		public AddressRangeCollection GetPendingRanges()
		{
			_pendingValues.RemoveMatchingBytes(_deviceValues);
			return _pendingValues.ToAddressRangeCollection();
		}

		public AddressRange GetFullRange()
		{
			return new AddressRange(0, ByteCount);
		}

		public void ForceSetDeviceData(IBufferSegment segmentToCopy)
		{
			if (segmentToCopy.Location.EndByte - ByteOffset > ByteCount)
			{
				throw new ArgumentException($"The change tracking buffer of size {ByteCount} is not large enough to hold {segmentToCopy.Location}.");
			}
			_deviceValues.AddSegment(segmentToCopy);
		}

		/// <summary>
		/// Cuts both layers down to the ranges and lays the pending bytes over the device bytes,
		/// returning the device-side result.
		/// </summary>
		private BufferBitmask GetDataFromBuffers(AddressRangeCollection addressRanges, AddressRange combinedRange)
		{
			var deviceBuffer = _deviceValues.Intersection(addressRanges, combinedRange, _backingBuffer1, _backingBuffer2);
			var pendingBuffer = _pendingValues.Intersection(addressRanges, combinedRange, _backingBuffer3, _backingBuffer4);
			deviceBuffer.AddPartial(pendingBuffer, addressRanges);
			return deviceBuffer;
		}

		private BufferBitmask GetDataFromBuffers(AddressRange addressRange)
		{
			return GetDataFromBuffers(new AddressRangeCollection(addressRange), addressRange);
		}

		public void Commit(bool verify = true)
		{
			CommitAsync(verify).AwaitSynchronously();
		}

		public async Task CommitAsync(bool verify = true)
		{
			// Nothing is written when every pending byte already matches the device.
			var pendingRanges = GetPendingRanges();
			if (!pendingRanges.Any())
			{
				return;
			}
			// The writer receives the merged device and pending data over the whole span of the
			// pending ranges, together with the dirty ranges themselves.
			var segments = _deviceValues.Merge(_pendingValues, _backingBuffer1, _backingBuffer2).ToBufferSegmentCollection(pendingRanges.Combine());
			if (ByteOffset > 0)
			{
				segments = segments.OffsetByBytes(ByteOffset);
				pendingRanges = pendingRanges.OffsetBy(ByteOffset);
			}

			var result = await _writer.WriteDataAsync(segments, pendingRanges, verify).ConfigureAwait(false);
			if (ByteOffset > 0)
			{
				result = result.OffsetByBytes(-ByteOffset);
			}
			// The pending layer is cleared only after the write returns. If the write throws, the
			// pending values remain for a retry or for Rollback.
			_deviceValues.AddSegments(result);
			_pendingValues.Clear();
		}

		/// <summary>
		/// If the target range mirrors a source range whose known values equal this buffer's values
		/// over the changed span, asks the copier to copy device memory instead of writing it.
		/// Otherwise it returns and leaves the pending data for Commit.
		/// </summary>
		public void CommitRangeIfMirrored(MemoryIdentifier sourceMemory, IChangeTrackingBuffer sourceBuffer, AddressRange sourceRange, AddressRange targetRange)
		{
			sourceRange.ThrowIfNull(nameof(sourceRange));
			targetRange.ThrowIfNull(nameof(targetRange));
			sourceMemory.ThrowIfNull(nameof(sourceMemory));
			sourceBuffer.ThrowIfNull(nameof(sourceBuffer));
			if (targetRange.BitCount != sourceRange.BitCount)
			{
				throw new ArgumentException("Source and target ranges must be of the same size.");
			}
			var uncommittedSourceRanges = sourceBuffer.GetPendingRanges();
			// Uncommitted source bytes in sourceRange would make the source's known values differ
			// from its device contents, so they block the copy.
			if (uncommittedSourceRanges != null && uncommittedSourceRanges.Intersect(sourceRange).Any())
			{
				throw new InvalidOperationException("Source buffer must not contain uncommitted data in the source range.");
			}
			// Pending target ranges become relative to the start of targetRange. For example, a
			// target at 40 with pending bytes 42..44 gives 2..4.
			var modifiedAddressRangesIntersectExpected = GetPendingRanges().Intersect(targetRange).OffsetBy(-targetRange.ByteIndex);
			if (!modifiedAddressRangesIntersectExpected.Any())
			{
				return;
			}
			// Both buffers' word sizes are used for the alignment, so the copied span covers whole
			// words on each side.
			var commonWordSize = MathExtensions.FindLowestCommonDenominator(sourceBuffer.WordSizeInBytes, WordSizeInBytes);
			var changedWordAlignedRange = modifiedAddressRangesIntersectExpected.Combine().ExpandToWordBounds(commonWordSize);
			var changedSourceRange = changedWordAlignedRange.OffsetByBytes(sourceRange.ByteIndex);
			var knownSourceValues = sourceBuffer.GetKnownValues(changedSourceRange).OffsetByBytes(-sourceRange.ByteIndex);
			var changedTargetRange = changedWordAlignedRange.OffsetByBytes(targetRange.ByteIndex);
			var knownTargetValues = GetKnownValues(changedTargetRange).OffsetByBytes(-targetRange.ByteIndex);
			// The copy only goes ahead when the source and target values agree over the whole
			// aligned span.
			if (!knownTargetValues.Equals(knownSourceValues))
			{
				return;
			}
			// Each range is shifted by the ByteOffset of its own buffer to get device addresses.
			_copier.CopyMemoryData(sourceMemory, changedSourceRange.OffsetByBytes(sourceBuffer.ByteOffset), changedTargetRange.OffsetByBytes(ByteOffset));
			// Only the bytes that were actually modified are recorded as device values, shifted
			// back to target positions. Pending bytes are cleared over the whole aligned span.
			_deviceValues.AddSegments(new BufferSegmentCollection(knownTargetValues).Intersection(modifiedAddressRangesIntersectExpected).OffsetByBytes(targetRange.ByteIndex));
			_pendingValues.Clear(changedTargetRange);
		}

		#endregion WRITING

		#region INVALIDATE CACHE

		/// <summary>
		/// Forgets the known device values in byteRange, so the next read fetches them again. It
		/// throws instead if any pending change overlaps the range.
		/// </summary>
		public void InvalidateCachedMemory(AddressRange byteRange)
		{
			byteRange.ThrowIfNull(nameof(byteRange));
			if (_pendingValues.AddressRanges().Any(pendingRange => pendingRange.Overlaps(byteRange)))
			{
				throw new InvalidOperationException("Unable to invalidate the cache of a memory which has a pending change.");
			}
			_deviceValues = _deviceValues.Subtract(byteRange);
		}

		#endregion INVALIDATE CACHE
	}
}
