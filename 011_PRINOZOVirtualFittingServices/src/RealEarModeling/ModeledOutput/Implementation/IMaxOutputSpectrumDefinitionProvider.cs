/*
 * Contract with no arguments that returns the SpectrumDefinition of channel center frequencies.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    public interface IMaxOutputSpectrumDefinitionProvider
    {
        SpectrumDefinition GetChannelCenterSpectrumDefinition();
    }
}
