using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Checks that a spectrum given to the model lies on the grid the model expects.
    /// </summary>
    public interface IModelDataValidationService
    {
        Spectrum ValidateModeledInputSpectrum(Spectrum spectrumToValidate, SpectrumDefinition expectedSpectrumDefinition, string modelDataName, bool allowNull = false);
    }
}
