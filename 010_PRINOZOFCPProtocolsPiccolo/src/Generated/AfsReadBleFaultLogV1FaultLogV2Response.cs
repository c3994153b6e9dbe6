using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadBleFaultLogV1FaultLogV2Response : IAfsReadBleFaultLogV1FaultLogV2Response
    {
        /// <summary>Parses the bytes into a response.</summary>
        public AfsReadBleFaultLogV1FaultLogV2Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var extracted = FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            
            StandbyPreventAllowed = extracted.StandbyPreventAllowed;
            StandbyPreventRequest = extracted.StandbyPreventRequest;
            StandbyAllowAllowed = extracted.StandbyAllowAllowed;
            StandbyAllowRequest = extracted.StandbyAllowRequest;
            Filename = extracted.Filename;
            Location = extracted.Location;
            ResetStatus = extracted.ResetStatus;
            WatchdogResetCount = extracted.WatchdogResetCount;
            BodResetCount = extracted.BodResetCount;
            WatchdogLr = extracted.WatchdogLr;
            WatchdogPc = extracted.WatchdogPc;
            AppHardfaultLr = extracted.AppHardfaultLr;
            AppHardfaultPc = extracted.AppHardfaultPc;
            LlCoreR0 = extracted.LlCoreR0;
            LlCoreR1 = extracted.LlCoreR1;
            LlCoreR2 = extracted.LlCoreR2;
            LlCoreR3 = extracted.LlCoreR3;
            LlCoreSp = extracted.LlCoreSp;
            LlCoreLr = extracted.LlCoreLr;
            LlCorePc = extracted.LlCorePc;
            LlCorePsr = extracted.LlCorePsr;
            EccErrorCount = extracted.EccErrorCount;
            EccCorrectionCount = extracted.EccCorrectionCount;
            EccFirstEventAddress = extracted.EccFirstEventAddress;
            EccStoredCount = extracted.EccStoredCount;
            MfiFault = extracted.MfiFault;
            BleFaultLogCrc = extracted.BleFaultLogCrc;
            
            
            StandbyPreventAllowed.ThrowIfOutOfBounds(nameof(StandbyPreventAllowed), 0, UInt32.MaxValue);
            StandbyPreventRequest.ThrowIfOutOfBounds(nameof(StandbyPreventRequest), 0, UInt32.MaxValue);
            StandbyAllowAllowed.ThrowIfOutOfBounds(nameof(StandbyAllowAllowed), 0, UInt32.MaxValue);
            StandbyAllowRequest.ThrowIfOutOfBounds(nameof(StandbyAllowRequest), 0, UInt32.MaxValue);
            Location.ThrowIfOutOfBounds(nameof(Location), 0, UInt32.MaxValue);
            ResetStatus.ThrowIfOutOfBounds(nameof(ResetStatus), 0, UInt32.MaxValue);
            WatchdogResetCount.ThrowIfOutOfBounds(nameof(WatchdogResetCount), 0, UInt32.MaxValue);
            BodResetCount.ThrowIfOutOfBounds(nameof(BodResetCount), 0, UInt32.MaxValue);
            WatchdogLr.ThrowIfOutOfBounds(nameof(WatchdogLr), 0, UInt32.MaxValue);
            WatchdogPc.ThrowIfOutOfBounds(nameof(WatchdogPc), 0, UInt32.MaxValue);
            AppHardfaultLr.ThrowIfOutOfBounds(nameof(AppHardfaultLr), 0, UInt32.MaxValue);
            AppHardfaultPc.ThrowIfOutOfBounds(nameof(AppHardfaultPc), 0, UInt32.MaxValue);
            LlCoreR0.ThrowIfOutOfBounds(nameof(LlCoreR0), 0, UInt32.MaxValue);
            LlCoreR1.ThrowIfOutOfBounds(nameof(LlCoreR1), 0, UInt32.MaxValue);
            LlCoreR2.ThrowIfOutOfBounds(nameof(LlCoreR2), 0, UInt32.MaxValue);
            LlCoreR3.ThrowIfOutOfBounds(nameof(LlCoreR3), 0, UInt32.MaxValue);
            LlCoreSp.ThrowIfOutOfBounds(nameof(LlCoreSp), 0, UInt32.MaxValue);
            LlCoreLr.ThrowIfOutOfBounds(nameof(LlCoreLr), 0, UInt32.MaxValue);
            LlCorePc.ThrowIfOutOfBounds(nameof(LlCorePc), 0, UInt32.MaxValue);
            LlCorePsr.ThrowIfOutOfBounds(nameof(LlCorePsr), 0, UInt32.MaxValue);
            EccErrorCount.ThrowIfOutOfBounds(nameof(EccErrorCount), 0, UInt32.MaxValue);
            EccCorrectionCount.ThrowIfOutOfBounds(nameof(EccCorrectionCount), 0, UInt32.MaxValue);
            EccFirstEventAddress.ThrowIfOutOfBounds(nameof(EccFirstEventAddress), 0, UInt32.MaxValue);
            EccStoredCount.ThrowIfOutOfBounds(nameof(EccStoredCount), 0, UInt32.MaxValue);
            MfiFault.ThrowIfOutOfBounds(nameof(MfiFault), 0, UInt32.MaxValue);
            BleFaultLogCrc.ThrowIfOutOfBounds(nameof(BleFaultLogCrc), 0, UInt16.MaxValue);
        }

        /// <summary>Length Read</summary>
        public uint LengthRead { get; }
        /// <summary>Value of StandbyPreventAllowed</summary>
        public uint StandbyPreventAllowed { get; }
        /// <summary>Value of StandbyPreventRequest</summary>
        public uint StandbyPreventRequest { get; }
        /// <summary>Value of StandbyAllowAllowed</summary>
        public uint StandbyAllowAllowed { get; }
        /// <summary>Value of StandbyAllowRequest</summary>
        public uint StandbyAllowRequest { get; }
        /// <summary>Value of Filename</summary>
        public string Filename { get; }
        /// <summary>Value of Location</summary>
        public uint Location { get; }
        /// <summary>Value of ResetStatus</summary>
        public uint ResetStatus { get; }
        /// <summary>Value of WatchdogResetCount</summary>
        public uint WatchdogResetCount { get; }
        /// <summary>Value of BodResetCount</summary>
        public uint BodResetCount { get; }
        /// <summary>Value of WatchdogLr</summary>
        public uint WatchdogLr { get; }
        /// <summary>Value of WatchdogPc</summary>
        public uint WatchdogPc { get; }
        /// <summary>Value of AppHardfaultLr</summary>
        public uint AppHardfaultLr { get; }
        /// <summary>Value of AppHardfaultPc</summary>
        public uint AppHardfaultPc { get; }
        /// <summary>Value of LlCoreR0</summary>
        public uint LlCoreR0 { get; }
        /// <summary>Value of LlCoreR1</summary>
        public uint LlCoreR1 { get; }
        /// <summary>Value of LlCoreR2</summary>
        public uint LlCoreR2 { get; }
        /// <summary>Value of LlCoreR3</summary>
        public uint LlCoreR3 { get; }
        /// <summary>Value of LlCoreSp</summary>
        public uint LlCoreSp { get; }
        /// <summary>Value of LlCoreLr</summary>
        public uint LlCoreLr { get; }
        /// <summary>Value of LlCorePc</summary>
        public uint LlCorePc { get; }
        /// <summary>Value of LlCorePsr</summary>
        public uint LlCorePsr { get; }
        /// <summary>Value of EccErrorCount</summary>
        public uint EccErrorCount { get; }
        /// <summary>Value of EccCorrectionCount</summary>
        public uint EccCorrectionCount { get; }
        /// <summary>Value of EccFirstEventAddress</summary>
        public uint EccFirstEventAddress { get; }
        /// <summary>Value of EccStoredCount</summary>
        public uint EccStoredCount { get; }
        /// <summary>Value of MfiFault</summary>
        public uint MfiFault { get; }

        /// <summary>Value of BleFaultLogCrc</summary>
        public ushort BleFaultLogCrc { get; }

        /// <summary>
        /// Generates the raw bytes for the inputs.
        /// </summary>
        /// <param name="standbyPreventAllowed">Value of StandbyPreventAllowed</param>
        /// <param name="standbyPreventRequest">Value of StandbyPreventRequest</param>
        /// <param name="standbyAllowAllowed">Value of StandbyAllowAllowed</param>
        /// <param name="standbyAllowRequest">Value of StandbyAllowRequest</param>
        /// <param name="filename">Value of Filename</param>
        /// <param name="location">Value of Location</param>
        /// <param name="resetStatus">Value of ResetStatus</param>
        /// <param name="watchdogResetCount">Value of WatchdogResetCount</param>
        /// <param name="bodResetCount">Value of BodResetCount</param>
        /// <param name="watchdogLr">Value of WatchdogLr</param>
        /// <param name="watchdogPc">Value of WatchdogPc</param>
        /// <param name="appHardfaultLr">Value of AppHardfaultLr</param>
        /// <param name="appHardfaultPc">Value of AppHardfaultPc</param>
        /// <param name="llCoreR0">Value of LlCoreR0</param>
        /// <param name="llCoreR1">Value of LlCoreR1</param>
        /// <param name="llCoreR2">Value of LlCoreR2</param>
        /// <param name="llCoreR3">Value of LlCoreR3</param>
        /// <param name="llCoreSp">Value of LlCoreSp</param>
        /// <param name="llCoreLr">Value of LlCoreLr</param>
        /// <param name="llCorePc">Value of LlCorePc</param>
        /// <param name="llCorePsr">Value of LlCorePsr</param>
        /// <param name="eccErrorCount">Value of EccErrorCount</param>
        /// <param name="eccCorrectionCount">Value of EccCorrectionCount</param>
        /// <param name="eccFirstEventAddress">Value of EccFirstEventAddress</param>
        /// <param name="eccStoredCount">Value of EccStoredCount</param>
        /// <param name="mfiFault">Value of MfiFault</param>
        /// <param name="bleFaultLogCrc">Value of BleFaultLogCrc</param>
        /// <returns>The bytes representing the command inputs.</returns>
        public static IReadOnlyList<byte> ToBytes(uint standbyPreventAllowed, uint standbyPreventRequest, uint standbyAllowAllowed, uint standbyAllowRequest, string filename, uint location, uint resetStatus, uint watchdogResetCount, uint bodResetCount, uint watchdogLr, uint watchdogPc, uint appHardfaultLr, uint appHardfaultPc, uint llCoreR0, uint llCoreR1, uint llCoreR2, uint llCoreR3, uint llCoreSp, uint llCoreLr, uint llCorePc, uint llCorePsr, uint eccErrorCount, uint eccCorrectionCount, uint eccFirstEventAddress, uint eccStoredCount, uint mfiFault, ushort bleFaultLogCrc)
        {
            var rawBytes = new List<byte>();
            var lengthRead = 110U;
            rawBytes.AddRange(lengthRead.ToBigEndianBytes(3));
            rawBytes.AddRange(Version.ToBigEndianBytes(4));
            rawBytes.AddRange(standbyPreventAllowed.ToBigEndianBytes(4));
            rawBytes.AddRange(standbyPreventRequest.ToBigEndianBytes(4));
            rawBytes.AddRange(standbyAllowAllowed.ToBigEndianBytes(4));
            rawBytes.AddRange(standbyAllowRequest.ToBigEndianBytes(4));
            var rawFilename = new List<byte>();
            if (!String.IsNullOrEmpty(filename)) rawFilename.AddRange(Encoding.UTF8.GetBytes(filename));
            rawBytes.AddRange(rawFilename.TakeAndEnsureLength(4));
            rawBytes.AddRange(location.ToBigEndianBytes(4));
            rawBytes.AddRange(resetStatus.ToBigEndianBytes(4));
            rawBytes.AddRange(watchdogResetCount.ToBigEndianBytes(4));
            rawBytes.AddRange(bodResetCount.ToBigEndianBytes(4));
            rawBytes.AddRange(watchdogLr.ToBigEndianBytes(4));
            rawBytes.AddRange(watchdogPc.ToBigEndianBytes(4));
            rawBytes.AddRange(appHardfaultLr.ToBigEndianBytes(4));
            rawBytes.AddRange(appHardfaultPc.ToBigEndianBytes(4));
            rawBytes.AddRange(llCoreR0.ToBigEndianBytes(4));
            rawBytes.AddRange(llCoreR1.ToBigEndianBytes(4));
            rawBytes.AddRange(llCoreR2.ToBigEndianBytes(4));
            rawBytes.AddRange(llCoreR3.ToBigEndianBytes(4));
            rawBytes.AddRange(llCoreSp.ToBigEndianBytes(4));
            rawBytes.AddRange(llCoreLr.ToBigEndianBytes(4));
            rawBytes.AddRange(llCorePc.ToBigEndianBytes(4));
            rawBytes.AddRange(llCorePsr.ToBigEndianBytes(4));
            rawBytes.AddRange(eccErrorCount.ToBigEndianBytes(4));
            rawBytes.AddRange(eccCorrectionCount.ToBigEndianBytes(4));
            rawBytes.AddRange(eccFirstEventAddress.ToBigEndianBytes(4));
            rawBytes.AddRange(eccStoredCount.ToBigEndianBytes(4));
            rawBytes.AddRange(mfiFault.ToBigEndianBytes(4));
            rawBytes.AddRange(bleFaultLogCrc.ToBigEndianBytes(2));
            if (rawBytes.Count < 3) rawBytes.AddRange(new byte[3 - rawBytes.Count]);
            return rawBytes;
        }
        /// <summary>
        /// Converts the specified bytes to the elements of the response.
        /// </summary>
        /// <param name="bytes">The raw bytes to convert.</param>
        /// <param name="remainingBytes">If extra data follows the converted data this is the remainder.</param>
        /// <returns>A Anonymous(LengthRead=uint,StandbyPreventAllowed=uint,StandbyPreventRequest=uint,StandbyAllowAllowed=uint,StandbyAllowRequest=uint,Filename=string,Location=uint,ResetStatus=uint,WatchdogResetCount=uint,BodResetCount=uint,WatchdogLr=uint,WatchdogPc=uint,AppHardfaultLr=uint,AppHardfaultPc=uint,LlCoreR0=uint,LlCoreR1=uint,LlCoreR2=uint,LlCoreR3=uint,LlCoreSp=uint,LlCoreLr=uint,LlCorePc=uint,LlCorePsr=uint,EccErrorCount=uint,EccCorrectionCount=uint,EccFirstEventAddress=uint,EccStoredCount=uint,MfiFault=uint,BleFaultLogCrc=ushort).</returns>
        public static (uint LengthRead, uint StandbyPreventAllowed, uint StandbyPreventRequest, uint StandbyAllowAllowed, uint StandbyAllowRequest, string Filename, uint Location, uint ResetStatus, uint WatchdogResetCount, uint BodResetCount, uint WatchdogLr, uint WatchdogPc, uint AppHardfaultLr, uint AppHardfaultPc, uint LlCoreR0, uint LlCoreR1, uint LlCoreR2, uint LlCoreR3, uint LlCoreSp, uint LlCoreLr, uint LlCorePc, uint LlCorePsr, uint EccErrorCount, uint EccCorrectionCount, uint EccFirstEventAddress, uint EccStoredCount, uint MfiFault, ushort BleFaultLogCrc) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), @"Data contains less than the minimum number of bytes for AfsReadBleFaultLogV1");
            var lengthRead = bytes.GetUInt24(byteIndex: 0);
            if (lengthRead < 0 || bytes.Count < lengthRead + 1) throw new ArgumentOutOfRangeException(nameof(bytes), @"The aid returned insufficient data for AfsReadBleFaultLogV1");
            var version = bytes.GetUInt32(byteIndex: 3);
            if (version != Version) throw new PiccoloProtocolCommandException("Unexpected version value");
            var standbyPreventAllowed = bytes.Count < 11 ? 0U : bytes.GetUInt32(7);
            var standbyPreventRequest = bytes.Count < 15 ? 0U : bytes.GetUInt32(11);
            var standbyAllowAllowed = bytes.Count < 19 ? 0U : bytes.GetUInt32(15);
            var standbyAllowRequest = bytes.Count < 23 ? 0U : bytes.GetUInt32(19);
            var rawFilename = bytes.Skip(23).Take(4).ToArray();
            var filename = Encoding.UTF8.GetString(rawFilename);
            var location = bytes.Count < 31 ? 0U : bytes.GetUInt32(27);
            var resetStatus = bytes.Count < 35 ? 0U : bytes.GetUInt32(31);
            var watchdogResetCount = bytes.Count < 39 ? 0U : bytes.GetUInt32(35);
            var bodResetCount = bytes.Count < 43 ? 0U : bytes.GetUInt32(39);
            var watchdogLr = bytes.Count < 47 ? 0U : bytes.GetUInt32(43);
            var watchdogPc = bytes.Count < 51 ? 0U : bytes.GetUInt32(47);
            var appHardfaultLr = bytes.Count < 55 ? 0U : bytes.GetUInt32(51);
            var appHardfaultPc = bytes.Count < 59 ? 0U : bytes.GetUInt32(55);
            var llCoreR0 = bytes.Count < 63 ? 0U : bytes.GetUInt32(59);
            var llCoreR1 = bytes.Count < 67 ? 0U : bytes.GetUInt32(63);
            var llCoreR2 = bytes.Count < 71 ? 0U : bytes.GetUInt32(67);
            var llCoreR3 = bytes.Count < 75 ? 0U : bytes.GetUInt32(71);
            var llCoreSp = bytes.Count < 79 ? 0U : bytes.GetUInt32(75);
            var llCoreLr = bytes.Count < 83 ? 0U : bytes.GetUInt32(79);
            var llCorePc = bytes.Count < 87 ? 0U : bytes.GetUInt32(83);
            var llCorePsr = bytes.Count < 91 ? 0U : bytes.GetUInt32(87);
            var eccErrorCount = bytes.Count < 95 ? 0U : bytes.GetUInt32(91);
            var eccCorrectionCount = bytes.Count < 99 ? 0U : bytes.GetUInt32(95);
            var eccFirstEventAddress = bytes.Count < 103 ? 0U : bytes.GetUInt32(99);
            var eccStoredCount = bytes.Count < 107 ? 0U : bytes.GetUInt32(103);
            var mfiFault = bytes.Count < 111 ? 0U : bytes.GetUInt32(107);
            var bleFaultLogCrc = bytes.Count < 113 ? (ushort)0 : bytes.GetUInt16(111);
            remainingBytes = bytes.Count > Math.Max(3, lengthRead + 3) ? bytes.Skip((int)Math.Max(3, lengthRead + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (LengthRead: lengthRead, StandbyPreventAllowed: standbyPreventAllowed, StandbyPreventRequest: standbyPreventRequest, StandbyAllowAllowed: standbyAllowAllowed, StandbyAllowRequest: standbyAllowRequest, Filename: filename, Location: location, ResetStatus: resetStatus, WatchdogResetCount: watchdogResetCount, BodResetCount: bodResetCount, WatchdogLr: watchdogLr, WatchdogPc: watchdogPc, AppHardfaultLr: appHardfaultLr, AppHardfaultPc: appHardfaultPc, LlCoreR0: llCoreR0, LlCoreR1: llCoreR1, LlCoreR2: llCoreR2, LlCoreR3: llCoreR3, LlCoreSp: llCoreSp, LlCoreLr: llCoreLr, LlCorePc: llCorePc, LlCorePsr: llCorePsr, EccErrorCount: eccErrorCount, EccCorrectionCount: eccCorrectionCount, EccFirstEventAddress: eccFirstEventAddress, EccStoredCount: eccStoredCount, MfiFault: mfiFault, BleFaultLogCrc: bleFaultLogCrc);
        }

        /// <summary>
        /// Implementation of the ToString method for AfsReadBleFaultLogV1FaultLogV2Response.
        /// </summary>
        /// <returns>String representation of AfsReadBleFaultLogV1FaultLogV2Response</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadBleFaultLogV1FaultLogV2Response(");
            sb.Append($"LengthRead: {LengthRead}");
            sb.Append($", Version: {Version}");
            sb.Append($", StandbyPreventAllowed: {StandbyPreventAllowed}");
            sb.Append($", StandbyPreventRequest: {StandbyPreventRequest}");
            sb.Append($", StandbyAllowAllowed: {StandbyAllowAllowed}");
            sb.Append($", StandbyAllowRequest: {StandbyAllowRequest}");
            sb.Append($@", Filename: {Filename}");
            sb.Append($", Location: {Location}");
            sb.Append($", ResetStatus: {ResetStatus}");
            sb.Append($", WatchdogResetCount: {WatchdogResetCount}");
            sb.Append($", BodResetCount: {BodResetCount}");
            sb.Append($", WatchdogLr: {WatchdogLr}");
            sb.Append($", WatchdogPc: {WatchdogPc}");
            sb.Append($", AppHardfaultLr: {AppHardfaultLr}");
            sb.Append($", AppHardfaultPc: {AppHardfaultPc}");
            sb.Append($", LlCoreR0: {LlCoreR0}");
            sb.Append($", LlCoreR1: {LlCoreR1}");
            sb.Append($", LlCoreR2: {LlCoreR2}");
            sb.Append($", LlCoreR3: {LlCoreR3}");
            sb.Append($", LlCoreSp: {LlCoreSp}");
            sb.Append($", LlCoreLr: {LlCoreLr}");
            sb.Append($", LlCorePc: {LlCorePc}");
            sb.Append($", LlCorePsr: {LlCorePsr}");
            sb.Append($", EccErrorCount: {EccErrorCount}");
            sb.Append($", EccCorrectionCount: {EccCorrectionCount}");
            sb.Append($", EccFirstEventAddress: {EccFirstEventAddress}");
            sb.Append($", EccStoredCount: {EccStoredCount}");
            sb.Append($", MfiFault: {MfiFault}");
            sb.Append($", BleFaultLogCrc: {BleFaultLogCrc}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(separator: " ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes this response to an array of bytes.
        /// </summary>
        /// <returns>The response as raw bytes.</returns>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Numeric value of the implemented version of this command.
        /// </summary>
        public static uint Version { get; } = 0x08;
    }
}
