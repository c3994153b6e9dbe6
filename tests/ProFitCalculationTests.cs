/*
 * Runs the built ProFitCalculation program as a child process on a binary input of length-prefixed
 * double arrays, checks its output file, error file and log, and then tests the coherence and
 * prediction rules of VentAlgorithmCandidateService directly. Each ProFitCalculationTests instance
 * owns a fresh temporary folder. That folder is the child's data home for its log and also holds
 * the output and error files, and Dispose deletes it. Run requires exit code zero on every input,
 * even failing ones, so a failure shows only in the files and the log.
 */
using System.Diagnostics;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.VentRecommendation;
using PRINOZO.Fitting.Services.VentRecommendation.Implementation;
using Xunit;

namespace ProFit.Tests.ProFitCalculation
{
    /// <summary>
    /// Vent recommendation: ProFitCalculation reads a stimulus and a microphone response from its input file, computes
    /// their magnitude squared coherence with the vent recommendation's candidate service and writes it
    /// to its output file (an error file on failure). The built program is run with its local
    /// application data in a temporary folder, where its log goes.
    /// </summary>
    public class ProFitCalculationTests : IDisposable
    {
        /// <summary>
        /// Resolved next to the test binaries. ReadArrays expects its layout: for each array, an
        /// Int32 count and then that many doubles.
        /// </summary>
        private static readonly string Example = Path.Combine(AppContext.BaseDirectory, "ProFitCalculation.example.bin");
        private readonly string _folder = Directory.CreateTempSubdirectory("calc").FullName;

        private string Output => Path.Combine(_folder, "out.bin");

        private string Error => Path.Combine(_folder, "error.txt");

        public void Dispose() => Directory.Delete(_folder, true);

