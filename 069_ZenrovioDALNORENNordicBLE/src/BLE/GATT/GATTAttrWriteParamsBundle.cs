/*
 * Serializes a write request for one or more ATT attributes: the same six-byte header as a single
 * write, followed by each attribute's wire bytes back to back in list order. Here bytes 2-3 carry
 * the attribute count. Both constructors apply the same checks. There must be 1 to 65535
 * attributes with no null entry. Long-write and no-response cannot both be set, and either flag
 * allows only one attribute. The combined attribute size must fit in UInt16. The total length they
 * store is what FillToBufferImpl checks the buffer against. Reading from the wire is not
 * supported.
 */
using System;
using System.Collections.Generic;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTAttrWriteParamsBundle :
         AbstractWireTranslator,
         IGATTAttrWriteParamsBundle
    {
        #region Private Fields
        private const int s_prePayloadByteLen = 6;

        private int _wireSizeInBytes;

        /// <summary>
        /// Backing store for the attributes. Its length is ArgCount, so the count check in the
        /// constructors keeps that cast to UInt16 lossless.
        /// </summary>
        private Memory<IATTAttribute> _params;
        #endregion

        #region Public Properties
        public override int WireSizeInBytes => _wireSizeInBytes;

        public bool LongWrite { get; set; }

        public bool NoResp { get; set; }

        public UInt16 ArgCount { get => (ushort)_params.Length; }

        public UInt16 ConnHandle { get; set; }

        public UInt16 Reserved { get; set; }

        /// <summary>
        /// Each read copies the attributes into a new array, so callers cannot change the stored
        /// set through it.
        /// </summary>
        public IReadOnlyList<IATTAttribute> Params { get => _params.ToArray(); }
        #endregion

        #region Ctors
        // Only need the wire serializer
        public GATTAttrWriteParamsBundle(UInt16 connHandle,
                                         bool isLongWrite,
                                         bool noRespReq,
                                         List<IATTAttribute> writeParams)
        {
            ConnHandle = connHandle;
            int validateLen = 0;
            if (writeParams == null)
            {
                throw new ArgumentNullException(nameof(writeParams));
            }

            if (writeParams.Count < 1 || writeParams.Count > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(writeParams));
            }

            if (isLongWrite && noRespReq)
            {
                throw new InvalidOperationException($"{nameof(isLongWrite)} and {nameof(noRespReq)} cannot both be true in the same call.");
            }

            // Long writes and writes without response may carry only one attribute, so a list of
            // two with either flag set is rejected.
            if ((isLongWrite || noRespReq) && writeParams.Count > 1)
            {
                throw new InvalidOperationException("If either isLongWrite or noRespReq are set, can only write one characteristic.");
            }

            writeParams.ForEach((IATTAttribute a) =>
            {
                if (a == null)
                {
                    throw new ArgumentNullException(nameof(writeParams));
                }

                validateLen += a.WireSizeInBytes;
            });
            // Example: three attributes of 20 bytes sum to 60, giving a wire size of 66. A total
            // over 65535 is rejected.
            if (validateLen > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(writeParams));
            }
            _wireSizeInBytes = validateLen + s_prePayloadByteLen;
            LongWrite = isLongWrite;
            NoResp = noRespReq;
            // The list is copied into an array, so later changes to the caller's list do not
            // affect this request.
            _params = writeParams.ToArray();
        }

        // Only need the wire serializer
        public GATTAttrWriteParamsBundle(UInt16 connHandle,
                                         bool isLongWrite,
                                         bool noRespReq,
                                         Memory<IATTAttribute> writeParams)
        {
            int validateLen = 0;
            if (writeParams.Length < 1 || writeParams.Length > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(writeParams));
            }

            if (isLongWrite && noRespReq)
            {
                throw new InvalidOperationException($"{nameof(isLongWrite)} and {nameof(noRespReq)} cannot both be true in the same call.");
            }

            if ((isLongWrite || noRespReq) && writeParams.Length > 1)
            {
                throw new InvalidOperationException("If either isLongWrite or noRespReq are set, can only write one characteristic.");
            }

            Span<IATTAttribute> warr = writeParams.Span;

            for (int i = 0; i < warr.Length; i++)
            {
                IATTAttribute a = warr[i];
                if (a == null)
                {
                    throw new ArgumentNullException(nameof(writeParams));
                }
                validateLen += a.WireSizeInBytes;
            }

            if (validateLen > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(writeParams));
            }
            _wireSizeInBytes = validateLen + s_prePayloadByteLen;
            LongWrite = isLongWrite;
            NoResp = noRespReq;
            ConnHandle = connHandle;
            // Unlike the list constructor, this keeps the caller's memory without copying. Later
            // changes to its elements show up in later serializations.
            _params = writeParams;
        }
        #endregion

        #region Protected Methods
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            throw new NotImplementedException("Don't need to deserialize GATTAttrWriteParamsBundle");
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            // Space is measured from offset; too little throws before any byte is written.
            if((buf.Length-offset) < WireSizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buf));
            }
            Span<byte> tmp = buf.Span.Slice(offset);
            tmp[0] = (byte)(LongWrite ? 1 : 0);
            tmp[1] = (byte)(NoResp ? 1 : 0);
            tmp = tmp.Slice(sizeof(UInt16));
            BitConverter.GetBytes(ArgCount).CopyTo(tmp);
            tmp = tmp.Slice(sizeof(UInt16));
            BitConverter.GetBytes(ConnHandle).CopyTo(tmp);
            // slice again for the list
            Memory<byte> tmpSlice = buf.Slice(s_prePayloadByteLen + offset);
            // Each attribute writes at the start of the remaining slice, which then advances by
            // that attribute's size. For example, sizes 4 and 7 place the second attribute at byte
            // 10, and the request ends at byte 17 after offset.
            foreach (IATTAttribute param in Params)
            {
                ((IWireStructure)param).FillToBuffer(tmpSlice, 0);
                tmpSlice = tmpSlice.Slice(param.WireSizeInBytes);
            }
            return WireSizeInBytes;
        }
        #endregion
    }
}
