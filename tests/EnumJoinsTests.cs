using System.Runtime.CompilerServices;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.FittingReport;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Tests.SessionSerialization;
using ProFitStringEnums;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.EnumJoins
{
    /// <summary>
    /// States and names that one side gives and another asks for: each is answered under the name its caller passes.
    /// </summary>
    [Collection("TranslationContext")]
    public class EnumJoinsTests
    {
        /// <summary>
        /// The feedback canceller's undo text, the environment manager's title and the spatial awareness class ask
        /// GetSynonym for their feature's name; it gives the text their dialog, tab or header shows (it threw before).
        /// </summary>
        [Theory]
        [InlineData(Synonyms.MidFrequencyManagement, ProFitStringKeys.ID_MidFrequencyManagementSettings)]
        [InlineData(Synonyms.EnvironmentManager, ProFitStringKeys.UIToolsEnvironmentManagerTabCaption)]
        [InlineData(Synonyms.SpatialAwareness, ProFitStringKeys.A_CO_SpatialAdaptation)]
        public void ASynonymTheViewsAskForGivesItsFeaturesText(Synonyms synonym, ProFitStringKeys key)
        {
            Assert.Equal(UITranslator.GetString(key), NGTranslationUtils.GetSynonym(synonym, null));
        }

        /// <summary>
        /// Fitting: the display menu's commands set a display mode only where the fitting view answers the display setting
        /// validation, which a fitting's views ask the model for (GraphDisplayModeMediator.CanSetDisplayMode); it answered
        /// false, so the commands stayed disabled.
        /// </summary>
        [Fact]
        public void TheModelAnswersTheDisplayMenusSettingValidation()
        {
            var model = (FittingModel)RuntimeHelpers.GetUninitializedObject(typeof(FittingModel));
            Assert.True(model.SupportsFeature(FittingFeatures.GraphDisplaySettingValidation));
        }

        /// <summary>
        /// Acoustic model: File > Print's fitting report names the aid's audiogram source in its audiogram box; the source the fitting
        /// writes after in-situ audiometry (065 SetMainAudiogramMode) and the aid's own are its merged and flat ones (it threw).
        /// </summary>
        [Fact]
        public void TheFittingReportNamesTheSourcesTheAidReports()
        {
            using var product = new PiccoloAidProduct();
            var aid = product.CreateAid(product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism()));
            var instrument = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => aid), ("get_Side", _ => Side.Left));
            foreach (var (source, key) in new[] { (AudiogramSource.InSitu, ProFitStringKeys.ThresholdMerged), (AudiogramSource.Manufacturing, ProFitStringKeys.ThresholdFlat) })
            {
                aid.GetComponent<IPatientInformationFeature>().LeftAudiogramSource = source;
                Assert.StartsWith(UITranslator.GetString(key) + " ", FittingReportViewModel.GetAudiogramData(instrument)[1].Values[0].Value);
            }
        }
    }
}
