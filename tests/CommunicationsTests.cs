/*
 * Exercises the communications layer against small hand-made fakes. Reconnection plans are driven
 * by a recording retry handler and a plan manager. Aid identity is read through a reflection proxy
 * that stands in for digital parameter access, and a BLE bond store runs on a temporary copy of a
 * database file. A programmer state is checked for noticing a connection made while it subscribes.
 * A second class builds an active programmer over a discovered wired programmer with a fake aid on
 * its left channel, waits for it to be ready, runs tasks through its runner and then closes the
 * aid connection before shutting the programmer down. A third class covers connect timers, a
 * simulated audiometer's tones, parameter write monitors and the advertisement reporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.BleBondManagement.Data.SQLite;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.DirectParameterAccess;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using Xunit;

namespace ProFit.Tests.Communications
{
    public class CommunicationsTests
    {
        /// <summary>The user's answer to "keep reconnecting?", as the communications UI gives it.</summary>
        private sealed class RetryHandler : IDefaultReconnectionPlanRetryHandler
        {
            /// <summary>
            /// Records each question in call order as (isInitialAttempt, side), so a test can check
            /// how often the plan asked and with which initial-attempt flag.
            /// </summary>
            public readonly List<(bool initial, FittingSide side)> Asked = new();

            /// <summary>
            /// Given for every question; a test changes it between calls to change the answer from
            /// then on.
            /// </summary>
            public bool Answer { get; set; } = true;

            public bool ShouldRetryReconnection(bool isInitialAttempt, FittingSide side, CancellationToken cancellationToken)
            {
                Asked.Add((isInitialAttempt, side));
                return Answer;
            }
        }

        /// <summary>The device model's side of the plan hand-over.</summary>
        private sealed class PlanManager : IReconnectionPlanManager
        {
            /// <summary>
            /// The last plan handed over through UseAlternateReconnectionPlan; null until some plan
            /// hands over.
            /// </summary>
            public IReconnectHearingAidPlan ReconnectionPlan { get; private set; }

            /// <summary>
            /// Set once RestoreDefaultReconnectionPlan is called and never reset, so one manager
            /// shared by several plans records whether any of them fell back to the default.
            /// </summary>
            public bool RestoredDefault { get; private set; }

            public void UseAlternateReconnectionPlan(IReconnectHearingAidPlan plan) => ReconnectionPlan = plan;

            public void RestoreDefaultReconnectionPlan() => RestoredDefault = true;

            /// <summary>
            /// The accessors keep no handler, so nothing subscribed here is ever raised.
            /// </summary>
            public event EventHandler ReconnectionPlanChanged { add { } remove { } }

            public bool IsPerformingSilentReconnect => false;
        }

        [Fact]
        public async Task DefaultPlanAsksTheUserOnceAsInitialAttemptPerReconnectCycleAndReportsThePendingRetry()
        {
            var handler = new RetryHandler();
            var plan = new DefaultReconnectHearingAidPlan(Side.Right, handler);

            // FireReconnectingEvent opens a reconnect cycle. The first question in a cycle is
            // flagged as the initial attempt and later ones in the same cycle are not, which the
            // recorded flags true, false, true show.
            plan.FireReconnectingEvent();
            // Before any question is asked the plan asks for no notice on completion; by the end
            // of the test, after the user has refused once, it does.
            Assert.False(plan.NotifyOnReconnectCompleted);
            var first = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);
            // From here the user refuses: the plan then answers with no retry and moves the status
            // to LiveDisconnectedMode instead of passing the given status through.
            handler.Answer = false;
            var second = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);
            // A new cycle sets the initial-attempt flag again, so the third question is flagged
            // true even though the last answer was no.
            plan.FireReconnectingEvent();
            await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);

            Assert.Equal((true, FittingConnectionStatus.DisconnectedRecoverable), first);
            Assert.Equal((false, FittingConnectionStatus.LiveDisconnectedMode), second);
            Assert.Equal(new[] { (true, FittingSide.Right), (false, FittingSide.Right), (true, FittingSide.Right) }, handler.Asked);
            Assert.True(plan.NotifyOnReconnectCompleted);
        }

        [Fact]
        public async Task DefaultPlanStopsWithoutAskingOnceCancelledAndServesOneSideOnly()
        {
            var handler = new RetryHandler();
            var plan = new DefaultReconnectHearingAidPlan(Side.Left, handler);

            // The token is already cancelled, so the plan stops before asking the handler and
            // Asked stays empty.
            var result = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, new CancellationToken(true));

            Assert.False(result.Retry);
            Assert.Empty(handler.Asked);
            // A plan serves one side only; Side.Both is refused at construction with
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new DefaultReconnectHearingAidPlan(Side.Both, handler));
        }

        [Fact]
        public async Task SilentPlanGovernsOneRoundThenHandsOverToTheNextPlanOrTheDefault()
        {
            var manager = new PlanManager();
            var next = new DoNotReconnectPlan();

            // With 0 as its second argument the first call already hands over: the next plan is
            // installed through the manager, the default is not restored, and the answer is a
            // retry with LiveDisconnectedMode although PermanentlyDisconnected was passed in.
            var handingOver = await new SilentReconnectionPlan(manager, 0, nextReconnectHearingAidPlan: next)
                .ShouldContinueToReconnectAsync(FittingConnectionStatus.PermanentlyDisconnected, default);
            Assert.Same(next, manager.ReconnectionPlan);
            Assert.False(manager.RestoredDefault);
            Assert.Equal((true, FittingConnectionStatus.LiveDisconnectedMode), handingOver);

            // With no next plan the same hand-over restores the default plan instead, which the
            // shared manager now records.
            await new SilentReconnectionPlan(manager, 0).ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default);
            Assert.True(manager.RestoredDefault);

            // DoNotReconnectPlan refuses to retry a recoverable disconnect and reports
            // PermanentlyDisconnected.
            Assert.Equal((false, FittingConnectionStatus.PermanentlyDisconnected),
                await next.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, default));
        }
            /// <summary>The aid's stored values as its digital parameter access answers them (reads only).</summary>
        public class AidParameters : DispatchProxy
        {
            /// <summary>
            /// Values the fake aid holds. An id that was never stored makes the dictionary lookup
            /// throw once the read result is enumerated, so an unexpected read fails the test.
            /// </summary>
            public Dictionary<ParameterIdentifier, object> Stored { get; } = new();

            /// <summary>
            /// Every id passed to ReadValuesAsync, across all calls and in order.
            /// </summary>
            public List<ParameterIdentifier> Requested { get; } = new();

            /// <summary>
            /// DispatchProxy.Create returns an object of a type derived from AidParameters, so one
            /// instance is both the interface the code under test calls and the fake the test
            /// fills; the cast through object reaches the fake side.
            /// </summary>
            public static (IDigitalParameterAccess Access, AidParameters Aid) Create()
            {
                var access = DispatchProxy.Create<IDigitalParameterAccess, AidParameters>();
                return (access, (AidParameters)(object)access);
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    // A property getter arrives under its accessor method name; every stored id is
                    // offered as available.
                    case "get_AvailableSimpleParameterNames":
                        return Stored.Keys.ToList();
                    case "ReadValuesAsync":
                        Requested.AddRange((IEnumerable<ParameterIdentifier>)args[0]);
                        return Task.FromResult(new DigitalInstrumentValues(Requested.Select(id => new KeyValuePair<ParameterIdentifier, object>(id, Stored[id]))));
                    default:
                        // Any other interface member throws, so a call the test did not plan for
                        // shows up as a failure.
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        [Fact]
        public async Task PiccoloAidIdentityIsReadFromItsManufacturerDataBeforeFitting()
        {
            var (access, aid) = AidParameters.Create();
            var serial = new ParameterIdentifier("DeviceManufacturing", "SerialNumber");
            aid.Stored[Mda.ManufacturingState] = 8;
            aid.Stored[serial] = "2400123";
            aid.Stored[new ParameterIdentifier("FittingConfiguration", "Side")] = Side.Left;
            aid.Stored[Mda.HearingAidLockCode] = 7;
            aid.Stored[Mda.IsFirmwareUpdateInProgress] = false;
            aid.Stored[Mda.IsBrandedBySuite] = true;
            aid.Stored[new ParameterIdentifier("Gain", "Overall")] = 12;

            // The factory reads the aid's identity before returning, and the type of accessor it
            // builds follows from the values read.
            var accessor = await ParameterAccessorFactory.CreateDirectParameterAccessorAsync(access, isLegacyProduct: false);

            Assert.IsType<PiccoloParameterAccessor>(accessor);
            // Gain is stored but never asked for, and the six stored identity values are exactly
            // what is read, so the factory requests a fixed identity set rather than everything
            // available.
            Assert.DoesNotContain(new ParameterIdentifier("Gain", "Overall"), aid.Requested);
            Assert.Equal(6, aid.Requested.Count);
            Assert.Equal(Side.Left, accessor.HearingAidSide);
            Assert.Equal("2400123", accessor.SerialNumber);
            // With no separate device id stored, the unique id is the serial number.
            Assert.Equal(accessor.SerialNumber, accessor.UniqueDeviceId);
            // ManufacturingState 8 reads as final programmed. The demo and scif flags are not
            // among the six ids read, and both come out false.
            Assert.True(accessor.AidIsFinalProgrammed);
            Assert.False(accessor.IsDemoUnit);
            Assert.False(accessor.IsScifAllowed);
            Assert.Equal(7, accessor.HearingAidLockCode);
        }

        [Fact]
        public void AidIdentityRulesForMissingOrUnreadableValuesPerProtocol()
        {
            // ManufacturingState 7 is not final programmed, and a Side value that is not a Side
            // falls back to Right.
            var piccolo = new PiccoloParameterAccessor(new DigitalInstrumentValues
            {
                [Mda.ManufacturingState] = 7,
                [new ParameterIdentifier("FittingConfiguration", "Side")] = "unreadable",
                [Mda.IsDemoUnit] = true,
            });
            Assert.Equal(Side.Right, piccolo.HearingAidSide);
            Assert.False(piccolo.AidIsFinalProgrammed);
            Assert.True(piccolo.IsDemoUnit);

            // This accessor reads its own ids. The unsigned state 8 counts as final programmed,
            // IsRightSideAid false gives Left and firmware update status 2 counts as in progress.
            // Demo and scif are absent and read false.
            var ssi = new SSIParameterAccessor(new DigitalInstrumentValues
            {
                [new ParameterIdentifier("MDA_AidState")] = 8u,
                [new ParameterIdentifier("MDA_IsRightSideAid")] = false,
                [new ParameterIdentifier("MDA_FirmwareUpdateStatus")] = 2u,
            });
            Assert.Equal(Side.Left, ssi.HearingAidSide);
            Assert.True(ssi.AidIsFinalProgrammed);
            Assert.True(ssi.FirmwareUpdateInProgress);
            Assert.False(ssi.IsDemoUnit);
            Assert.False(ssi.IsScifAllowed);
        }

        /// <summary>
        /// The BLE bond store the wireless programmer model keeps bonds in, on a copy of the stock
        /// BleBonds.db shipped beside the program (its version set as asked).
        /// </summary>
        private static SQLiteBleBondDataProvider CreateBondStore(int version)
        {
            // A fresh file name for each call, so tests never share a database or overwrite one
            // another's.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "blebonds-" + Guid.NewGuid().ToString("N") + ".db");
            // Copies the database shipped in the output directory; File.Copy throws if the source
            // is missing or the target already exists.
            System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "BleBonds.db"), path);
            using (var connection = new SQLite.SQLiteConnection(path))
            {
                // Writes the version before the provider opens the file, so Migrate sees the
                // version asked for. The using block closes this connection before the provider
                // opens its own.
                connection.Execute("UPDATE DBVERSION SET Version = ?", version);
            }
            return new SQLiteBleBondDataProvider(new SQLiteConnectionProvider(path, false));
        }

        /// <summary>
        /// The resolving key and the long-term key are both 16 copies of one byte, so the key byte
        /// tells identities apart in the asserts. Ediv, rand and the secure flag stay null unless
        /// given.
        /// </summary>
        private static BleDeviceIdentity Identity(ulong address, byte key, ushort? ediv = null, byte[] rand = null, bool? secure = null) =>
            new(new DeviceAddress(address), new IdentityResolvingKeyCollection(Enumerable.Repeat(key, 16)),
                new BleDeviceBondKeys(null, Enumerable.Repeat(key, 16).ToArray(), ediv, rand, secure));

        [Fact]
        public void BleBondsAreKeptPerPatientAndProgrammerAndSecureConnectionBondsReadBackAsSuch()
        {
            var store = CreateBondStore(1);
            // Version 1 migrates; version 2 is refused, as the next test shows.
            store.Migrate();
            var programmer = Identity(0xF000_0000_0001, 1);
            var otherProgrammer = Identity(2, 2);
            var secureAid = Identity(0xC0DE_0000_0003, 3, secure: true);
            var legacyAid = Identity(4, 4, 0x1234, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            Assert.True(store.InsertOrUpdateProgrammer(programmer));
            Assert.True(store.InsertBond(10, programmer, secureAid, "S1"));
            Assert.True(store.InsertBond(10, programmer, legacyAid, "S2"));
            // The same aid bonded under a second programmer is a separate row. The
            // cross-programmer delete below removes it.
            Assert.True(store.InsertBond(10, otherProgrammer, secureAid, "S1"));
            // A second insert for the same patient, programmer and aid keeps the stored keys.
            Assert.True(store.InsertBond(10, programmer, Identity(0xC0DE_0000_0003, 9, secure: true), "S1"));

            // Patient 10 and this programmer have two bonds, so the repeated insert for the secure
            // aid added no row.
            var bonds = store.GetBonds(10, programmer).ToList();
            Assert.Equal(2, bonds.Count);
            var secure = bonds.Single(b => b.IdentityAddress == secureAid.IdentityAddress);
            Assert.True(secure.PeripheralBondKeys.IsLESecureConnection);
            // A secure-connection bond reads back with no encrypted diversifier. Its long-term key
            // is the first insert's (key byte 3), not the repeat's 9.
            Assert.Null(secure.PeripheralBondKeys.EncryptedDiversifier);
            Assert.Equal(secureAid.PeripheralBondKeys.LongTermKey, secure.PeripheralBondKeys.LongTermKey);
            var legacy = bonds.Single(b => b.IdentityAddress == legacyAid.IdentityAddress);
            Assert.False(legacy.PeripheralBondKeys.IsLESecureConnection);
            Assert.Equal((ushort)0x1234, legacy.PeripheralBondKeys.EncryptedDiversifier);
            // Bonds are kept per patient: patient 11 has none until UpdatePatientId moves patient
            // 10's bonds over.
            Assert.Empty(store.GetBonds(11, programmer));

            Assert.True(store.UpdatePatientId(10, 11));
            Assert.Equal(2, store.GetBonds(11, programmer).Count());
            // Removes the secure aid's bonds under every programmer. This leaves only the legacy
            // bond under the first programmer and none under the second.
            Assert.True(store.DeleteAllAidBondsAcrossProgrammersForDevice(secureAid));
            Assert.Single(store.GetBonds(11, programmer));
            Assert.Empty(store.GetBonds(11, otherProgrammer));
        }

        [Fact]
        public void BleBondStoreOfAnotherVersionIsRefused()
        {
            // A database whose version is 2 makes Migrate throw NotImplementedException instead of
            // using it.
            Assert.Throws<NotImplementedException>(() => CreateBondStore(2).Migrate());
        }

        [Fact]
        public async Task DefaultPlanCancelledWhileDisconnectedReportsNoConnection()
        {
            var plan = new DefaultReconnectHearingAidPlan(Side.Left, new RetryHandler());

            var result = await plan.ShouldContinueToReconnectAsync(FittingConnectionStatus.DisconnectedRecoverable, new CancellationToken(true));

            // Cancelled before asking, the plan reports no retry and LiveDisconnectedMode, not the
            // status it was given.
            Assert.Equal((false, FittingConnectionStatus.LiveDisconnectedMode), result);
        }

        /// <summary>A remote programmer that connects while the state attaches its handler, raising its event before it is attached.</summary>
        public class ConnectingRemoteProgrammer : DispatchProxy
        {
            /// <summary>
            /// False until the state subscribes; HasProgrammerConnection answers from it.
            /// </summary>
            private bool _connected;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                switch (targetMethod.Name)
                {
                    case "get_HasProgrammerConnection":
                        return _connected;
                    case "add_ProgrammerConnectionChanged":
                        // Subscribing turns the connection on without raising the event, so the
                        // state sees it only if it checks HasProgrammerConnection again after
                        // subscribing.
                        _connected = true;
                        return null;
                    case "remove_ProgrammerConnectionChanged":
                        return null;
                    default:
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        [Fact]
        public async Task WaitForRemoteProgrammerSeesAConnectionMadeJustAfterItsFirstCheck()
        {
            // Made without running its constructor, so the machine holds nothing but the
            // ProgrammerModel set below.
            var machine = (ProFit.Framework.Communications.StateMachines.ProgrammerStatus.ProgrammerStateMachine)
                System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ProFit.Framework.Communications.StateMachines.ProgrammerStatus.ProgrammerStateMachine));
            // Sets the ProgrammerModel property through its backing field, so the uninitialized
            // machine hands the proxy to the state.
            machine.GetType().GetField("<ProgrammerModel>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(machine, DispatchProxy.Create<IProgrammerModel, ConnectingRemoteProgrammer>());
            // Bounds the wait, so a state that never sees the connection ends the test instead of
            // hanging it.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));

            var next = await new ProFit.Framework.Communications.State_Machines.Programmer_Status.States.Remote
                .WaitForInitialRemoteProgrammerConnectionState(machine).EnterAsync(timeout.Token);

            // Reaching the status state shows that the connection made during subscription was
            // seen.
            Assert.IsType<ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote.GetRemoteProgrammerStatusState>(next);
        }
    }
}

namespace ProFit.Tests.Communications
{
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.HiPro;
    using PRINOZO.FCP.Protocols.Piccolo;
    using ProFit.Framework.Communications.FittingInterfacesAndTypes;
    using ProFit.Framework.Communications.ProgrammerManagement;
    using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
    using ProFit.Framework.Communications.TasksAndTaskRunner;
    using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
    using ProFit.Tests.Piccolo;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using WiredProgrammerBox;

    /// <summary>
    /// Connecting aids and parameter access through the communications root: the active programmer the program builds for a HiPro
    /// creates the communications manager and its task runner; a task runs through the runner to a
    /// Piccolo aid on the HiPro's left channel.
    /// </summary>
    [Collection("ProgrammersTests")]
    public class CommunicationsTaskRunnerTests
    {
        /// <summary>The host's side of the UI: every question gets its default answer (no UI in the tests).</summary>
        public class SilentUi : DispatchProxy
        {
            /// <summary>
            /// Value-typed results get their default, and reference results and void get null. So
            /// bool questions answer false, and the service provider factory, which shares this
            /// proxy, returns null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }

        private sealed class Patients : IPatientDataProvider
        {
            public string PatientName => "Test";
            public bool IsBirthDateEstimated => false;
            public IPatientData GetPatientData() => null;
        }

        private sealed class StatusUpdater : IProgrammerStatusUpdater
        {
            public void UpdateProgrammerConnectionStatus(IProgrammerInformation programmerInfo, ProgrammerConnectionStatus status) { }
        }

        private sealed class Invoker : IBeginInvoke
        {
            /// <summary>
            /// Reports that no marshaling is needed, so callers run UI work inline. BeginInvoke
            /// queues the work on the thread pool, and the returned Task serves as the
            /// IAsyncResult.
            /// </summary>
            public bool InvokeRequired => false;
            public T InvokeNow<T>(Func<T> method) => method();
            public void InvokeNow(Action method) => method();
            public IAsyncResult BeginInvoke(Action method) => Task.Run(method);
        }

        [Fact(Timeout = 60000)]
        public async Task ATaskIsRefusedUntilTheProgrammerIsReadyThenItsFeatureCommandReachesTheAid()
        {
            var aid = new PiccoloAid();
            // The simulated box is attached and the fake aid placed on the left channel before
            // discovery; Assert.Single then needs exactly one programmer found.
            ProgrammingBox.Attached = true;
            ProgrammingBox.SetDevice((int)Side.Left, aid);
            // Declared outside try so that finally can release whatever was created before a
            // failure.
            ActiveProgrammer programmer = null;
            IProFitDeviceConnection connection = null;
            try
            {
                var hiPro = Assert.Single(await new HiProProgrammerDetector().DiscoverHardwareProgrammersAsync(Logger.Common().BindCategory(nameof(CommunicationsTaskRunnerTests)), null));
                // The last argument is a factory that yields null.
                programmer = new ActiveProgrammer(new HiProProgrammerInformation(hiPro), DispatchProxy.Create<ICommunicationsUI, SilentUi>(), new Patients(),
                    new StatusUpdater(), new Invoker(), DispatchProxy.Create<ICommunicationsServiceProviderFactory, SilentUi>(), () => null);
                var manager = programmer.CommunicationsManager;

                var early = new TaskMuteTinnitusOnly(Side.Left, true);
                // Before Startup the runner refuses the task: ExecuteTaskAsync returns false and
                // the task never starts, so its status stays None.
                Assert.False(await manager.TaskRunner.ExecuteTaskAsync(early));
                Assert.Equal(CommunicationsTaskStatus.None, early.Status);

                programmer.Startup();
                // Startup returns before the programmer is ready, so the test polls every 50 ms
                // until the state machine reports Ready, bounded only by the 60 s test timeout.
                while (manager.ProgrammerStateMachine.ProgrammerStatus != ProgrammerConnectionStatus.Ready)
                {
                    await Task.Delay(50);
                }

                // The aid's connection, as wired discovery opens it and the device model takes it.
                var detect = new TaskDetectWiredDevices(Side.Left);
                // Wired detection has to run through the runner first. Its result opens the wired
                // device, and the programmer model turns that into the program's connection type.
                Assert.True(await manager.TaskRunner.ExecuteTaskAsync(detect, default));
                connection = await ((IProFitConnectionFactory)manager.ProgrammerModel).CreateProFitWiredConnectionAsync(
                    (PRINOZO.FCP.Programmers.Connection.IWiredDeviceConnection)await detect.Result.OpenAsync());
                // Hands the connection to the left device model, which serves tasks for Side.Left.
                await manager.GetDeviceModel(Side.Left).DeviceConnectionManager.UpdateConnectionAsync(connection);

                var mute = new TaskMuteTinnitusOnly(Side.Left, true);
                // The same kind of task that was refused earlier now succeeds, because the
                // programmer is ready and the aid is connected.
                Assert.True(await manager.TaskRunner.ExecuteTaskAsync(mute));

                Assert.Equal(CommunicationsTaskStatus.SuccessfullyCompleted, mute.Status);
                // length 4: the flags byte (the execute and store flags lie above its eight bits), the
                // tinnitus mute (1083) and its argument, 1 to mute
                Assert.Equal(new byte[] { 0x12, 0x0B, 0x04, 0x00, 0x04, 0x3B, 0x01 }, aid.Requests.Last().Payload);
            }
            finally
            {
                // the aid's connection is closed by its owner, as wired discovery closes the one it opened
                connection?.Dispose();
                programmer?.BeginShutdown();
                // Reset last so that later tests in the ProgrammersTests collection, which xUnit
                // runs one at a time, start without the simulated box attached.
                ProgrammingBox.Attached = false;
            }
        }
    }
}

namespace ProFit.Tests.Communications
{
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection;
    using ProFit.Framework.Communications.Audiometer;
    using ProFit.Framework.Communications.BleDeviceDiscovery;
    using ProFit.Framework.Communications.Interfaces;

    /// <summary>Timers, tone sequences, write monitors and the advertisement queue of the communications part.</summary>
    public class CommunicationsLifetimeTests
    {
        /// <summary>The communications UI's pause switch for connect timeouts (no other member is used).</summary>
        public class PauseUi : DispatchProxy
        {
            /// <summary>
            /// Collects the handlers the timer attaches to PauseConnectTimeoutChanged, so the test
            /// can raise the event itself.
            /// </summary>
            public EventHandler<bool> Changed;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "add_PauseConnectTimeoutChanged")
                    Changed += (EventHandler<bool>)args[0];
                // Every bool member answers false, and everything else gets null.
                return targetMethod.ReturnType == typeof(bool) ? false : null;
            }
        }

        /// <summary>A bonded BLE aid that advertises no manufacturer data.</summary>
        public class BondedAid : DispatchProxy
        {
            /// <summary>
            /// Set by Create after the proxy exists, because DispatchProxy builds its instances
            /// without constructor arguments.
            /// </summary>
            public DeviceAddress Address;

            public static IBleProgrammableDevice Create(ulong address)
            {
                var aid = DispatchProxy.Create<IBleProgrammableDevice, BondedAid>();
                ((BondedAid)(object)aid).Address = new DeviceAddress(address);
                return aid;
            }

            /// <summary>
            /// Only the address and BondExists are answered. Every other value-typed member gets
            /// its default and every reference gets null, so the aid carries no manufacturer data.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
            {
                "get_DeviceAddress" => Address,
                "get_BondExists" => true,
                _ => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null,
            };
        }

        [Fact]
        public async Task AConnectTimeoutPausedAfterItRanOutResumesWithoutThrowing()
        {
            var ui = DispatchProxy.Create<ICommunicationsUI, PauseUi>();
            var fired = new SemaphoreSlim(0);
            // The 10 ms timeout runs out almost at once, and the callback releases the semaphore
            // the next line waits up to 5 s for.
            using var timer = new ConnectTimer(ui, _ => fired.Release(), TimeSpan.FromMilliseconds(10));
            Assert.True(await fired.WaitAsync(5000));

            ((PauseUi)(object)ui).Changed(ui, true);
            ((PauseUi)(object)ui).Changed(ui, false);

            // Pausing and then resuming after the first expiry started another countdown, so the
            // callback fires a second time instead of the resume throwing.
            Assert.True(await fired.WaitAsync(5000));
        }

        [Fact]
        public async Task ATonesSequenceEndsQuietlyWhenTheAudiometerIsDisposedDuringAPause()
        {
            // Simulated mode needs no hardware, and the null constructor argument is accepted in
            // that mode.
            var audiometer = new ProFit.Framework.Communications.Audiometer.Audiometer(null) { Simulated = true };
            var finished = false;
            audiometer.TonesFinished += (_, _) => finished = true;

            // Two tones at level 40. The 100 ms delay places the disposal while the sequence is
            // still running.
            var playing = audiometer.StartPlayingTonesAsync(Side.Left, new[] { 1000, 2000 }, new[] { 40.0, 40.0 }, SweepSpeed.Medium, AudiometerLevelUnit.EarLeveldB);
            await Task.Delay(100);
            audiometer.Dispose();

            // Disposal ends the sequence with false rather than an exception, and TonesFinished is
            // still raised.
            Assert.False(await playing);
            Assert.True(finished);
        }

        [Fact]
        public async Task ASecondWriteOfTheSameParameterWaitsForItsOwnCompletion()
        {
            // A Guid in the name keeps the id unique, because SetCompleted is static and would
            // otherwise reach monitors that other tests made for the same parameter.
            var gain = new ParameterIdentifier("StreamingGeneral", "StreamingEqualizerGains-" + Guid.NewGuid());
            using var first = new ParameterWriteMonitor(gain, 3000);
            ParameterWriteMonitor.SetCompleted(new[] { gain });
            // A completion set before the wait starts still counts, so the first monitor returns
            // true.
            Assert.True(await first.WaitForCompletionAsync());

            using var second = new ParameterWriteMonitor(gain, 200);

            // A monitor made after that completion does not inherit it. With nothing completing
            // it, its 200 ms wait ends false.
            Assert.False(await second.WaitForCompletionAsync());
        }

        [Fact]
        public async Task AWriteMonitorStillHearsItsCompletionAfterAnotherMonitorOfTheParameterIsDisposed()
        {
            var enabled = new ParameterIdentifier("Tinnitus", "StimulusEnabled-" + Guid.NewGuid());
            using var waiting = new ParameterWriteMonitor(enabled, 3000);
            // Disposing a second monitor of the same id must not remove the first monitor's
            // registration.
            new ParameterWriteMonitor(enabled, 3000).Dispose();

            // The wait starts before SetCompleted and still returns true.
            var completion = waiting.WaitForCompletionAsync();
            ParameterWriteMonitor.SetCompleted(new[] { enabled });

            Assert.True(await completion);
        }

        [Fact]
        public async Task AdvertisementsAreStillReportedAfterADiscoveryHandlerThrows()
        {
            await using var reporter = new AdvertisementProgressReporter(Logger.Common(), TimeSpan.FromSeconds(3));
            // RunContinuationsAsynchronously keeps the awaiting test from running inline on the
            // reporter's thread inside the handler.
            var first = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var second = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            reporter.NewDeviceDiscovered += (_, ad) =>
            {
                // Address 1 signals and then throws. Any later advertisement must still reach the
                // handler.
                if (ad.DeviceAddress == new DeviceAddress(1))
                {
                    first.TrySetResult(true);
                    throw new InvalidOperationException("a listener failed");
                }
                second.TrySetResult(true);
            };

            reporter.Report(BondedAid.Create(1));
            await first.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The second report goes in only after the failing handler has run, so the reporter
            // has to survive that exception to deliver it.
            reporter.Report(BondedAid.Create(2));

            Assert.True(await second.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}
