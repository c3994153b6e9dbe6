using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    ///  The Sound Level meter stream will provide a list of input and output audio levels at regular intervals.&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///The frequency of stream notifications is a function of the audio processing sample rate. &#xD;
    ///  40sps is considered the highest sample rate.  A typical and suggested rate for the notifications will be:&lt;ul&gt;&#xD;
    ///  &lt;li&gt;16000sps -&gt; 4 Level estimates per notification - (16/sec)&lt;/li&gt;&#xD;
    ///  &lt;li&gt;24000sps -&gt; 3 Level estimates per notification - (8/sec)&lt;/li&gt;&#xD;
    ///  &lt;li&gt;48000sps -&gt; 3 Level estimates per notification - ((16/sec)&lt;/li&gt;&#xD;
    /// &lt;/ul&gt;&#xD;
    ///Audio signal levels_ are calculated in the audio driver at 16 sps. The sound level meter streaming allows for clients to get the audio level estimates without polling. Levels are in linear scale. 0 - silence. 255 - clipping. Input is input to the codec (i.e. the microphone signal), and the output is the level at the output of the codec (i.e. the earpiece or a headset&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///The client can setup the frequency of updates. The frequency of updates will be dependendent upon the underlying audio sample rate.&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///The client will receive updates every N seconds. Each update will contain M audio level samples where M is dependent on the audio sample rate. (i.e. 16kHz -&gt; 4 samples, 24kHz -&gt; 3 samples, 48kHz -&gt; 3 Samples, ...)&lt;br /&gt;&#xD;
    ///It is also possible that the client doesn&apos;t get callbacks evenly and so will get _N seconds * X &quot;realtime&quot; level estimates except where some are dropped.&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Warning_ for devices with Wi-Fi or other interference there&apos;s a chance for dropped samples. However service already provides dropped samples information in processor statistics group.&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Example_ `SoundLevelMeterStreamV1( streamId=2 (0x02), periodInMs=1000 (0x03E8), audioProcessor=Main (0x00) )` &lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///sets up the stream to produce 8 &quot;level estimates in 1000 seconds&quot; for a 40sps sample rate, and 4 &quot;level estimates in 1000 seconds&quot; for a 16sps sample rate. Again, higher sample rates will allow for higher frequency of samples. (e.g. 16000sps rate will allow for 4 level estimates per second.) &lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Protocol Specification_ &#xD;
    ///| Data | Byte Order | Type | Value | Description |&#xD;
    ///|------|------------|------|-------|-------------|&#xD;
    ///| `Stream ID` | BE | `uint8` | 0x02 | Sound Level Meter Stream Notification |&#xD;
    ///| `Flags` | BE | `uint8` |  | Flags field |&#xD;
    ///| `Stopped` | bit 0 *Flags* | `uint1` | `0x01` | Stream has stopped. |&#xD;
    ///| `Data loss` | bit 1 *Flags* | `uint1` | `0x02` | Previous data segment could not be sent (do to memory/network constraints)|&#xD;
    ///| `Length` | BE | `uint16` | 0x0002 | Length of payload |&#xD;
    ///| `Frame` | BE | `SLM Frame` |  | Sound meter readings. This field will not be present when the stream has stopped.|&#xD;
    ///</summary>
    internal class AudSoundLevelMeterStreamV1Notification : IAudSoundLevelMeterStreamV1Notification
    {
        /// <summary>
        /// Stream Id, constant value '2'
        /// </summary>
        public static IssStreamIds StreamId { get; } = IssStreamIds.AudSoundLevelMeter;



        /// <summary>
        /// Holds exactly the bytes this notification consumed, so GetBytes never returns the bytes
        /// of a following message.
        /// </summary>
        private readonly System.Collections.Generic.IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Parses one notification from the front of rawBytes and hands back whatever follows it in
        /// remainingBytes, so a caller can walk several notifications packed in one buffer.
        /// </summary>
        public AudSoundLevelMeterStreamV1Notification(System.Collections.Generic.IReadOnlyList<byte> rawBytes, out System.ArraySegment<byte> remainingBytes)
        {
            var deserialized = AudSoundLevelMeterStreamV1Notification.FromBytes(rawBytes, out remainingBytes);
            // When nothing follows, the input is kept as given; otherwise only the leading bytes
            // that this notification consumed are copied.
            if (remainingBytes.Count <= 0)
            {
                _rawBytes = rawBytes;
            }
            else
            {
                // The consumed length is the input count less the remainder's count; the
                // empty-array case is handled by the branch above.
                _rawBytes = new ArraySegment<byte>(rawBytes.Take(rawBytes.Count - remainingBytes.Count).ToArray(), 0, rawBytes.Count - remainingBytes.Count);
            }
                Stopped = deserialized.stopped;
                DataLoss = deserialized.dataLoss;
                Length = deserialized.Length;
                Frame = deserialized.frame;
        }

        /// <summary>
        /// Stream has stopped.
        /// </summary>
        public bool Stopped { get; }

        /// <summary>
        /// Previous data segment could not be sent (do to memory/network constraints)
        /// </summary>
        public bool DataLoss { get; }

        /// <summary>
        /// Length of payload
        /// </summary>
        public System.UInt16 Length { get; }

        /// <summary>
        /// Sound meter readings. This field will not be present when the stream has stopped.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<IAudSoundLevelMeterStreamV1NotificationFrame> Frame { get; }

        public System.Collections.Generic.IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// ToBytes, for AudSoundLevelMeterStreamV1Notification, is used for generating a byte encoding of the parameters. 
        /// </summary>
        /// <param name="stopped">
        /// Stream has stopped.
        ///</param>
        /// <param name="dataLoss">
        /// Previous data segment could not be sent (do to memory/network constraints)
        ///</param>
        /// <param name="frame">
        /// Sound meter readings. This field will not be present when the stream has stopped.
        ///</param>
        public static System.Collections.Generic.IReadOnlyList<byte> ToBytes(bool stopped, bool dataLoss, System.Collections.Generic.IReadOnlyList<IAudSoundLevelMeterStreamV1NotificationFrame> frame)
        {
            var payload = new System.Collections.Generic.List<byte>();

            // The stream id is written as a single byte, so it must stay within 0..255.
            payload.AddRange(((int)StreamId).ToBigEndianBytes(1));

            System.Byte flags = 0;
            // Bit 0 carries Stopped and bit 1 carries DataLoss, matching the mask tests in
            // FromBytes.
            if (stopped) { flags |= 1; }
            if (dataLoss) { flags |= 2; }
            payload.Add(flags);

            // Each frame is two bytes (input level, then output level), so three frames give a
            // Length of 6. A cast to UInt16 means more than 32767 frames would wrap.
            var Length = (System.UInt16)(frame.Count * 2);
            payload.AddRange(Length.ToBigEndianBytes(2));
            foreach (var val_0 in frame)
            {
                payload.AddRange(AudSoundLevelMeterStreamV1NotificationFrame.ToBytes(val_0.InputLevel,val_0.OutputLevel));
            }

            return payload;
        }

        /// <summary>
        /// FromBytes, for AudSoundLevelMeterStreamV1Notification, is used for deserializing a byte encoding to a set of individual parameters.
        /// </summary>
        public static (
            System.Boolean stopped,
            System.Boolean dataLoss,
            System.UInt16 Length,
            System.Collections.Generic.IReadOnlyList<IAudSoundLevelMeterStreamV1NotificationFrame> frame
        ) FromBytes(System.Collections.Generic.IReadOnlyList<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            // Layout: [0] stream id, [1] flags, [2..3] big-endian Length, then Length bytes of
            // frames. The caller must supply at least 4 bytes, as CanDeserialize(bytes) checks.
            if (bytes[0] != (int)StreamId) { throw new PiccoloProtocolCommandException("Unexpected streamId value"); }
            var stopped = (bytes[1] & 0x01) != 0;
            var dataLoss = (bytes[1] & 0x02) != 0;
            var Length = bytes.GetUInt16(2);
            // Length 0, as in a stopped stream with no frame field, gives an empty frame list
            // rather than a slice.
            var frame = AudSoundLevelMeterStreamV1NotificationFrame.ArrayFromBytes(Length > 0 ? bytes.SliceArray(4, Length) : PiccoloProtocolExtensions.EmptyByteArray);
            // Anything past the 4-byte header plus Length belongs to the next message. Example: 10
            // bytes with Length 4 leave 2 remaining bytes from offset 8.
            remainingBytes = bytes.Count > Length + 4 ? bytes.SliceArray(Length + 4, bytes.Count - (Length + 4)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (stopped, dataLoss, Length, frame);
        }

        /// <summary>
        /// CanDeserialize, for AudSoundLevelMeterStreamV1Notification, provides a way to determine whether there are enough
        /// valid bytes in the filled buffer to deserialize a complete copy of AudSoundLevelMeterStreamV1Notification.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // This check looks only at the group and a minimum argument size; the stream id and
            // the full length are not verified here.
            if (notification.GroupId != PiccoloEventGroupId.LPI) { return false; }
            if (notification.ArgumentBytes.Count < 2) { return false; }
            return true;
        }

        /// <summary>
        /// CanDeserialize, for AudSoundLevelMeterStreamV1Notification, provides a way to determine whether there are enough
        /// valid bytes in the filled buffer to deserialize a complete copy of AudSoundLevelMeterStreamV1Notification.
        /// </summary>
        public static bool CanDeserialize(System.Collections.Generic.IReadOnlyList<byte> bytes)
        {
            // Four bytes cover the header; the Length bytes of frames must also have arrived.
            if (bytes.Count < 4) { return false; }
            if (bytes.Count < 4 + bytes.GetUInt16(2)) { return false; }
            if (bytes[0] != (int)StreamId) { return false; }
            return true;
        }

        /// <summary>
        /// Returns the string representation of this AudSoundLevelMeterStreamV1Notification
        /// object.
        /// </summary>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Passing false leaves out the per-frame lines, which keeps log output short for long
        /// frame lists.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder(@"AudSoundLevelMeterStreamV1Notification(");
            sb.Append($"StreamId: {StreamId}");
            sb.Append($", Stopped: {Stopped}");
            sb.Append($", DataLoss: {DataLoss}");
            sb.Append($", Length: {Length}");
            if (includeFrames)
            {
                sb.AppendLine($", Frame: {Frame.Count}");
                for (int i = 0; i < Frame.Count; i++)
                {
                    sb.Append($"[{i}]: ");
                    sb.AppendLine(Frame[i].ToString());
                }
            }
            sb.Append(")");
            return sb.ToString();
        }
    }

    internal class AudSoundLevelMeterStreamV1NotificationFrame : IAudSoundLevelMeterStreamV1NotificationFrame
    {
        private readonly System.ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Expects a segment of exactly two bytes: input level first, then output level.
        /// </summary>
        public AudSoundLevelMeterStreamV1NotificationFrame(System.ArraySegment<byte> rawBytes)
        {
            var deserialized = AudSoundLevelMeterStreamV1NotificationFrame.FromBytes(rawBytes);
            _rawBytes = rawBytes;
                InputLevel = deserialized.inputLevel;
                OutputLevel = deserialized.outputLevel;

            // Levels are linear, from 0 for silence to 255 for clipping, and any value decoded
            // outside that range throws.
            InputLevel.ThrowIfOutOfBounds("InputLevel", 0, 255);
            OutputLevel.ThrowIfOutOfBounds("OutputLevel", 0, 255);
        }

        public System.Double InputLevel { get; }

        public System.Double OutputLevel { get; }

        /// <summary>
        /// ToBytes, for AudSoundLevelMeterStreamV1NotificationFrame, is used for generating a byte encoding of the parameters using a legacy FixedPoint method.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<byte> ToBytes(System.Double inputLevel, System.Double outputLevel)
        {
            var payload = new System.Collections.Generic.List<byte>();

            // Each level is encoded as an unsigned 8-bit value with no fractional bits, so 128.0
            // becomes the single byte 128.
            payload.AddRange(inputLevel.ToFixedPointBytes(0, 255, isSigned: false, totalIntegerBits: 8, totalFractionalBits: 0));
            payload.AddRange(outputLevel.ToFixedPointBytes(0, 255, isSigned: false, totalIntegerBits: 8, totalFractionalBits: 0));

            // Pads with zero bytes so that a frame always takes two bytes, even if an encoder
            // returned fewer.
            if (payload.Count < 2)
            {
                payload.AddRange(new System.Byte[2 - payload.Count]);
            }

            return payload;
        }

        /// <summary>
        /// FromBytes, for AudSoundLevelMeterStreamV1NotificationFrame, is used for deserializing a byte encoding to a set of individual parameters using a legacy FixedPoint method.
        /// </summary>
        public static (
            System.Double inputLevel,
            System.Double outputLevel
        ) FromBytes(System.ArraySegment<byte> bytes)
        {
            var inputLevel = bytes.GetDoubleFromFixedPointBytes(0, 0, 255, isSigned: false, totalIntegerBits: 8, totalFractionalBits: 0);
            var outputLevel = bytes.GetDoubleFromFixedPointBytes(1, 0, 255, isSigned: false, totalIntegerBits: 8, totalFractionalBits: 0);
            return (inputLevel, outputLevel);
        }

        public static IAudSoundLevelMeterStreamV1NotificationFrame[] ArrayFromBytes(System.ArraySegment<byte> bytes)
        {
            // An odd trailing byte is dropped. Example: 7 bytes give 3 frames and the last byte is
            // ignored.
            var results = new IAudSoundLevelMeterStreamV1NotificationFrame[(bytes.Count / 2)];
            var index = 0;
            for (int i = 0; i < bytes.Count; i += 2)
            {
                if ((bytes.Count - i) < 2) { break; }
                // Each frame wraps a view onto the caller's array instead of a copy, so changing
                // that array later changes what GetBytes returns.
                results[index++] = new AudSoundLevelMeterStreamV1NotificationFrame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 2));
            }

            return results;
        }

        public override bool Equals(Object obj)
        {
            // This uses the == operator, which here compares references only.
            if (this == obj) return true;
            if (!(obj is AudSoundLevelMeterStreamV1NotificationFrame another)) { return false; }
            return
                   (object.Equals(InputLevel, another.InputLevel)
                && object.Equals(OutputLevel, another.OutputLevel));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Both levels share the multiplier 397, so swapping the input and output values
                // gives the same hash. That still agrees with Equals.
                return
                    (int)0
                    ^ (InputLevel.GetHashCode() * (int)397)
                    ^ (OutputLevel.GetHashCode() * (int)397)
                ;
            }
        }

        /// <summary>
        /// Returns the string representation of this AudSoundLevelMeterStreamV1NotificationFrame
        /// object.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(@"AudSoundLevelMeterStreamV1NotificationFrame(");
            sb.Append($"InputLevel: {InputLevel}");
            sb.Append($", OutputLevel: {OutputLevel}");
            sb.Append(")");
            return sb.ToString();
        }

        public System.Collections.Generic.IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }


    }


}
