using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.BestFit;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetMatch;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.Main.StartFittingStateMachine;
using ProFit.Application.Main.StartFittingStateMachine.States;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Components;
using ProFit.Tests.SessionSerialization;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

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

        // Fitting: a sloping loss (10 dB HL up to 1 kHz, 45 dB HL from 3 kHz) gives a target rising with the loss, and the best
        // fit shapes the gains after it.
        [Fact]
        public void FirstFitGainsFollowTheTargetsSlope()
        {
            using var product = new PiccoloAidProduct();
            var aid = product.CreateAid(product.CreateFactory(new PCVirtualFittingServiceDiscoveryMechanism()));
            AudiogramSpectrum Levels(params int[] levels) =>
                new AudiogramSpectrum(AudiogramSpectrum.SpectrumDefinition.Frequencies.Select((frequency, i) => new AudiogramPoint(frequency, levels[i])));
            var patient = aid.GetComponent<IPatientInformationFeature>();
            patient.LeftAudiogram = new Audiogram
            {
                AirConductionThresholds = Levels(10, 10, 10, 10, 10, 20, 30, 45, 45, 45, 45),
                UncomfortableLevel = Levels(100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100),
            };
            var before = Gains(aid);

            var target = aid.GetComponent<ITargetGenerationService>().GenerateTarget(aid.GetComponent<IEnvironmentsFeature>().GetStarNormalPresetIndex(),
                new[] { 50, 65, 80, 200 }, CouplerMode.RealEarResponse, LevelUnit.EarSPL, InputStimulusType.Speech);
            // The user's best-fit preferences live under the application's configuration path, which only a Windows host gives
            // (AppPathManager builds a Windows access rule first): the defaults.
            aid.GetComponent<IBestFitService>().ApplyBestFitAndInitializeEnvironmentsToDefaults(target, TargetMatchContext.Monaural,
                BestFitPreferences.Default, patient.PatientAgeGroup);

            var after = Gains(aid);
            // The target follows the audiogram (the moderate target's channel at 4500 Hz well above the one at 500 Hz); the best
            // fit raised the 4500 Hz channel from the factory settings' 10 dB, above the 500 Hz one by the target's rise, within
            // two gain steps of 2 dB.
            var moderate = target[InputLevelCategory.Moderate].GetOutputSpectrum();
            var targetRise = moderate.Levels[14] - moderate.Levels[1];
            Assert.True(targetRise > 5, moderate.ToString("f1"));
            Assert.True(after[14] > before[14], string.Join(", ", after));
            Assert.InRange(after[14] - after[1], targetRise - 4, targetRise + 4);
        }

        // Fitting: the start's best-fit state (042 ApplyBestFitState) of a live fitting applies the first fit to a side not yet
        // fitted, an aid without CROS as a CROS receiver, and leaves out the CROS transmitter, which amplifies nothing.
        [Fact]
        public async Task TheStartAppliesTheFirstFitToEveryAidButATransmitter()
        {
            var fitted = new List<FittingSide>();
            IDeviceModel Aid(CrosDeviceType crosDeviceType)
            {
                var configuration = Answers.Create<IHearingAidConfiguration>(("get_CrosDeviceType", _ => crosDeviceType));
                var virtualAid = Answers.Create<PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid>(("get_HearingAidConfiguration", _ => configuration));
                var taskRunner = Answers.Create<ICommunicationsTaskRunner>(("ExecuteTaskAsync", _ => Task.FromResult(true)));
                var manager = Answers.Create<ICommunicationsManager>(("get_TaskRunner", _ => taskRunner));
                return Answers.Create<IDeviceModel>(("get_VirtualHearingAid", _ => virtualAid), ("get_CommunicationsManager", _ => manager));
            }

            foreach (var (crosDeviceType, getsFirstFit) in new[] { (CrosDeviceType.NotApplicable, true), (CrosDeviceType.Receiver, true), (CrosDeviceType.Transmitter, false) })
            {
                fitted.Clear();
                var aids = new Pair<IStartFittingAid>(Answers.Create<IStartFittingAid>(), Answers.Create<IStartFittingAid>());
                var stateMachine = Answers.Create<IStartFittingStateMachine>(("get_FittingSide", _ => FittingSide.Left),
                    ("get_FittingType", _ => FittingType.Normal), ("get_StartFittingAids", _ => aids),
                    ("get_ActiveDeviceModels", _ => new Pair<IDeviceModel>(Aid(crosDeviceType), null)),
                    ("get_Flags", _ => new HashSet<StartFittingStateSignals>()), ("get_StateFactory", _ => Answers.Create<IStartFittingStateFactory>()),
                    ("get_CommunicationsUI", _ => Answers.Create<ICommunicationsUI>(("ApplyInitialBestFit", args => { fitted.Add((FittingSide)args[0]); return null; }))));

                await new ApplyBestFitState(stateMachine).EnterAsync();

                Assert.Equal(getsFirstFit ? new[] { FittingSide.Left } : Array.Empty<FittingSide>(), fitted);
            }
        }

        // Fitting: leak detection of an acoustic model response that ends at 800 Hz takes the slopes of the band it has; a
        // response falling 10 dB an octave against a flat nominal one is more occluded.
        [Fact]
        public void LeakDetectionOfAResponseEndingBelowTheSlopeBandJudgesTheSlopesItHas()
        {
            var definition = new SpectrumDefinition(100, 200, 400, 800);
            var result = new PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation.LeakDetectionAlgorithm().EvaluateLeakDetection(
                new Spectrum(new double[] { 40, 30, 20, 10 }, definition), new Spectrum(new double[] { 10, 10, 10, 10 }, definition),
                PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation.LeakDetectionEarbudCondition.Normal);

            Assert.Equal(PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation.LeakDetectionResult.MoreOccluded, result);
        }

        // Stored sessions: a custom memory whose environment no memory of the parent preset has upgrades to no values, which the
        // caller awaits.
        [Fact]
        public async Task ProfessionalPresetWithoutAMatchingParentEnvironmentUpgradesToNull()
        {
            var liveDevice = Answers.Create<PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalFirmwareMetadata>(
                ("get_LogicalParameterInterfaceVersion", _ => new PRINOZO.Common.Definition.FirmwareStructures.LogicalParameterInterfaceVersion("0.3.0.0.0")));
            var upgrader = new PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation.ProfessionalPresetUpgrader(liveDevice,
                Answers.Create<PRINOZO.Common.Logging.ICategorizedLogger>());
            var customPreset = new DigitalInstrumentValues { [ParameterIdentifier.Parse("Memory1.SlowCompressorGainAtThresholdKneePoint2")] = 0 };
            var livePreset = new DigitalInstrumentValues { [PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda.MemoryEnvironments] = new List<int> { 0, 0, 0, 0, 0 } };

            var upgraded = await upgrader.UpgradeCustomPresetAsync(new PRINOZO.Common.Definition.FirmwareStructures.LogicalParameterInterfaceVersion("0.3.1.0.0"),
                customPreset, PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.CustomPresetType.Standard, livePreset, null, 3, 0);

            Assert.Null(upgraded);
        }
    }
}
