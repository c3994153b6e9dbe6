using System.Text.Json;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core.StatisticsCollector
{
    /// <summary>A source of statistics the collector refreshes, resets and dumps per session.</summary>
    internal interface IStatisticsSource
    {
        void Reset();

        Task PullStatistics();

        string GetUserReadableStats();

        JsonElement GetRawSerializedStats();
    }
}
