/*
 * Exposes a factory, identified by Id, that asynchronously resolves image segment definitions for
 * a chosen list of conditions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IConditionalImageFactory
    {
        string Id { get; }
        Task<IReadOnlyList<IImageSegmentDefinition>> GetImageSegmentDefinitionsForProvidedConditionsAsync(IList<Condition> selectedConditions);
    }
}
