/*
 * Checks four behaviours of the technical toolbox. The audiogram spectrum view model turns a
 * cleared level into a missing point. The parameter export writes numbers culture-independently. A
 * checkbox bound to a boolean adjustment both reads and writes its position. Exporting input-based
 * curves for a side that has no fitted instrument runs without throwing. Objects that are hard to
 * construct are built with RuntimeHelpers.GetUninitializedObject, with only the fields the code
 * under test reads filled in by reflection.
 */
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.TechnicalToolbox;
using ProFit.Application.TechnicalToolbox.Parameters;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;
using Xunit;

namespace ProFit.Tests.TechnicalToolbox
{
    /// <summary>
    /// The technical toolbox's audiogram editor and parameter export.
    /// </summary>
    public class TechnicalToolboxTests
    {
        [Fact]
        public void AClearedAudiogramLevelIsAMissingPoint()
        {
            // Two points, 500 Hz at 20 and 1000 Hz at 30, so clearing one of them leaves exactly
            // one point to compare.
            var spectrum = new AudiogramSpectrumViewModel("Air", new AudiogramSpectrum(new[] { new AudiogramPoint(500, 20), new AudiogramPoint(1000, 30) }));

            // An empty level text is what the editor gets when the user clears the cell; points
            // are found by their frequency as text.
            spectrum.Points.Single(p => p.Frequency == "500").Level = "";

            // The cleared 500 Hz point must be dropped from the rebuilt spectrum, not kept with a
            // level of zero.
            Assert.Equal(new[] { (1000, 30) }, spectrum.ToSpectrum().Points.Select(p => (p.Frequency, p.Value)));
        }

        [Fact]
        public void ParameterExportKeepsEachNumberInOneCellUnderADecimalCommaCulture()
        {
            // The current culture is kept so the finally block can put it back.
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so 1.5 formatted under the current
            // culture would read "1,5" and split into two cells with a "," delimiter.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var gain = new ParameterViewModel<double>(new ParameterIdentifier("Preset", "Gain"), "Gain", null, "", ParameterSource.SerializationOrchestrator, 1.5);

                // The Index cell stays empty for this parameter, and the value must be written
                // with a dot whatever the culture.
                Assert.Equal("Context,Name,Index,Value" + Environment.NewLine + "Preset,Gain,,1.5",
                    FirmwareParametersSideViewModel.GetDelimitedParametersWithHeaders(new[] { gain }, ","));
            }
            finally
            {
                // Restored so later tests on this thread do not run under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ACheckboxShowsTheInitialPositionOfItsAdjustment()
        {
            var adjustment = FittingServices.FittingServicesTests.Answers.Create<PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<bool>>(("get_Position", _ => true), ("get_Enabled", _ => true));

            Assert.True(new ProFit.Application.TechnicalToolbox.Entity.CheckboxPropertyViewModel(adjustment).IsChecked);
        }

        [Fact]
        public void TickingACheckboxBoundToAnAdjustmentSetsTheAdjustment()
        {
            // Only Enabled has a canned answer, so the final assertion checks the value that the
            // checkbox's setter passed on to the adjustment.
            var adjustment = FittingServices.FittingServicesTests.Answers.Create<PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<bool>>(("get_Enabled", _ => true));

            new ProFit.Application.TechnicalToolbox.Entity.CheckboxPropertyViewModel(adjustment).IsChecked = true;

            Assert.True(adjustment.Position);
        }

        [Fact]
        public void ExportingTheUnfittedSideOfAOneEarFittingExportsNothing()
        {
            var fitted = FittingServices.FittingServicesTests.Answers.Create<ProFit.Application.FittingLogicCore.IFittingInstrument>();
            var unfitted = (ProFit.Application.FittingLogicCore.IFittingInstrument)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ProFit.Application.FittingLogicCore.FittingInstrument));
            var data = (ProFit.Application.FittingLogicCore.FittingDataManager)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ProFit.Application.FittingLogicCore.FittingDataManager));
            typeof(ProFit.Application.FittingLogicCore.FittingDataManager).GetField("_fittingInstruments", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(data, new ProFit.Framework.Components.Pair<ProFit.Application.FittingLogicCore.IFittingInstrument>(unfitted, fitted));
            var model = (ProFit.Application.MVC.FittingModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ProFit.Application.MVC.FittingModel));
            // FittingDataManager is an auto-property, so its compiler-named backing field is set
            // directly on the uninitialized model.
            typeof(ProFit.Application.MVC.FittingModel).GetField("<FittingDataManager>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(model, data);

            // There is no assertion: the test passes if exporting Left returns without throwing.
            new InputGainViewModel.ExportInputBasedCurvesCommand(model, Side.Left, LevelUnit.Gain).Execute(null);
        }
    }
}
