/*
 * Builds a conditional image factory from an id and the image segment definitions it draws on.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IConditionalImageFactoryProvider
    {
        IConditionalImageFactory GetConditionalImageFactory(string id, IReadOnlyList<IImageSegmentDefinition> imageSegmentDefinitions);
    }
}
