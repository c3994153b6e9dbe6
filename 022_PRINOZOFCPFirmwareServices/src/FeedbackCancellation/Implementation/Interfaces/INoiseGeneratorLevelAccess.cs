/*
 * Holds a noise-generator level with an initialized flag. The level is loaded from the aid, raised
 * in steps, and written back with an optional commit, or it is reset.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

public interface INoiseGeneratorLevelAccess
{
    bool IsInitialized { get; }

    void ResetInitialization();

    Task InitializeFromAidAsync();

    Task ResetAidToInitialValueAsync();

    Task WriteCurrentValueAsync(bool commitWrite=true);

    void IncreaseNoiseLevel();

    double NoiseGeneratorLevel { get; }
}
