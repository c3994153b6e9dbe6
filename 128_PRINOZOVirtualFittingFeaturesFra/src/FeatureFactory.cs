/*
 * Abstract base for feature factories that fixes the component factory's context type to
 * FeatureFactoryContext.
 */
namespace PRINOZO.VirtualFitting.Features.Framework
{
    public abstract class FeatureFactory : PRINOZO.Common.ComponentFramework.ComponentFactory<FeatureFactoryContext>
    {
        protected FeatureFactory() 
        {
        }
    }
}
