using System.Collections.Generic;
using System.Linq;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.BestFit;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetMatch;
using ProFit.Tests.SessionSerialization;
using Xunit;

namespace ProFit.Tests.FirstFit
{
    /// <summary>
    /// The first fit of an aid made by 116's factory with 020's PC discovery mechanisms, as 065's BestFitter runs it: the
    /// target of the star-normal preset for the audiogram, then the best fit that initializes the environments.
    /// </summary>
    public class FirstFitTests
    {
        private static IReadOnlyList<double> Gains(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid aid) =>
            ((IEnumerable<double>)aid.SerializationOrchestrator.Serialize(true)[ParameterIdentifier.Parse("Memory1.SlowCompressorGainAtThresholdKneePoint2")]).ToList();

        // Job 10: a sloping loss (20 dB HL up to 1 kHz, 70 dB HL from 3 kHz) gets more gain in the high channels than in the low.
        [Fact]
        public void FirstFitGivesMoreGainWhereTheLossIsLarger()
        {
            using var product = new PiccoloAidProduct();
            var aid = product.CreateAid(product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism()));
            AudiogramSpectrum Levels(params int[] levels) =>
                new AudiogramSpectrum(AudiogramSpectrum.SpectrumDefinition.Frequencies.Select((frequency, i) => new AudiogramPoint(frequency, levels[i])));
            var patient = aid.GetComponent<IPatientInformationFeature>();
            patient.LeftAudiogram = new Audiogram
            {
                AirConductionThresholds = Levels(20, 20, 20, 20, 20, 40, 50, 70, 70, 70, 70),
                UncomfortableLevel = Levels(100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100),
            };
            var before = Gains(aid);

            var target = aid.GetComponent<ITargetGenerationService>().GenerateTarget(aid.GetComponent<IEnvironmentsFeature>().GetStarNormalPresetIndex(),
                new[] { 50, 65, 80, 200 }, CouplerMode.RealEarResponse, LevelUnit.EarSPL, InputStimulusType.Speech);
            // The user's best-fit preferences live under the application's configuration path, which only a Windows host gives
            // (AppPathManager reads it through advapi32): the defaults.
            aid.GetComponent<IBestFitService>().ApplyBestFitAndInitializeEnvironmentsToDefaults(target, TargetMatchContext.Monaural,
                BestFitPreferences.Default, patient.PatientAgeGroup);

            var after = Gains(aid);
            // Channel 1 is centred on 500 Hz, channel 14 on 4500 Hz.
            Assert.True(after[14] > after[1] + 10, $"gains {string.Join(", ", after)} " + string.Join(" ", target.Select(t => t.Key + t.Value.GetOutputSpectrum().ToString("f1"))));
            Assert.True(after[14] > before[14]);
        }
    }
}
