using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
    /// <summary>
    /// Converts an input stimulus onto the input layout of the electro-acoustic model.
    /// </summary>
    public interface IInputStimulusConverter
    {
        Spectrum ConvertInputToElectroAcousticModelCompliantSpectrum(Spectrum inputSpectrum, IModelSpectrumProvider modelSpectrumProvider, IChannelConfiguration channelConfiguration, IApplicationCache applicationCacheOverride = null);
    }
}
