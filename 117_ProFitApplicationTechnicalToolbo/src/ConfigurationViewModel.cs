/*
 * Exposes one ConfigurationSideViewModel per fitted side to the configuration view under a fixed
 * title. The constructor walks the supported sides and builds each side's model from that side's
 * virtual hearing aid, marketed configuration and fitting instrument.
 */
namespace ProFit.Application.TechnicalToolbox
{
    using ProFit.Application.MVC;
    using Framework.Components;
    using Framework.Utils;

    /// <summary> View model for the ConfigurationView </summary>
    public class ConfigurationViewModel : SideAwareViewModel
    {
        /// <summary>
        /// Holds the per-side view models; a side not produced by the iterator gets no view model
        /// here.
        /// </summary>
        private readonly Pair<ConfigurationSideViewModel> _instrumentConfigurationViewModels;
        /// <inheritdoc />
        public override string Title => "Instrument Configuration";

        /// <summary> Instrument config view model for left instrument </summary>
        public ConfigurationSideViewModel LeftInstrumentConfiguration => _instrumentConfigurationViewModels.Left;

        /// <summary> Instrument config view model for right instrument </summary>
        public ConfigurationSideViewModel RightInstrumentConfiguration => _instrumentConfigurationViewModels.Right;

        /// <inheritdoc />
        public ConfigurationViewModel(FittingModel fittingModel) : base(fittingModel)
        {
            _instrumentConfigurationViewModels = new Pair<ConfigurationSideViewModel>();
            // GetSingleSideIterator yields the individual sides contained in the supported side,
            // so a one-sided fitting creates one view model.
            foreach (var fittingSide in FittingModel.SupportedSide.GetSingleSideIterator())
            {
                // The marketed configuration is resolved from the side's configuration key each
                // time this constructor runs.
                var config = FittingModel.SideContexts[fittingSide].MarketedHearingAidController.MarketedHearingAidConfigurationKey
                    .GetMarketedConfiguration();
                // The fitting instrument for the side is passed through as is; when it is null,
                // the side model shows no live device rows.
                _instrumentConfigurationViewModels[fittingSide] = new ConfigurationSideViewModel (FittingModel.SideContexts[fittingSide].VirtualHearingAid, config, FittingModel.FittingInstruments[fittingSide]);
            }
        }
    }
}
