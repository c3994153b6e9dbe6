/*
 * Builds the technical toolbox window's page view models and exposes each one as a read-only
 * property for binding. The constructor creates every page eagerly from the same FittingModel
 * instance. Dispose(bool) releases the child pages only when it is reached through Dispose(), with
 * disposing true.
 */
using ProFit.Application.MVC;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;
using ProFit.Application.TechnicalToolbox.Tools;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// View model for technical toolbox window.
    /// </summary>
    public class TechnicalToolboxViewModel : ViewModelBase
    {
        public TargetViewModel                Target                 { get; }
        public ModelingDataViewModel          ModelingData           { get; }
        public FittingFeaturesViewModel       FittingFeatures        { get; }
        public ToneGenerationViewModel        ToneGeneration         { get; }
        public ConfigurationViewModel         InstrumentConfiguration{ get; }
        public ManufacturerDataAreaViewModel  ManufacturerData       { get; }
        public FirmwareParametersViewModel    FirmwareParameters     { get; }
        public InputGainViewModel             InputGain              { get; }
        public AccessoriesViewModel           Accessories            { get; }
        public BinauralDataInjectionPageViewModel    DataInjection   { get; }
        public ToolsViewModel                 Tools                  { get; }

        /// <summary>
        /// Every page receives the same FittingModel, and none of them is created lazily, so
        /// constructing this object also constructs every page and runs all of their constructors
        /// at once.
        /// </summary>
        public TechnicalToolboxViewModel(FittingModel fittingModel)
        {
            Target = new TargetViewModel(fittingModel);
            ModelingData = new ModelingDataViewModel(fittingModel);
            FittingFeatures = new FittingFeaturesViewModel(fittingModel);
            ToneGeneration = new ToneGenerationViewModel(fittingModel);
            InstrumentConfiguration = new ConfigurationViewModel(fittingModel);
            ManufacturerData = new ManufacturerDataAreaViewModel(fittingModel);
            FirmwareParameters = new FirmwareParametersViewModel(fittingModel);
            InputGain = new InputGainViewModel(fittingModel);
            Accessories = new AccessoriesViewModel(fittingModel);
            Tools = new ToolsViewModel(fittingModel);
            DataInjection = new BinauralDataInjectionPageViewModel(fittingModel);
        }

        /// <summary>
        /// A false value means the call did not come from Dispose(), and the child view models are
        /// left untouched in that case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing) return;

            Target.Dispose();
            ModelingData.Dispose();
            FittingFeatures.Dispose();
            ToneGeneration.Dispose();
            InstrumentConfiguration.Dispose();
            ManufacturerData.Dispose();
            FirmwareParameters.Dispose();
            InputGain.Dispose();
            Accessories.Dispose();
        }
    }
}
