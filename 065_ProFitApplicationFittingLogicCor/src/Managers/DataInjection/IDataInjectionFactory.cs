using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection
{
    /// <summary>
    /// Parses data files of a given shape and creates adapters that load the data into a hearing aid.
    /// </summary>
    public interface IDataInjectionFactory<TData>
    {
        /// <summary>
        /// Shape of data this factory handles.
        /// </summary>
        string DataShape { get; }

        string FilePattern { get; }

        /// <summary>
        /// Returns one parsed value per ear.
        /// </summary>
        IReadOnlyPair<TData> ParseDataFile(MonitoredFile filePath);

        /// <summary>
        /// Returns false when no adapter can be created for this side and hearing aid.
        /// </summary>
        bool TryCreate(Side side, IVirtualHearingAid vha, out IMonauralDataInjectionAdapter<TData> adapter);
    }
}
