using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection
{
    /// <summary>
    /// Loads injected data into a single side.
    /// </summary>
    public interface IMonauralDataInjectionAdapter<TData> : IDisposable
    {
        /// <summary>
        /// The side this adapter loads data into.
        /// </summary>
        Side Side { get; }

        void LoadMeasuredData(TData data);

        /// <summary>
        /// Removes data loaded through LoadMeasuredData.
        /// </summary>
        void ResetData();
    }
}
