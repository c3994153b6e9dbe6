/*
 * Identifies a monitored file by full path and derives its bare file name on demand.
 */
using System.IO;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection
{
    public record MonitoredFile
    {
        public MonitoredFile(string FullPath) => this.FullPath = FullPath;

        public string FullPath { get; init; }

        public string FileName => Path.GetFileName(FullPath);
    }
}
