/*
 * Declares one factory method that builds a modeled response provider from a modeling response
 * service, the product channels and a single input level.
 */
using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public interface IModeledResponseProviderFactory
    {
        IModeledResponseProvider CreateModeledResponseProvider(IModelingResponseService modelingResponseService, IReadOnlyList<IProductChannel> productChannels, int inputLevel);
    }
}
