/*
 * Creates a ModeledResponseProvider from the given modeling service, product channels and input
 * level, so callers can depend on the factory interface instead.
 */
using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class ModeledResponseProviderFactory : IModeledResponseProviderFactory
    {
        public IModeledResponseProvider CreateModeledResponseProvider(IModelingResponseService modelingResponseService, IReadOnlyList<IProductChannel> productChannels, int inputLevel) => new ModeledResponseProvider(modelingResponseService, productChannels, inputLevel);
    }
}
