/*
 * Exposes a stored Spectrum result of processing towards the ear.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public interface IModelCalculationCachedResult
    {
        Spectrum ProcessTowardsEarResult { get; }
    }
}
