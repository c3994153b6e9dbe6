/*
 * Tests of the firmware-update pieces, each built on hand-made devices and answer objects rather
 * than real hearing aids. DfuDevice plays both ends of a DFU request: RequestAsync answers at
 * once, then a background task rewrites the shared status bytes and raises the events the request
 * agent waits on. The other classes drive a single update task or helper each: binaural image
 * confirmation, aid reset, new-parameter listing and manifest reading. The tests share no state;
 * the manifest test creates its own temporary folder and deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.DeviceFirmwareUpdate
{
    /// <summary>
    /// The DFU request agent over a device's update agent: a request is sent, the device answers
    /// at once whether it accepts it, then reports its progress through DFU status events.
    /// </summary>
    public class DfuRequestOperationAgentTests
    {
        /// <summary>
        /// Test stand-in of a hearing aid's DFU agent, answering the Piccolo DFU commands the
        /// request agent uses and raising the status-changed events a real device sends.
        /// </summary>
        private sealed class DfuDevice : IDfuRequestV1Command, IEnsSubscribeV1Command, IPiccoloEventNotificationServiceNotifier, IDfuPackageAgentStatusReaderEventDecoder
        {
            /// <summary>
            /// Final state reported for each accepted request; a request missing from this map is
            /// denied at once with RequestDenied and raises no event.
            /// </summary>
            private readonly Dictionary<DfuRequestsV1, DfuStatesV1> _outcomes;
            private readonly bool _reportsProgress;
            /// <summary>
            /// Written by Report on the background task and read by the agent's status calls on
            /// another thread; volatile so each read sees the latest bytes.
            /// </summary>
            private volatile IReadOnlyList<byte> _status;

            public DfuDevice(DfuStatesV1 state, Dictionary<DfuRequestsV1, DfuStatesV1> outcomes, bool reportsProgress = true)
            {
                _outcomes = outcomes;
                _reportsProgress = reportsProgress;
                // Starts with no request in progress and no error, so the agent's first status
                // read shows the given state as idle.
                _status = DfuGetStatusV1aResponse.ToBytes(true, false, false, state, DfuErrors.None);
            }

            /// <summary>
            /// Records each SubscribeAsync call so a test can check that the agent subscribed to
            /// the DFU event group.
            /// </summary>
            public List<(bool Subscribe, SubscribeEventGroupIds Group)> Subscriptions { get; } = new();
            public bool IsSupported => true;
            public event EventHandler<IPiccoloEventNotification> PiccoloEventReceived;

            public Task<DfuErrors> RequestAsync(DfuRequestsV1 request)
            {
                if (!_outcomes.TryGetValue(request, out var finalState))
                {
                    return Task.FromResult(DfuErrors.RequestDenied);
                }

                // The state before the request is decoded from the current bytes; e.g. a device
                // built in Ready sends Ready with request-in-progress true, then ReadyToDownload
                // with it false.
                var startState = DecodeResponse(new ArraySegment<byte>(_status.ToArray()), out _).State;
                // The events come after the method returns, so the agent must wait for them; the
                // accepted answer and the outcome reach it separately.
                _ = Task.Run(() =>
                {
                    if (_reportsProgress)
                    {
                        Report(true, startState, DfuErrors.None);
                    }
                    // Only a failed validation carries an error code, matching what the third test
                    // expects in the exception.
                    Report(false, finalState, finalState == DfuStatesV1.ImagePackageValidationFailed ? DfuErrors.PackageIntegrityFailed : DfuErrors.None);
                });
                // Accepting returns None before any event; the outcome reaches the agent only
                // through the events.
                return Task.FromResult(DfuErrors.None);
            }

            private void Report(bool requestInProgress, DfuStatesV1 state, DfuErrors error)
            {
                // The bytes are updated before the event is raised, so a status read made while
                // handling the event returns the same values.
                _status = DfuGetStatusV1aResponse.ToBytes(true, requestInProgress, false, state, error);
                PiccoloEventReceived?.Invoke(this, new PiccoloEventNotification(PiccoloEventGroupId.DFU, 1, _status));
            }

            public Task<IDfuGetStatusV1aResponse> GetDeviceFirmwareUpgradeStatusAsync() =>
                Task.FromResult(DecodeResponse(new ArraySegment<byte>(_status.ToArray()), out _));

            /// <summary>
            /// Also serves as the agent's event decoder, so event payloads and status reads decode
            /// the same way; leftover bytes are dropped.
            /// </summary>
            public IDfuGetStatusV1aResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) =>
                new DfuGetStatusV1aResponse(responseFromAid, out remainingBytes);

            public Task SubscribeAsync(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap)
            {
                Subscriptions.Add((subscribe, groupId));
                return Task.CompletedTask;
            }

            /// <summary>
            /// The agent is not expected to call these three members in these tests; a call would
            /// end the test with NotSupportedException.
            /// </summary>
            public Task<IDfuGetPackageInfoV1aResponse> GetDeviceFirmwareUpgradePackageInformationAsync() => throw new NotSupportedException();
            public IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1 request) => throw new NotSupportedException();
            public IPiccoloCommand<INullResponse> CreateCommand(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap) => throw new NotSupportedException();
        }

        /// <summary>
        /// DispatchProxy.Create needs a non-sealed class with a parameterless constructor; every
        /// call on the resulting connection returns null.
        /// </summary>
        public class WiredConnection : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        /// <summary>
        /// The device fills the four agent slots because it implements all four interfaces.
        /// </summary>
        private static DeviceFirmwareUpdateRequestOperationAgent CreateAgent(DfuDevice device, bool unsubscribeBeforeUpdate = false) =>
            new(device, device, device, device, DispatchProxy.Create<IDeviceConnection, WiredConnection>(), DiscardCategorizedLogger.Common,
                TimeSpan.FromSeconds(10), unsubscribeBeforeUpdate);

        [Fact]
        public async Task APreparedAgentIsReadyToDownloadOnceTheDeviceReportsTheRequestDone()
        {
            // Only Prepare is accepted; any other request would be denied.
            var device = new DfuDevice(DfuStatesV1.Ready, new() { [DfuRequestsV1.Prepare] = DfuStatesV1.ReadyToDownload });
            using var agent = CreateAgent(device, unsubscribeBeforeUpdate: true);
            // A package writer first waits for pending work and reads the state, then requests.
            Assert.Equal(DfuStatesV1.Ready, (await agent.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync()).State);

            // Returns once the event with the target state and no request in progress has arrived.
            await agent.RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.Prepare, DfuStatesV1.ReadyToDownload);

            var status = await agent.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync();
            Assert.Equal(DfuStatesV1.ReadyToDownload, status.State);
            // False because the final event was sent with request-in-progress cleared.
            Assert.False(status.RequestInProgress);
            // The true flag marks a subscribe, not an unsubscribe, to the DFU group.
            Assert.Contains((true, SubscribeEventGroupIds.DFU), device.Subscriptions);
        }

        // Firmware update: an agent that finishes the request at once reports only its final state, with no in-progress event.
        [Fact]
        public async Task ARequestTheDeviceFinishesAtOnceSucceeds()
        {
            // With reportsProgress off the device sends only the final event, so the agent must
            // succeed without ever seeing an in-progress event.
            var device = new DfuDevice(DfuStatesV1.Ready, new() { [DfuRequestsV1.Prepare] = DfuStatesV1.ReadyToDownload }, reportsProgress: false);
            using var agent = CreateAgent(device);
            await agent.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync();

            await agent.RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.Prepare, DfuStatesV1.ReadyToDownload);

            Assert.Equal(DfuStatesV1.ReadyToDownload, (await agent.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync()).State);
        }

        [Fact]
        public async Task ARequestTheDeviceRefusesOrThatEndsInAnotherStateFails()
        {
            // UpdateFirmware is missing from the map, so it is refused; ValidateImagePackage is
            // accepted but ends in a failed state.
            var device = new DfuDevice(DfuStatesV1.DownloadingImagePackage,
                new() { [DfuRequestsV1.ValidateImagePackage] = DfuStatesV1.ImagePackageValidationFailed });
            using var agent = CreateAgent(device);
            await agent.WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync();

            var refused = await Assert.ThrowsAsync<DfuAgentRequestedOperationFailedException>(() =>
                agent.RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.UpdateFirmware, DfuStatesV1.FinalizingUpdate));
            // The refusal came from RequestAsync itself, before any event.
            Assert.True(refused.InitialRequestReturnedAnError);
            Assert.Equal(DfuErrors.RequestDenied, refused.ErrorCode);

            var failed = await Assert.ThrowsAsync<DfuAgentRequestedOperationFailedException>(() =>
                agent.RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1.ValidateImagePackage, DfuStatesV1.ImagePackageValidated));
            // Here the request was accepted; the failure is that the reported final state,
            // ImagePackageValidationFailed, differs from the requested target
            // ImagePackageValidated.
            Assert.False(failed.InitialRequestReturnedAnError);
            Assert.Equal(DfuStatesV1.ImagePackageValidationFailed, failed.FinalState);
            Assert.Equal(DfuErrors.PackageIntegrityFailed, failed.ErrorCode);
        }
    }

    /// <summary>The image confirmation task of a binaural update.</summary>
    public class BinauralImageConfirmationTests
    {
        // Firmware update: the binaural confirmation that can't reach the other aid's protocol names that side as the one that
        // failed, so the update cancels the other ear as well.
        [Fact]
        public async Task AConfirmationMissingTheOtherAidsProtocolNamesThatSide()
        {
            var left = Answers.Create<PRINOZO.FCP.Protocols.IProtocol>();
            // Only the left side gets a protocol; asking for the right side yields null, which the
            // task has to treat as the failing side.
            var provider = Answers.Create<ICommunicationsTaskDataProvider>(("GetProtocol", a => (Side)a[0] == Side.Left ? left : null));
            var task = new TaskDFUBinauralFirmwareImageConfirmation(Side.Left, Answers.Create<IDeviceFirmwareUpdatePackage>(), true, Answers.Create<IBasicLog>());

            // The task's work is reached by reflection through the non-public ExecuteTaskImplAsync
            // declared on TaskDFUBase.
            var run = (Task)typeof(TaskDFUBase).GetMethod("ExecuteTaskImplAsync", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(task, new object[] { provider, CancellationToken.None });

            await Assert.ThrowsAnyAsync<Exception>(() => run);
            // The task was built for Side.Left, yet the side it blames is the right one, whose
            // protocol is missing.
            Assert.Equal(FittingSide.Right, task.ExceptionSide);
        }
    }

    /// <summary>The reset task of an update.</summary>
    public class DfuResetAidTests
    {
        // A reset that does not wait for the reboot ends once the aid drops its connection, and puts the aid's plan back.
        [Fact]
        public async Task AResetNotWaitingForTheRebootEndsWhenTheConnectionDrops()
        {
            // Captures the handler the task adds to DeviceConnectionChanged, so the reset below
            // can raise it.
            EventHandler dropped = null;
            IReconnectHearingAidPlan restored = null;
            var plan = Answers.Create<IReconnectHearingAidPlan>();
            // The plan returned by get_ReconnectionPlan is the one the task must hand back through
            // UseAlternateReconnectionPlan at the end.
            var plans = Answers.Create<IReconnectionPlanManager>(("get_ReconnectionPlan", _ => plan), ("UseAlternateReconnectionPlan", a => restored = (IReconnectHearingAidPlan)a[0]));
            var connections = Answers.Create<IDeviceConnectionManager>(("add_DeviceConnectionChanged", a => dropped = (EventHandler)a[0]));
            var model = Answers.Create<IDeviceModel>(("GetDeviceModelComponent<IReconnectionPlanManager>", _ => plans), ("get_DeviceConnectionManager", _ => connections));
            // Raises the connection change during ResetAsync, so the task must subscribe before
            // resetting or dropped is still null here.
            var reset = Answers.Create<ISysResetV1Command>(("ResetAsync", _ => { dropped(null, EventArgs.Empty); return Task.CompletedTask; }));
            var device = Answers.Create<IDeviceSubService>(("get_System", _ => Answers.Create<ISystemSubsystem>(("get_ResetV1", _ => reset))));
            var services = Answers.Create<IPiccoloProtocolServices>(("get_Programming", _ => Answers.Create<IProgrammingService>(("get_Device", _ => device))));
            var provider = Answers.Create<ICommunicationsTaskDataProvider>(("GetDeviceModel", _ => model), ("GetPiccoloProtocolServices", _ => services));
            // With waitForReboot false the task is expected to finish on the dropped connection
            // rather than wait for the aid to return.
            var task = new TaskDFUResetAid(Side.Left, Answers.Create<IBasicLog>(), waitForReboot: false);

            await ((ICommunicationsTask)task).ExecuteTaskAsync(provider, CancellationToken.None);

            Assert.Equal(CommunicationsTaskStatus.SuccessfullyCompleted, task.Status);
            // Same reference: the task must restore the exact plan it read, not a copy or a
            // different plan.
            Assert.Same(plan, restored);
        }
    }

    /// <summary>The parameters a firmware update brings in, which the migration script sets to their defaults.</summary>
    public class NewTargetParametersTests
    {
        /// <summary>
        /// Builds a file with one group numbered 5, whose parameters are keyed by their position;
        /// e.g. ("A", "NewA") gives keys 0 and 1.
        /// </summary>
        private static ILogicalParameterContext Context(ushort id, params string[] parameters) => Answers.Create<ILogicalParameterContext>(
            ("get_Id", _ => id), ("get_Name", _ => "Context" + id), ("get_AfsFile", _ => true),
            ("get_Groups", _ => new Dictionary<ushort, ILogicalParameterGroup> { [5] = Answers.Create<ILogicalParameterGroup>(("get_Parameters", _ =>
                parameters.Select((name, i) => (Key: (ushort)i, Value: Answers.Create<ILogicalParameter>(("get_Name", _ => name)))).ToDictionary(p => p.Key, p => p.Value))) }));

        private static ILogicalFirmwareMetadata Metadata(params ILogicalParameterContext[] contexts) =>
            Answers.Create<ILogicalFirmwareMetadata>(("get_Contexts", _ => contexts));

        // Firmware update: two files of the aid hold a group of the same number, each gaining a parameter in the target firmware;
        // each file's new parameter is listed under its own file.
        [Fact]
        public void EachFileListsItsOwnNewParametersWhenTwoFilesShareAGroupNumber()
        {
            var source = Metadata(Context(1, "A"), Context(2, "B"));
            // Each target file adds one parameter at key 1 of group 5, so both files gain a
            // parameter under the same group number.
            var target = Metadata(Context(1, "A", "NewA"), Context(2, "B", "NewB"));

            // Compared as a sequence, so order matters: Context1's entry must come before
            // Context2's.
            Assert.Equal(new[] { new ParameterIdentifier("Context1", "NewA"), new ParameterIdentifier("Context2", "NewB") },
                MigrationHelpers.GetNewParameterIdentifiersInTargetFirmware(source, target));
        }
    }

    /// <summary>The metadata read from an update package's manifest.</summary>
    public class PackageManifestMetadataTests
    {
        // Firmware update: a package for a build older than the integrity check cutoff has no integrity checks, so the package
        // format chosen is one without them, though package and device both offer the format with them.
        [Fact]
        public void APackageForABuildBeforeTheIntegrityCheckCutoffTakesAFormatWithoutIntegrityChecks()
        {
            // A GUID folder name keeps concurrent runs from sharing files; the N format leaves out
            // the hyphens.
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var manifest = new XElement("manifest", new XAttribute("version", "10.0.0.1.0"), new XElement("lpi_version", "3.1.2.2.19782"),
                    new XElement("dfu", new XElement("script", new XAttribute("capabilities", "27")), new XElement("package", new XAttribute("capabilities", "6"))),
                    new XElement("afs", new XAttribute("version", "1.2"), new XElement("File", new XAttribute("name", "Context"), new XAttribute("id", 1),
                        new XAttribute("type", (int)FileTypeIds.ContextData), new XAttribute("version", 1), new XAttribute("revision", 0),
                        new XAttribute("length", 16), new XAttribute("preservable", true))));
                // Only the encrypted manifest.xml.enc is written; the reader below is given
                // manifest.xml and the test relies on it finding the encrypted file.
                File.WriteAllBytes(Path.Combine(directory, "manifest.xml.enc"), DataEncryptor.Encrypt(Encoding.UTF8.GetBytes(manifest.ToString()), EncryptionType.Aes256));

                var metadata = new PackageManifestMetadata(Path.Combine(directory, "manifest.xml"), DiscardCategorizedLogger.Common);

                // The device offers formats 1 and 2; the expected result is 2.0.
                Assert.Equal(new Version(2, 0), metadata.GetMostRecentPackageFormatVersionInCommonWith(new[] { 1, 2 }).PackageFormatVersion);
            }
            finally
            {
                // Runs even when an assertion fails, removing the folder and its file.
                Directory.Delete(directory, true);
            }
        }
    }
}
