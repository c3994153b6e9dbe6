/*
 * Factory that, for the same contexts as the four segment stages and calculations, creates a new
 * FourSegmentModelSpectrumProvider on every call as the IModelSpectrumProvider component.
 */
using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.Implementation.Factory
{
    /// <summary>
    /// Creates the spectrum grids of the four segment model.
    /// </summary>
    public class FourSegmentModelSpectrumProviderFactory : ComponentFactory<EAModelCreationContext>
    {
        public override bool IsComponentSupportedFor(EAModelCreationContext context) => FourSegmentModelStagesFactory.IsFourSegmentModelFor(context);

        public override Type ComponentType => typeof(IModelSpectrumProvider);

        public override object CreateComponent(EAModelCreationContext context) => new FourSegmentModelSpectrumProvider();
    }
}
