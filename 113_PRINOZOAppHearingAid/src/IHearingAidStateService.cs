using System.Threading.Tasks;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Changes a hearing aid to another marketed configuration of its catalog (for example another
    /// tier of the same hardware): find the configuration, check it, then carry the change out.
    /// </summary>
    public interface IHearingAidStateService : IFittingService
    {
        /// <summary>
        /// The index of the configuration with the key's marketing line and configuration id among
        /// the marketed configurations of the key's catalog; -1 when there is none.
        /// </summary>
        int IndexOfConfiguration(IMarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey);

        /// <summary>
        /// Checks the configuration at the index against the current one and, when compatible,
        /// holds it for <see cref="ContinueConfigurationChangeAsync"/>.
        /// </summary>
        CompatibilityResult ProcessConfigurationChange(int configurationIndex);

        /// <summary>
        /// Puts the configuration held by <see cref="ProcessConfigurationChange"/> in place.
        /// </summary>
        Task ContinueConfigurationChangeAsync();
    }
}
