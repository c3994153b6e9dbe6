/*
 * Drives the fitting simulator and a networked fitting system through their event-based API and
 * turns each reply into a return value. Every request follows the same order: a handler is
 * subscribed, the request is sent and must report true, and the test blocks until the matching
 * event arrives or ten seconds pass. The tests cover the equipment each model reports, speech
 * mapping configurations and results, client data, the error raised for an unknown model or a
 * dropped connection, and how sent error codes split between server and application errors.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gallavia.Common;
using Gallavia.Exceptions;
using Gallavia.FittingSimulator;
using Gallavia.Speechmap;
using Xunit;

namespace ProFit.Tests.Gallavia
{
    /// <summary>
    /// Speech mapping through the program's own fitting simulator (the stand-in for a real-ear
    /// measurement system that the program offers beside the networked ones). Its results come back
    /// on worker threads through events.
    /// </summary>
    public class GallaviaTests
    {
        /// <summary>
        /// The longest wait for any one event before the test fails.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Subscribes before starting, so an event raised at once cannot be missed; the start call
        /// must return true.
        /// </summary>
        private static T Await<T>(Action<EventHandler<T>> subscribe, Func<bool> start)
        {
            // Continuations run asynchronously, so completing the task never runs waiting code on
            // the thread that raised the event.
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps only the first event; later ones of the same kind are ignored,
            // and the handler is never removed.
            subscribe((_, value) => result.TrySetResult(value));
            Assert.True(start());
            Assert.True(result.Task.Wait(Wait), "no event in time");
            // Result does not block here, because the wait above has already seen the task
            // complete.
            return result.Task.Result;
        }

        /// <summary>
        /// Creates a simulator for the model and waits for its server info, which describes the
        /// equipment.
        /// </summary>
        private static (FittingSimulator simulator, IEquipment equipment) Simulator(string model)
        {
            var simulator = new FittingSimulator(model);
            var equipment = Await<IEquipment>(h => simulator.onServerInfo += h, simulator.getServerInfo);
            return (simulator, equipment);
        }

        [Fact]
        public void SimulatedSpeechmapMeasuresTheSideAsked()
        {
            var (simulator, equipment) = Simulator("Verifit2");
            // The model name given is reported back as a short symbol, compared without regard to
            // case.
            Assert.Equal("vf2", equipment.model.symbol.name.ToLowerInvariant());
            Assert.True(simulator.IsApplicationAvailable_ProbeGUIDE());

            ISpeechmap speechmap = simulator.getSpeechmap();
            var configs = Await<ISpeechmapConfigs>(h => speechmap.onSpeechmapConfigs += h, () => speechmap.getAppConfigurations(false));
            // Exactly two modes, in this order.
            Assert.Equal(new[] { "rem", "srem" }, configs.modes.Select(m => m.key));
            Assert.Contains(configs.sides, s => s.key == "both");

            IMode onEar = configs.modes.Single(m => m.key == "rem");
            ISide left = configs.sides.Single(s => s.key == "left");
            // Measures the on-ear mode for the left side only, with the first test number offered.
            var results = Await<IMeasurementResults>(h => speechmap.onMeasurementResults += h,
                () => speechmap.getTestResults(onEar, left, configs.testnumbers.First()));
            Assert.NotEmpty(results.left_targets.points);
            // InRange is inclusive, so every left target must lie from 35 to 84 dB.
            Assert.All(results.left_targets.points, p => Assert.InRange(p.dB, 35, 84));
            // Nothing is measured for the side that was not asked.
            Assert.Null(results.right_targets);
            Assert.Null(results.right_aidedsii);

            var equalized = Await<IEqualizedResults>(h => speechmap.onEqualized += h, () => speechmap.isEqualized(onEar, left));
            Assert.True(equalized.binaural);
        }

        [Fact]
        public void FirstModelOffersNoBothSideNorProbeGuideNorBinauralEqualization()
        {
            var (simulator, _) = Simulator("VF1");
            Assert.False(simulator.IsApplicationAvailable_ProbeGUIDE());

            ISpeechmap speechmap = simulator.getSpeechmap();
            var configs = Await<ISpeechmapConfigs>(h => speechmap.onSpeechmapConfigs += h, () => speechmap.getAppConfigurations(false));
            Assert.DoesNotContain(configs.sides, s => s.key == "both");
            // The first offered mode and side are used, since this model offers no both side.
            var equalized = Await<IEqualizedResults>(h => speechmap.onEqualized += h, () => speechmap.isEqualized(configs.modes[0], configs.sides[0]));
            Assert.False(equalized.binaural);
        }

        [Fact]
        public void UnknownModelReportsAnUnavailableConnection()
        {
            var simulator = new FittingSimulator("other");
            // An unknown model answers the server-info request with a server exception instead of
            // server info.
            var error = Await<ServerException>(h => simulator.onServerException += h, simulator.getServerInfo);
            Assert.Equal(ErrorEnum.ConnectionUnavailable, error.Error);
        }

        [Fact]
        public void EachCurveOfASimulatedClientHoldsOnlyItsOwnPoints()
        {
            ISpeechmap speechmap = Simulator("VF2").simulator.getSpeechmap();
            Await<ISpeechmapConfigs>(h => speechmap.onSpeechmapConfigs += h, () => speechmap.getAppConfigurations(false));
            // Client data is requested only after the configurations have arrived.
            var client = Await<Prescription>(h => speechmap.onGetClientData += h, speechmap.getClientData);

            foreach (var ear in new[] { client.assessment.LeftAudiometry, client.assessment.RightAudiometry })
            {
                // The output limit is one level throughout; the ears' real-ear curves are drawn apart.
                Assert.Single(ear.nhlehl.points.Select(p => p.dB).Distinct());
                // The splthreshold and splucl curves of each ear must not carry the same levels.
                Assert.NotEqual(ear.splthreshold.points.Select(p => p.dB), ear.splucl.points.Select(p => p.dB));
            }
        }

        /// <summary>A measurement system that closes the connection before its reply ends is reported unavailable.</summary>
        [Fact]
        public void AConnectionClosedBeforeTheReplyEndsIsReportedUnavailable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Accepts one connection, reads once and disposes it, closing the connection with
                // no reply sent; the task is not awaited.
                _ = Task.Run(() =>
                {
                    using var connection = listener.AcceptTcpClient();
                    connection.GetStream().Read(new byte[1024]);
                });
                // global:: is needed because, inside this test namespace, the bare first name
                // would resolve to the enclosing namespace.
                var system = global::Gallavia.FittingSystem.FittingSystem.getFittingSystem(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, "key");
                var error = Await<ServerException>(h => system.onServerException += h, system.getServerInfo);
                Assert.Equal(ErrorEnum.ConnectionUnavailable, error.Error);
            }
            finally
            {
                // Stopped in finally, so the port is released even when an assertion fails.
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(ErrorEnum.InvalidCommand, true)]
        [InlineData(ErrorEnum.Uncalibrated, false)]
        public void ErrorCodesSentToTheSpeechmapComeBackAsServerOrApplicationErrors(ErrorEnum code, bool asServerError)
        {
            ISpeechmap speechmap = Simulator("VF2").simulator.getSpeechmap();
            // One task serves both handlers, so whichever exception event comes first decides the
            // result.
            var raised = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
            speechmap.onServerException += (_, e) => raised.TrySetResult(e);
            speechmap.onApplicationException += (_, e) => raised.TrySetResult(e);

            // sendErrorCode must return true for the code to count as sent.
            Assert.True(speechmap.sendErrorCode(code));
            Assert.True(raised.Task.Wait(Wait));
            // InvalidCommand arrives as a ServerException and Uncalibrated as an application
            // exception, and either one carries the code that was sent.
            Assert.Equal(asServerError, raised.Task.Result is ServerException);
            // Qualified with global:: so the name resolves neither to the enclosing namespace nor
            // to the ApplicationException of System.
            Assert.Equal(code, raised.Task.Result is ServerException s ? s.Error : ((global::Gallavia.Exceptions.ApplicationException)raised.Task.Result).Error);
        }
    }
}