        private string Run(params string[] args)
        {
            // The log is expected under the data home handed to the child below, so each test
            // reads only its own log.
            var logs = Path.Combine(_folder, "Zenrovio", "ProFit", "Logs");
            Directory.CreateDirectory(logs);
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "ProFitCalculation"));
            // .NET resolves local application data from XDG_DATA_HOME on Unix, which redirects the
            // child's log into _folder.
            startInfo.Environment["XDG_DATA_HOME"] = _folder;
            foreach (var arg in args)
            {
                // ArgumentList passes each path as one argument without quoting, even when it
                // contains spaces.
                startInfo.ArgumentList.Add(arg);
            }
            using (var program = Process.Start(startInfo))
            {
                // WaitForExit returns false after two minutes, so a hung child fails the test
                // instead of blocking it.
                Assert.True(program.WaitForExit(120000));
                Assert.Equal(0, program.ExitCode);
            }
            return File.ReadAllText(Path.Combine(logs, "ProFitCalculation.log"));
        }

        /// <summary>
        /// Reads count arrays in file order. ToList forces each array before the next length is
        /// read, so the lazy Selects cannot interleave reads. A file that ends early throws
        /// EndOfStreamException.
        /// </summary>
        private static List<double>[] ReadArrays(string path, int count)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                return Enumerable.Range(0, count)
                    .Select(_ => Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadDouble()).ToList())
                    .ToArray();
            }
        }

        [Fact]
        public void ExampleInputGivesTheCoherenceOfItsStimulusAndResponse()
        {
            var log = Run(Example, Output, Error);

            var input = ReadArrays(Example, 2);
            // Computed in-process from the same two arrays, so equality shows that the program
            // passes the stimulus and response unchanged and writes the result as one array.
            var expected = VentAlgorithmCandidateService.CoherenceCalculation(input[0], input[1]);
            Assert.Equal(expected, ReadArrays(Output, 1)[0]);
            Assert.False(File.Exists(Error));
            Assert.Contains("Calculation tasks completed", log);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MissingInputOrWrongArgumentCountWritesNothing(bool threeArguments)
        {
            // True gives three arguments with a missing input, and false gives only two arguments.
            // Either way the program logs its arguments, stops before reading and creates neither
            // file.
            var log = threeArguments
                ? Run(Path.Combine(_folder, "missing.bin"), Output, Error)
                : Run(Example, Output);

            Assert.False(File.Exists(Output));
            Assert.False(File.Exists(Error));
            Assert.Contains("Command line arguments: ", log);
            Assert.DoesNotContain("Reading input data", log);
        }

        [Fact]
        public void TruncatedInputWritesTheExceptionToTheErrorFile()
        {
            var input = Path.Combine(_folder, "in.bin");
            // Keeping only the first 100 bytes cuts the input short, so reading fails. The program
            // catches the failure, writes the exception to the error file and still exits with
            // zero.
            File.WriteAllBytes(input, File.ReadAllBytes(Example).Take(100).ToArray());

            var log = Run(input, Output, Error);

            Assert.Contains("EndOfStreamException", File.ReadAllText(Error));
            Assert.Contains("Caught an exception", log);
            Assert.False(File.Exists(Output));
        }

        [Fact]
        public void InputEndingInsideTheResponseIsNotCalculatedOnZeros()
        {
            var input = Path.Combine(_folder, "in.bin");
            var example = File.ReadAllBytes(Example);
            // Dropping the final double leaves the response one value short. The read must fail
            // rather than pad the response with zeros.
            File.WriteAllBytes(input, example.Take(example.Length - sizeof(double)).ToArray());

            Run(input, Output, Error);

            Assert.Contains("EndOfStreamException", File.ReadAllText(Error));
            Assert.False(File.Exists(Output));
        }
    }

    /// <summary>
    /// The rules of the vent recommendation the calculation rests on.
    /// </summary>
    public class VentAlgorithmCandidateServiceTests
    {
        /// <summary>
        /// A fixed seed gives the same uniform values in [-1, 1) on every run.
        /// </summary>
        private static double[] Noise(int seed, int count)
        {
            var random = new Random(seed);
            return Enumerable.Range(0, count).Select(_ => random.NextDouble() * 2 - 1).ToArray();
        }

        [Fact]
        public void CoherenceIsHighForALinearlyRelatedResponseAndLowForAnUnrelatedOne()
        {
            var stimulus = Noise(1, 512);
            // A two-tap filter, 0.5·x[i] + 0.25·x[i−1], with the sample before the first taken as
            // zero. This linear relation should give coherence near one.
            var filtered = stimulus.Select((x, i) => 0.5 * x + (i > 0 ? 0.25 * stimulus[i - 1] : 0)).ToArray();

            var related = VentAlgorithmCandidateService.CoherenceCalculation(stimulus, filtered);
            var unrelated = VentAlgorithmCandidateService.CoherenceCalculation(stimulus, Noise(2, 512));

            // A 512-sample input yields 2048 coherence values.
            Assert.Equal(2048, related.Count);
            Assert.True(related.Average() > 0.8, "related " + related.Average());
            Assert.True(unrelated.Average() < 0.5, "unrelated " + unrelated.Average());
        }

        /// <summary>
        /// A stub: 21 model rows [1, row] and biases 10 and −10. Its stimulus and response are
        /// single zeros because the test's coherence delegate ignores them.
        /// </summary>
        private class MeasuredData : IVentRecommendationDataProvider, IVentRecommendationMachineLearningDataProvider
        {
            public IReadOnlyList<IReadOnlyList<double>> PredictionModelValues { get; } =
                Enumerable.Range(0, 21).Select(row => (IReadOnlyList<double>)new double[] { 1, row }).ToList();

            public IReadOnlyList<double> PredictionModelBiasValues { get; } = new double[] { 10, -10 };

            public Task<IReadOnlyList<double>> GetFeedbackCancellerStimulusAsync() => Task.FromResult<IReadOnlyList<double>>(new double[1]);

            public Task<IReadOnlyList<double>> GetMicrophoneResponseToFeedbackCancellerStimulusAsync() => Task.FromResult<IReadOnlyList<double>>(new double[1]);

            // Maximum stable gain 100 dB + channel index at the WOLA channel centers.
            public Spectrum GetMaxStableGain() => new Spectrum(Enumerable.Range(100, 26).Select(i => (double)i), SpectrumDefinition.WolaChannelCentersWithEndpoints);
        }

        [Fact]
        public async Task PredictionWeighsChannelsFiveToTwentyFiveByTheRootOfTheirCoherence()
        {
            var data = new MeasuredData();
            var service = new VentAlgorithmCandidateService(data, data);

            // The delegate stands in for the coherence calculation and returns 0.25 in every one
            // of the 2048 bins.
            var predicted = await service.GetVentAlgorithmCandidateAsync((stimulus, response) => Enumerable.Repeat(0.25, 2048).ToList());

            // Channels 5..25 hold 105..125; each is weighed by sqrt(0.25) = 0.5.
            var gains = Enumerable.Range(105, 21).Select(g => 0.5 * g).ToArray();
            // The weighted gains sum to 0.5·2415 = 1207.5, so output 0 is 10 + 1207.5 = 1217.5.
            // Output 1 is −10 + 0.5·Σ row·(105 + row) = −10 + 0.5·(22050 + 2870) = 12450.
            Assert.Equal(10 + gains.Sum(), predicted[0], 6);
            Assert.Equal(-10 + gains.Select((g, row) => g * row).Sum(), predicted[1], 6);        }

        [Fact]
        public void SignalLongerThanTheWindowIsRefused()
        {
            // One sample more than 512. Any exception type passes.
            var stimulus = Noise(1, 513);

            Assert.ThrowsAny<Exception>(() => VentAlgorithmCandidateService.CoherenceCalculation(stimulus, stimulus));
        }
    }
}
