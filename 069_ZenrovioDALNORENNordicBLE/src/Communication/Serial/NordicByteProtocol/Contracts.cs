/*
 * IWireStructure is the serialization contract: a type reports its byte size, writes itself into
 * memory and reads itself back from memory or a span at an offset. IErrorReport is one such
 * structure. It carries a code, a flag saying what kind of feedback follows, the feedback length
 * and the feedback bytes.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.Discovery;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    public interface IWireStructure
    {
        int WireSizeInBytes { get; }

        int FillToBuffer(System.Memory<byte> buf, int offset = 0);

        void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0);

        void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0);
    }

    public interface IErrorReport : IWireStructure
    {
        ushort           error_code { get;  }
        ha_error_flags   error_flag { get;  }
        byte             reserved   { get;  }
        ushort           feedback_len { get;  }
        IReadOnlyList<byte> feedback { get; }
    }
}
