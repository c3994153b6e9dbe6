/*
 * Reads the AFS directory of one side and returns one tuple per file frame. Default frames fill
 * the numeric file id, and log frames fill the log file id. Any other frame type is skipped.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskGetAfsDirectoryContents : CommunicationsTask<IEnumerable<(ushort fileId, LogFileIds logFileId, FileTypeIds afsFileTypeId)>>
  {
    public TaskGetAfsDirectoryContents(Side side) : base(side)
    {
    }

    public override bool IsWriteTask => false;

    protected override async Task<IEnumerable<(ushort fileId, LogFileIds logFileId, FileTypeIds afsFileTypeId)>> ExecuteTaskImplAsync(
      ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default)
    {
      var pc = taskDataProvider.GetPiccoloProtocolServices(Side).Programming;
      // No cancellation token is passed, so the directory read always runs to completion.
      var response = await pc.Afs.GetDirectoryV1.GetDirectoryAsync().ConfigureAwait(false);

      var files = new List<(ushort fileId, LogFileIds logFileId, FileTypeIds afsFileTypeId)>();
      foreach (var fileResponse in response.Frames)
      {
        // The field a frame does not use holds its default: log entries get file id 0, and default
        // entries get the default LogFileIds value.
        if (fileResponse is IAfsGetDirectoryV1DefaultFrame defResponse)
          files.Add((defResponse.FileId, default(LogFileIds), defResponse.FileTypeId));
        else if (fileResponse is IAfsGetDirectoryV1LogFrame logResponse)
          files.Add((default(ushort), logResponse.FileId, logResponse.FileTypeId));
      }

      return files;
    }
  }
}
