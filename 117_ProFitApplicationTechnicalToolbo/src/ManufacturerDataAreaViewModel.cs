/*
 * Builds, for each side that the fitting model's supported-side iterator yields, an audiogram view
 * model and a manufacturer-data view model, and stores them in two per-side pairs. The Left and
 * Right properties read from those pairs. A command writes the displayed audiograms back to the
 * device feature. Dispose releases the child view models before the base class.
 */
using System.Windows.Input;

using ProFit.Application.MVC;
using ProFit.Framework.Components;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.PatientInfo;

using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.TechnicalToolbox
{
    public class ManufacturerDataAreaViewModel : SideAwareViewModel
    {
        private readonly Pair<SideAudiogramViewModel> _audiogramViewModels;
        private readonly Pair<ManufacturerDataAreaSideViewModel> _manufacturerDataAreaViewModels;
        public override string Title => "Manufacturer Data Area";
        public SideAudiogramViewModel LeftAudiogram => _audiogramViewModels[FittingSide.Left];
        public SideAudiogramViewModel RightAudiogram => _audiogramViewModels[FittingSide.Right];
        public ManufacturerDataAreaSideViewModel LeftManufacturerData => _manufacturerDataAreaViewModels[FittingSide.Left];
        public ManufacturerDataAreaSideViewModel RightManufacturerData => _manufacturerDataAreaViewModels[FittingSide.Right];

        public ManufacturerDataAreaViewModel(FittingModel fittingModel)
            : base(fittingModel)
        {
            _audiogramViewModels = new();
            _manufacturerDataAreaViewModels = new();

            // Only the sides yielded here get view models. A side the iterator skips gets nothing
            // assigned in either pair.
            foreach (Side dormerex2Side in FittingModel.SupportedSide.GetSingleDormerex2SideIterator())
            {
                var fittingInstrument = FittingModel.FittingInstruments[dormerex2Side];

                // The audiogram view model is bound to the instrument's patient-information
                // feature, which is where WriteDisplayedAudiogramToFeature later writes.
                _audiogramViewModels[dormerex2Side] =
                    new SideAudiogramViewModel(fittingInstrument.VirtualHearingAid.GetComponent<IPatientInformationFeature>(), dormerex2Side);
                _manufacturerDataAreaViewModels[dormerex2Side] =
                    new ManufacturerDataAreaSideViewModel(fittingInstrument.MarketedHearingAidController.HearingAidController ?? fittingInstrument.MarketedHearingAidController.HearingAidController,
                    fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(dormerex2Side));
            }

            WriteAudiogramCommand = new DelegateCommand(WriteAudiogram);
        }

        public ICommand WriteAudiogramCommand { get; }

        /// <summary>
        /// Pushes each side's displayed audiogram to its feature. The null-conditional calls skip a
        /// side whose view model is null.
        /// </summary>
        private void WriteAudiogram(object param)
        {
            LeftAudiogram?.WriteDisplayedAudiogramToFeature();
            RightAudiogram?.WriteDisplayedAudiogramToFeature();
        }

        /// <summary>
        /// Disposes each entry the two pairs enumerate, skipping nulls, then hands off to the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (var audiogramViewModel in _audiogramViewModels)
                audiogramViewModel?.Dispose();

            foreach (var manufacturerDataAreaSideViewModel in _manufacturerDataAreaViewModels)
                manufacturerDataAreaSideViewModel?.Dispose();

            base.Dispose(disposing);
        }
    }
}
