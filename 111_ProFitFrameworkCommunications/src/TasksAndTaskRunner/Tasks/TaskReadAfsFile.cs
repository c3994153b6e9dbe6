/*
 * Reads a byte range of a file from the device's AFS storage with the Piccolo AfsReadV1 command.
 * The protocol comes from the side's current device connection. Without a connection the task
 * returns null. With a protocol that is not Piccolo, or one that lacks the command, it throws.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskReadAfsFile : CommunicationsTask<byte[]>
    {
        /// <summary>
        /// File id, type, partition choice, offset and length are handed to ReadAsync unchanged.
        /// </summary>
        private readonly ushort _fileId;
        private readonly FileTypeIds _fileTypeIds;
        private readonly bool _readActivePartition;
        private readonly uint _offset;
        private readonly uint _length;

        public TaskReadAfsFile(Side side, ushort fileId, FileTypeIds fileTypeIds, bool readActivePartition, uint offset, uint length)
            : base(side)
        {
            _fileId = fileId;
            _fileTypeIds = fileTypeIds;
            _readActivePartition = readActivePartition;
            _offset = offset;
            _length = length;
        }

        /// <summary>Reads the whole file of the active partition: from its start, the largest length the frame carries.</summary>
        public TaskReadAfsFile(Side side, ushort fileId, FileTypeIds fileTypeIds)
            : this(side, fileId, fileTypeIds, true, 0, 0xFFFFFF)
        {
        }

        public override bool IsWriteTask => false;

        protected override async Task<byte[]> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = new CancellationToken())
        {
            // A missing connection yields a null protocol, which leads to the null return below
            // rather than an exception, so callers must handle a null array.
            IProtocol? protocol = taskDataProvider.GetDeviceModel(Side).DeviceConnectionManager.DeviceConnection?.Protocol;

            if (protocol != null)
            {
                if (protocol is IPiccoloProtocol piccoloProtocol)
                {
                    IAfsReadV1Command readV1 = piccoloProtocol.Services.Programming.Afs.ReadV1;

                    if (readV1.IsSupported)
                    {
                        return await readV1.ReadAsync(_fileId, _fileTypeIds, _readActivePartition, _offset, _length).ConfigureAwait(false);
                    }
                }

                // The same exception covers both a non-Piccolo protocol and a Piccolo protocol
                // whose ReadV1 is not supported.
                throw new System.InvalidOperationException($"{nameof(IAfsReadV1Command)} is not supported on this device.");
            }

            return null!;
        }
    }
}
