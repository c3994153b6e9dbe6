/*
 * Wraps the internal read-log command so its raw response becomes a list of numbered log records.
 * CreateCommand places the internal command inside AfsLogRecordsCommand, which keeps the file id
 * and start index. ReadLogAsync runs that wrapper through the command processor. When the
 * processor decodes the reply, the wrapper decodes the internal response first and then passes it
 * to CreateRecordsFromResponse. That method cuts the data into fixed-size records and numbers them
 * from the requested index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Proc:      000 - Class: AfsReadLogV1Command
    /// Methods:   ReadLogAsync(LogFileIds fileId, short index, ushort numRecords):AfsLogRecords
    /// </summary>
    internal class AfsReadLogV1Command : IAfsReadLogV1Command, IIsSupportedCommand
    {
        #region Constructing

        private readonly IInternalAfsReadLogV1Command _internalCommand;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        public AfsReadLogV1Command(IInternalAfsReadLogV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
        {
            _internalCommand = internalCommand;
            _commandProcessor = commandProcessor;
        }

        /// <summary>
        /// Support comes from the internal command, so this wrapper needs no capability set of its
        /// own.
        /// </summary>
        public bool IsSupported => _internalCommand.IsSupported;

        #endregion

        #region Methods

        /// <summary>
        /// The record count and size come from the response, not from the requested numRecords, so
        /// a short read gives fewer records.
        /// </summary>
        private static AfsLogRecords CreateRecordsFromResponse(LogFileIds fileId, int firstAfsLogRecordIndex, IInternalAfsReadLogV1Response internalResponse)
        {
            var recordSize = internalResponse.RecordSize;
            var recordsRead = internalResponse.RecordsRead;
            var afsLogRecords = new List<AfsLogRecord>();
            // A negative start index numbers records downward. Index -1 with three records gives
            // -1, -2, -3, and index 5 gives 5, 6, 7.
            var sign = firstAfsLogRecordIndex < 0 ? -1 : 1;
            var index = firstAfsLogRecordIndex;

            for (var i = 0; i < recordsRead; i++)
            {
                var recordData = new byte[recordSize];
                // Record i is taken from bytes i*recordSize to (i+1)*recordSize-1 of the data. The
                // data is copied to an array again on each pass.
                Array.Copy(internalResponse.Data.ToArray(), i * recordSize, recordData, 0, recordSize);
                afsLogRecords.Add(new AfsLogRecord(index, recordData));
                index = index + sign;
            }

            // The log format version is built from the response's Major and Minor fields, and the
            // file id is stored as its integer value.
            return new AfsLogRecords((int)fileId, new Version(internalResponse.Major, internalResponse.Minor), afsLogRecords);
        }

        public async Task<AfsLogRecords> ReadLogAsync(LogFileIds fileId, short index, ushort numRecords)
        {
            var response = await _commandProcessor.ExecuteCommandAsync(CreateCommand(fileId, index, numRecords)).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// numRecords goes only to the internal command; the wrapper keeps just fileId and index
        /// for numbering.
        /// </summary>
        public IPiccoloCommand<AfsLogRecords> CreateCommand(LogFileIds fileId, short index, ushort numRecords)
            => new AfsLogRecordsCommand(fileId, index, _internalCommand.CreateCommand(fileId, index, numRecords));

        #endregion

        #region Nested type: AfsLogRecordsCommand

        /// <summary>
        /// Takes service, lock flag and command bytes unchanged from the internal command and
        /// alters only decoding.
        /// </summary>
        private class AfsLogRecordsCommand : IPiccoloCommand<AfsLogRecords>, ICanDecodeResponse<AfsLogRecords>
        {
            private readonly LogFileIds _fileId;
            private readonly IPiccoloCommand<IInternalAfsReadLogV1Response> _internalCommand;
            private readonly short _index;

            public AfsLogRecordsCommand(LogFileIds fileId, short index, IPiccoloCommand<IInternalAfsReadLogV1Response> internalCommand)
            {
                _fileId = fileId;
                _internalCommand = internalCommand;
                _index = index;
            }

            public AfsLogRecords DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                // remainingBytes is whatever the internal decoder leaves; record building consumes
                // no further input.
                var internalResponse = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                return CreateRecordsFromResponse(_fileId, _index, internalResponse);
            }

            public PiccoloServiceType Service => _internalCommand.Service;
            public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
            public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
        }

        #endregion
    }
}
