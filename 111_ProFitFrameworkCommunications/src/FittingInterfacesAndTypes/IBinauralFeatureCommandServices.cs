/*
 * Exposes the feature command agent used for binaural feature commands.
 */
using ProFit.Framework.Communications.TasksAndTaskRunner;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IBinauralFeatureCommandServices
{
    FeatureCommandAgent FeatureCommandAgent { get; }
}
