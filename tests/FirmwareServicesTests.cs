/*
 * Tests firmware service pieces that run without a device. They cover the update step collection
 * and its bypass service, the order of update states, tone sequence limits and encodings, load
 * conditions, nonvolatile memory compression and CRC32 tracking. They also cover feedback path
 * math, mirrored parameter writes, CROS type reading and real-time data streaming. Each test class
 * stands alone. Classes that need a device interface answer it with a DispatchProxy or with the
 * Answers helper from the fitting services tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CYNORIA.FenleRel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Tones;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;
using PRINOZO.CalteVo.FirmwareServices.CROS.Implementation;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.FirmwareServices
{
    public class FirmwareUpdateStepTests
    {
        /// <summary>
        /// Minimal update step whose only variable part is the progress value it reports; its
        /// execution does nothing.
        /// </summary>
        private class Step : FirmwareUpdateStepBase
        {
            private readonly FirmwareUpdateProgress? _progress;
            public Step(FirmwareUpdateProgress? progress = null) { _progress = progress; }
            public override bool CanBeSkippedOnRecovery => false;
            public override FirmwareUpdateProgress? Progress => _progress;
            public override Task ExecuteStepAsync(IFirmwareUpdateState updateState) => Task.CompletedTask;
        }

        /// <summary>
        /// Derives from Step, so a lookup for Step matches both a Step and a RebootStep.
        /// </summary>
        private class RebootStep : Step { }

        [Fact]
        public void StepCollectionFindsReplacesAndRejectsAmbiguousSteps()
        {
            var reboot = new RebootStep();
            var steps = new FirmwareUpdateStepCollection { new Step(), reboot };

            // The lookup is by type, and only reboot is a RebootStep.
            Assert.Same(reboot, steps.GetUpdateStep<RebootStep>());
            var replacement = new RebootStep();
            // ReplaceStep puts the new step where the step of the same type stood, index 1 here.
            Assert.True(steps.ReplaceStep(replacement));
            Assert.Same(replacement, steps[1]);
            // Both entries are Step instances, so the lookup by Step is ambiguous and throws
            // rather than picking one.
            Assert.Throws<AmbiguousComponentException<Step>>(() => steps.GetUpdateStep<Step>());
        }

        [Fact]
        public void StepCollectionLeavesItselfUnchangedWhenNoStepMatches()
        {
            var steps = new FirmwareUpdateStepCollection { new Step() };

            // With no match, the lookup returns null and ReplaceStep returns false.
            Assert.Null(steps.GetUpdateStep<RebootStep>());
            Assert.False(steps.ReplaceStep(new RebootStep()));
        }

        [Fact]
        public async Task BypassServiceNumbersOnlyStepsThatReportProgress()
        {
            var steps = new FirmwareUpdateStepCollection
            {
                new Step(FirmwareUpdateProgress.BackingUpDevice),
                new Step(),
                new Step(FirmwareUpdateProgress.UpdatingFirmware)
            };

            // Null arguments are accepted here; only the step list shapes the result.
            var service = await new NullStepBypassServiceFactory().CreateAsync(null, null, steps);

            var remaining = service.RemainingSteps.ToList();
            // Progress indices count only the steps that report progress. The first and third
            // steps get 0 and 1 and the middle one gets null, while checkpoints number every step
            // 0, 1, 2.
            Assert.Equal(new int?[] { 0, null, 1 }, remaining.Select(x => x.ProgressIndex));
            Assert.Equal(new[] { 0, 1, 2 }, remaining.Select(x => x.Checkpoint));
            // This bypass service has no stored progress data to resume from.
            Assert.False(service.ProgressDataExists());
        }

        [Fact]
        public void SuccessRanksAboveEveryOtherUpdateState()
        {
            // IsGreaterThan ranks Idle below InitializationInProgress and InitializationInProgress
            // below Success, and the order is strict in the reversed case checked.
            Assert.True(FirmwareUpdateState.Success.IsGreaterThan(FirmwareUpdateState.InitializationInProgress));
            Assert.False(FirmwareUpdateState.InitializationInProgress.IsGreaterThan(FirmwareUpdateState.Success));
            Assert.True(FirmwareUpdateState.InitializationInProgress.IsGreaterThan(FirmwareUpdateState.Idle));
        }
    }

    public class ToneSequenceTests
    {
        /// <summary>
        /// Specification bound to the version one limit provider. Tones wraps each raw tone in an
        /// acoustic value pair with a no-op translator.
        /// </summary>
        private class Specification : ToneSequenceSpecification
        {
            public Specification() : base(new ToneSequenceLimitProviderV1()) { }
            public override IEnumerable<IAcousticValuePair<Tone>> Tones => RawTones.Select(t =>
                (IAcousticValuePair<Tone>)new AcousticValuePair<Tone>(AnchoredAcousticProperty.Acoustic, new NoopParameterTranslator<Tone>(), t));
        }

        [Fact]
        public void TonesOutsideTheDeviceLimitsAreRejected()
        {
            var spec = new Specification();

            // 50 Hz and 8000 Hz lie outside the version one frequency limits and are refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => spec.AddTone(50, -20));
            Assert.Throws<ArgumentOutOfRangeException>(() => spec.AddTone(8000, -20));
            // Eight tones from 500 to 1200 Hz in 100 Hz steps fill the sequence.
            for (var i = 0; i < 8; i++)
            {
                spec.AddTone(500 + i * 100, -20);
            }

            // A ninth tone breaks the count limit rather than a range, so it throws a different
            // exception and leaves the eight stored tones as they were.
            Assert.Throws<InvalidOperationException>(() => spec.AddTone(1000, -20));
            Assert.Equal(8, spec.RawTones.Count);
        }

        [Fact]
        public void VersionOneEncodingWritesEachToneAsSineGeneratorCoefficients()
        {
            // The encoder is used through a Func from specification to bytes.
            Func<ToneSequenceSpecification, byte[]> encode = new ToneSequenceEncodingV1();
            var spec = new Specification { RampDurationInMS = 10, ToneDurationInMS = 100, InterStimulusIntervalInMS = 0.5, MinSequenceCount = 3 };
            spec.AddTone(1000, -50);

            // Q15 alpha cos(2pi 1000/16000), state 10^(-12/20) sin(2pi 1000/16000), half of the
            // -38 dB scale; the tone's last byte marks the end of a sequence that does not repeat.
            Assert.Equal(new byte[]
            {
                0xbe, 0xef, 0x00, 0xcd, 0x00, 0xc7, 0x00, 0x01, 0x00, 0x01, 0x00, 0x03,
                0x76, 0x42, 0x0c, 0x4e, 0x00, 0xce, 0x00, 0x02
            }, encode(spec));
        }

        [Fact]
        public void VersionTwoEncodingWritesTheTimingHeader()
        {
            Func<ToneSequenceSpecification, byte[]> encode = new ToneSequenceEncodingV2();
            // Same timing values as the version one test but no tones, so the expected bytes hold
            // the timing header alone.
            var spec = new Specification
            {
                RampDurationInMS = 10,
                ToneDurationInMS = 100,
                InterStimulusIntervalInMS = 0.5,
                MinSequenceCount = 3
            };

            var bytes = encode(spec);

            Assert.Equal(new byte[]
            {
                0xbe, 0xee, 0xef,
                0x00, 0xcc, 0xcd,
                0x00, 0x00, 0xc7,
                0x00, 0x00, 0x11,
                0x08, 0x00, 0x00,
                0x00, 0x00, 0x03
            }, bytes);
        }
    }

    public class FirmwareLoadConditionTests
    {
        [Fact]
        public void DevelopmentSlotsMatchUnencryptedBuildsAndProductionSlotsEncryptedOnes()
        {
            // The condition value decides which build type it matches: Development matches only
            // unencrypted builds, SmurfEol only encrypted ones.
            var development = new Condition("build", "Development");
            var production = new Condition("build", "SmurfEol");

            Assert.True(development.ConditionMatchesBuildType(FirmwareEncryptionType.Unencrypted));
            Assert.False(development.ConditionMatchesBuildType(FirmwareEncryptionType.Encrypted));
            Assert.True(production.ConditionMatchesBuildType(FirmwareEncryptionType.Encrypted));
            Assert.False(production.ConditionMatchesBuildType(FirmwareEncryptionType.Unencrypted));
        }
    }

    public class ParcelizationTests
    {
        [Fact]
        public void NonvolatileMemoryCompressionEncodesRunsEscapesAndTheEndMarker()
        {
            // Five zeros form a run. The input byte 0xEB has the same value that begins each entry
            // of the expected output, so it must be escaped. The two sevens pass through as they
            // are.
            var input = new byte[] { 0, 0, 0, 0, 0, 0xEB, 7, 7 };

            var encoded = NonvolatileMemoryBlockCompressionAlgorithm.Common.CompressNonvolatileMemoryDataAsset(input);

            Assert.Equal(new byte[] { 0xEB, 0x04, 0x00, 0xEB, 0x00, 0x07, 0x07, 0xEB, 0x01 }, encoded);
        }

        [Fact]
        public void NonvolatileMemoryCompressionSplitsRunsLongerThanTheMaximum()
        {
            // A 300-byte run is longer than one entry allows, so the output holds two run entries
            // followed by the same end marker as the short case.
            var input = Enumerable.Repeat((byte)0x55, 300).ToArray();

            var encoded = NonvolatileMemoryBlockCompressionAlgorithm.Common.CompressNonvolatileMemoryDataAsset(input);

            Assert.Equal(new byte[] { 0xEB, 0xFF, 0x55, 0xEB, 43, 0x55, 0xEB, 0x01 }, encoded);
        }
    }

    public class ChecksumTests
    {
        [Fact]
        public void PrependedAndConcatenatedPiecesGiveTheChecksumOfTheWholeData()
        {
            var first = new byte[] { 1, 2, 3, 4, 5 };
            var second = new byte[] { 9, 8, 7 };
            // The reference: the CRC32 of all eight bytes taken in one append.
            var whole = new Crc32ChecksumTracker();
            whole.AppendDataAndUpdateChecksum(first.Concat(second).ToArray());

            var prepended = new Crc32ChecksumTracker();
            prepended.AppendDataAndUpdateChecksum(second);
            // Prepending the first five bytes after the last three were appended must give the
            // same CRC as appending them in order.
            prepended.PrependDataAndUpdateChecksum(first);
            var tail = new Crc32ChecksumTracker();
            tail.AppendDataAndUpdateChecksum(second);
            var concatenated = new Crc32ChecksumTracker();
            concatenated.AppendDataAndUpdateChecksum(first);
            // Concatenation needs the second piece's length as well as its checksum, here 3 bytes.
            concatenated.ConcatenateChecksums(tail.CurrentChecksum, second.Length);

            Assert.Equal(whole.CurrentChecksum, prepended.CurrentChecksum);
            Assert.Equal(whole.CurrentChecksum, concatenated.CurrentChecksum);
            // The length counts both pieces: 5 + 3 = 8.
            Assert.Equal(8, prepended.ChecksummedDataLength);
        }
    }

    public class FeedbackPathCalculationTests
    {
        [Fact]
        public void ConvolutionGivesTheFullLinearResult()
        {
            // A full convolution of two 3-sample inputs has 3 + 3 - 1 = 5 samples. For example,
            // the third is 1 * 0.5 + 2 * 1 + 3 * 0 = 2.5.
            DoubleVector result = Convolution.Convolve(new double[] { 1, 2, 3 }, new double[] { 0, 1, 0.5 });

            // Rounding to nine places keeps floating point error out of the comparison.
            Assert.Equal(new[] { 0, 1, 2.5, 4, 1.5 }, result.Value.Select(x => Math.Round(x, 9)));
        }

        [Fact]
        public void AnImpulseResponseIsValidOnlyWhenItReproducesTheResponse()
        {
            // A fixed seed makes the random stimulus the same on every run.
            var random = new Random(3);
            DoubleVector stimulus = Enumerable.Range(0, 64).Select(_ => random.NextDouble() - 0.5).ToArray();
            DoubleVector impulseResponse = new double[] { 0.5, 0.25, -0.125 };
            // The response is the stimulus filtered exactly by the three taps below, with samples
            // before the start taken as zero, so the true impulse response reproduces it
            // completely.
            DoubleVector response = Enumerable.Range(0, 64)
                .Select(n => 0.5 * stimulus[n] + (n > 0 ? 0.25 * stimulus[n - 1] : 0) - (n > 1 ? 0.125 * stimulus[n - 2] : 0)).ToArray();

            CYNORIA.FenleRel.TalnomexVersion2.Talnomex.EvaluateImpulseResponse(stimulus, response, impulseResponse, out var erle, out var valid);
            // The same shape at a fifth of the size (0.1 = 0.5 * 0.2) reproduces the response
            // poorly and must be judged invalid.
            CYNORIA.FenleRel.TalnomexVersion2.Talnomex.EvaluateImpulseResponse(stimulus, response, new double[] { 0.1, 0.05, -0.025 }, out var wrongErle, out var wrongValid);

            // The fit comes back as an erle figure and a validity flag given as a double, 1.0 or
            // 0.0.
            Assert.True(erle > 60);
            Assert.Equal(1.0, valid);
            Assert.True(wrongErle < 5);
            Assert.Equal(0.0, wrongValid);
        }

        [Fact]
        public void CalibrationFiguresComeFromTheMeasuredCurves()
        {
            // A 6 dB gain in every summed bin (all but bins 0, 1 and the last) is a mean improvement of 6 dB.
            DoubleVector off = new double[24];
            DoubleVector on = Enumerable.Repeat(6.0, 24).ToArray();
            // The third argument sets the comparison's precision to nine decimal places.
            Assert.Equal(6.0, CYNORIA.FenleRel.TalnomexVersion2.Talnomex.CalculateOverallMsgImprovement(off, on), 9);
            // A silent measurement has no peak to centre on: its bulk delay is 0.
            Assert.Equal(0u, CYNORIA.FenleRel.TalnomexVersion2.Talnomex.EstimateBulkDelayCentroid(new DoubleVector(64)));
        }
    }

    public class MirroringParameterWriterTests
    {
        /// <summary>Records the calls made on a digital parameter access.</summary>
        public class RecordingAccess : DispatchProxy
        {
            /// <summary>
            /// Every call on the proxy, in order, with the method name and the arguments as passed.
            /// </summary>
            public List<(string Name, object[] Args)> Calls { get; } = new();

            /// <summary>
            /// DispatchProxy.Create returns an instance of the proxy class that also implements the
            /// interface, so the same object serves as the access and, cast back, as its record.
            /// </summary>
            public static (IDigitalParameterAccess Access, RecordingAccess Record) Create()
            {
                var access = Create<IDigitalParameterAccess, RecordingAccess>();
                return (access, (RecordingAccess)(object)access);
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add((targetMethod.Name, args));
                // Task-returning methods get a completed task so that awaits finish; every other
                // method gets null.
                return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
            }
        }

        [Fact]
        public async Task UpdateValuesGoToBothMirrorHalvesOfBothAccessesAndOnlyTheTargetCommits()
        {
            var (target, targetRecord) = RecordingAccess.Create();
            var (source, sourceRecord) = RecordingAccess.Create();
            var values = new DigitalInstrumentValues { [new ParameterIdentifier("MDA_AidState")] = 8u };

            // The writer gets the source access as well; throwOnReadOnly and verify are passed
            // through.
            await new MirroringParameterWriter(target).WriteAndCommitValuesAsync(values, source, throwOnReadOnly: false, verify: true);

            // The target sees a write and then a commit. verify: true reaches the commit as its
            // first argument.
            Assert.Equal(new[] { "WriteValues", "CommitWritesAsync" }, targetRecord.Calls.Select(c => c.Name));
            Assert.Equal(new object[] { values, MirroredParameterOption.MirrorToBothWhenAvailable, false }, targetRecord.Calls[0].Args);
            Assert.Equal(true, targetRecord.Calls[1].Args[0]);
            // The source gets the same values with the same mirror option, but its writes are
            // never committed.
            Assert.Equal(new object[] { values, MirroredParameterOption.MirrorToBothWhenAvailable, false }, sourceRecord.Calls.Single().Args);
        }
    }

    public class CrosDeviceTypeTests
    {
        /// <summary>Answers reads of one stored CROS type text and records the writes.</summary>
        public class CrosAid : DispatchProxy
        {
            /// <summary>
            /// The text that ReadValuesAsync returns for the CROS type parameter; the test changes
            /// it between reads.
            /// </summary>
            public string CrosType { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    // Contains always answers false. Any method other than these two throws with
                    // its own name, so an unexpected call fails the test.
                    case "Contains":
                        return false;
                    case "ReadValuesAsync":
                        return Task.FromResult(new DigitalInstrumentValues { [PiccoloCrosDeviceTypeAccess.CrosTypeParameterIdentifier] = CrosType });
                    default:
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        [Fact]
        public void PiccoloCrosTypeTextMapsToTheCrosRolesAndUnknownTextIsRejected()
        {
            var access = DispatchProxy.Create<IDigitalParameterAccess, CrosAid>();
            var aid = (CrosAid)(object)access;
            // The same proxy class answers the status command. Only the parameter access gets a
            // stored type text, through the container below.
            var crosAccess = new PiccoloCrosDeviceTypeAccess(DispatchProxy.Create<INfmiGetStatusV1Command, CrosAid>());
            // The container hands the parameter access to crosAccess as a dependency before the
            // first read.
            new DependencyResolvingContainer(new object[] { access }).BuildDependentCollection(new object[] { crosAccess }, null, null);

            // Each of the three known type texts maps to one CROS role; any other text throws.
            aid.CrosType = "WiCrosTx";
            Assert.Equal(CrosDeviceType.Transmitter, crosAccess.GetCrosDeviceType());
            aid.CrosType = "WiCrosRx";
            Assert.Equal(CrosDeviceType.Receiver, crosAccess.GetCrosDeviceType());
            aid.CrosType = "HearingAid";
            Assert.Equal(CrosDeviceType.HearingAidOnly, crosAccess.GetCrosDeviceType());
            aid.CrosType = "Bimodal";
            Assert.Throws<InvalidOperationException>(() => crosAccess.GetCrosDeviceType());
        }
    }

    public class RealTimeDataReaderTests
    {
        // The aid streams real-time data from the reader's first read; once the reader is disposed after several
        // reads, the streaming stops.
        [Fact]
        public void AReaderDisposedAfterSeveralReadsStopsTheAidsStreaming()
        {
            var starts = 0;
            var stops = 0;
            // The start and stop callbacks count how often the aid is told to stream. The data
            // callback returns 64 zero bytes.
            var access = new RealTimeDataAccess(() => starts++, () => stops++, () => new byte[64], 64);
            DependencyResolver.Resolve(new object[] { access }, new object[] { DiscardCategorizedLogger.Common, Answers.Create<IFirmwareConfigurationCommand>() });
            // The protocol answers the reader's component lookup with this access, so the reader
            // streams through it.
            var reader = new RealTimeDataReaderForRoxo(Answers.Create<IProtocol>(("GetComponent<RealTimeDataAccess>", _ => access)), 3, DiscardCategorizedLogger.Common);

            reader.ReadRealTimeData();
            reader.ReadRealTimeData();
            reader.Dispose();

            // Exactly one start and one stop: the second read does not start the streaming again.
            Assert.Equal((1, 1), (starts, stops));
        }
    }
}
