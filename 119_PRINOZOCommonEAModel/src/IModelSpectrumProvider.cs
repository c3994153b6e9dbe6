/*
 * Supplies spectrum definitions for three model grids: the MECO grid, the input grid and the EA
 * model input grid.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public interface IModelSpectrumProvider
    {
        SpectrumDefinition GetMECOSpectrumDefinition();
        SpectrumDefinition GetInputSpectrumDefinition();
        SpectrumDefinition GetEAModelInputSpectrumDefinition();
    }
}
