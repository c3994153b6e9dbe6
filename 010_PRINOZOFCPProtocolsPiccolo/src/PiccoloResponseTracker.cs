using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     A class which encapsulates and tracks the state of a Piccolo port's current packet "fragment".
    /// </summary>
    public class PiccoloResponseTracker
    {
        private readonly ICategorizedLogger _logger;
        private readonly SetExceptionOnIncompleteResponseTasksCallback _setExceptionOnIncompleteResponseTasksCallback;

        // Data of packet response
        private byte[] _currentResponsePayloadBytes;

        // Payload bytes still expected for the current packet across fragments
        private int _remainingCurrentResponseBytesExpected;

        /// <summary>
        ///     The current Piccolo packet header being parsed and built in the underlying data buffer.
        /// </summary>
        public PacketHeader CurrentResponsePacketHeader { get; private set; }

        /// <summary>
        ///     The Piccolo protocol service type in the current response packet to parse and build.
        /// </summary>
        public PiccoloServiceType CurrentServiceType { get; private set; }

        /// <summary>
        ///     The bytes representing the response payload of the current Piccolo packet.
        /// </summary>
        public IReadOnlyList<byte> CurrentResponsePayloadBytes
        {
            get
            {
                return _currentResponsePayloadBytes;
            }
        }

        /// <summary>
        ///     Constructs a new instance of this class.
        /// </summary>
        public PiccoloResponseTracker(ICategorizedLogger logger, SetExceptionOnIncompleteResponseTasksCallback setExceptionOnIncompleteResponseTasksCallback)
        {
            // Both dependencies must be present, because every error path uses the logger and then
            // the callback.
            _logger = logger.ThrowIfNull(nameof(logger));
            // The callback is how malformed fragments fail any pending response tasks instead of
            // leaving them waiting forever.
            _setExceptionOnIncompleteResponseTasksCallback = setExceptionOnIncompleteResponseTasksCallback.ThrowIfNull(nameof(setExceptionOnIncompleteResponseTasksCallback));
        }

        /// <summary>
        ///     Initializes this instance of <see cref="PiccoloResponseTracker"/> with all necessary fields based on the current
        ///     response packet's header bytes.
        /// </summary>
        /// <param name="packetHeader">The response <see cref="PacketHeader"/> of the current response packet.</param>
        public void InitializeResponseFragmentFieldsFromHeaderBytes(in PacketHeader packetHeader)
        {
            // Calling this discards any payload that was partly built and starts a new packet from
            // this header.
            CurrentResponsePacketHeader = packetHeader;

            CurrentServiceType = CurrentResponsePacketHeader.Service;
            // A payload size of zero makes the packet complete straight after the header.
            _remainingCurrentResponseBytesExpected = CurrentResponsePacketHeader.PayloadSize;

            _currentResponsePayloadBytes = new byte[CurrentResponsePacketHeader.PayloadSize];
        }

        /// <summary>
        ///     Builds a response packet from the current packet fragment (header and payload).
        ///     Returns true if <paramref name="data"/> contained the entirety of a response packet, otherwise false.
        /// </summary>
        /// <param name="data">
        ///     The response packet fragment bytes making up the "packet" to build. May contain the bytes for both a header and a payload.
        /// </param>
        /// <returns>
        ///     True if the provided bytes in <paramref name="data"/> represent an entire response packet (with header and payload),
        ///     otherwise false.
        /// </returns>
        public bool BuildResponsePacketAndReturnTrueIfPacketIsComplete(byte[] data)
        {
            var responsePacketMutablePayloadLength = data.Length;
            // A null payload buffer means no packet is in progress, so this fragment has to start
            // with a 3-byte header.
            if (CurrentResponsePayloadBytes == null)
            {
                // Parse out a header from data received
                if (data.Length < 3)
                {
                    var loggerString = $"A new Piccolo response packet fragment contained less than {3} bytes of data, less than the size required for a packet header.";

                    _logger.Error(loggerString);

                    // Pending requests are failed with an IOException, and the tracker is then
                    // reset so the next fragment is read as a new header.
                    _setExceptionOnIncompleteResponseTasksCallback(new IOException(loggerString));

                    ResetFieldsTrackingCurrentPacketFragments();

                    return false;
                }

                // Parse out the header of the response to resize the response storage
                var packetHeader = PacketHeader.Create(data.Take(3).AsReadOnlyList());

                InitializeResponseFragmentFieldsFromHeaderBytes(packetHeader);

                // Only the bytes after the header count as payload; for example, a 10-byte first
                // fragment carries 7 payload bytes.
                responsePacketMutablePayloadLength -= 3;
            }

            // Pull out the current packet response for parsing
            if (responsePacketMutablePayloadLength > _remainingCurrentResponseBytesExpected)
            {
                var loggerString = $"A Piccolo response packet fragment contained {responsePacketMutablePayloadLength} bytes of payload, but we only expected {_remainingCurrentResponseBytesExpected} bytes.";

                _logger.Error(loggerString);

                // Overlong fragments are rejected as a whole, with no partial copy, and the
                // in-progress packet is dropped.
                _setExceptionOnIncompleteResponseTasksCallback(new IOException(loggerString));

                ResetFieldsTrackingCurrentPacketFragments();

                return false;
            }

            if (_remainingCurrentResponseBytesExpected > 0)
            {
                // This is the write position in the packet buffer; for example, a size of 20 with
                // 12 bytes still expected writes at offset 8.
                var responsePacketBuildingDataIndex = _currentResponsePayloadBytes.Length - _remainingCurrentResponseBytesExpected;
                // The payload sits at the end of the fragment, so this skips the 3 header bytes on
                // a first fragment and nothing on later fragments.
                var dataStartIndex = data.Length - responsePacketMutablePayloadLength;

                Array.Copy(data, dataStartIndex, _currentResponsePayloadBytes, responsePacketBuildingDataIndex, responsePacketMutablePayloadLength);

                _remainingCurrentResponseBytesExpected = _remainingCurrentResponseBytesExpected - responsePacketMutablePayloadLength;
            }

            // Return true if response packet is complete
            return _remainingCurrentResponseBytesExpected == 0;
        }

        /// <summary>
        ///     Resets this instance's fields related to the current packet being built with fragment.
        /// </summary>
        public void ResetFieldsTrackingCurrentPacketFragments()
        {
            // After a reset, the next fragment is treated as a new packet header, because the
            // payload buffer becomes null.
            _remainingCurrentResponseBytesExpected = 0;

            _currentResponsePayloadBytes = null;
        }

        /// <summary>
        ///     A callback delegate which may be set on an instance of <see cref="PiccoloResponseTracker"/> to react when
        ///     a Piccolo response related exception occurs while tracking the response packet.
        /// </summary>
        public delegate void SetExceptionOnIncompleteResponseTasksCallback(Exception exception, PiccoloServiceType? piccoloServiceType = default);
    }
}
