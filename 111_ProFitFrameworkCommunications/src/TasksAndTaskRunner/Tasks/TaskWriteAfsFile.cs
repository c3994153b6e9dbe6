/*
 * Writes a block of bytes into a file on one side's device through the version 1 AFS write service
 * of the Piccolo protocol. The file id, file type, partition flag, offset and data are fixed at
 * construction and passed through unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.RemoteProgramming.Data;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskWriteAfsFile : CommunicationsTask
    {
        #region Constructor

        public TaskWriteAfsFile(PRINOZO.Common.ComponentFramework.Data.Side side, ushort fileId, FileTypeIds fileTypeIds, bool readActivePartition, uint offset, byte[] data)
            : base(side)
        {
            _fileId = fileId;
            _fileTypeIds = fileTypeIds;
            _readActivePartition = readActivePartition;
            _offset = offset;
            _data = data;
        }

        #endregion

        #region Overrides

        public override bool IsWriteTask
        {
            get { return true; }
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var protocol = taskDataProvider.GetDeviceModel(Side).DeviceConnectionManager.DeviceConnection.Protocol as IPiccoloProtocol;
            // The as cast gives null for a connection that does not use the Piccolo protocol, and
            // the task then ends without writing and without failing.
            if (protocol != null)
            {
                var afsWrite = protocol.Services.Programming.Afs.WriteV1;
                // A Piccolo device that lacks this service version makes the task fail with
                // InvalidOperationException rather than skip the write.
                if (afsWrite.IsSupported)
                {
                    await afsWrite.WriteAsync( _fileId, _fileTypeIds, _readActivePartition, _offset, _data).ConfigureAwait(false);
                }
                else
                {
                    throw new InvalidOperationException("IAfsReadV1Command is not supported on this device.");
                }
            }
        }

        #endregion

        #region Private Data

        private readonly ushort _fileId;
        private readonly FileTypeIds _fileTypeIds;
        private readonly bool _readActivePartition;
        private readonly uint _offset;
        /// <summary>
        /// Holds the caller's array itself, so changes the caller makes to it before the task runs
        /// are what get written.
        /// </summary>
        private readonly byte[] _data;

        #endregion
    }
}
