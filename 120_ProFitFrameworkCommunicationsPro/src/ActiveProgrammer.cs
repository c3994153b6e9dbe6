/*
 * Holds one programmer description together with the communications stack built for it. The
 * constructor builds a device model factory, a programmer model, a communications manager and a
 * service provider, each from the one before. Startup starts the manager's programmer state
 * machine and creates a cloud remote session connection manager only for Remote-type programmers.
 * Shutdown takes two calls: BeginShutdown marks the object shut down, stops and waits on the
 * manager if it was started, and disposes the services; WaitForShutdownComplete then waits on the
 * manager again and drops the reference to it.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;using ProFit.Framework.Communications;
using ProFit.Framework.Communications.CommunicationsManagers;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Communications.ProgrammerModels;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement
{
    public class ActiveProgrammer : IActiveProgrammerWithShutdown
    {
        /// <summary>
        /// Kept as a delegate so the cloud manager is only created when Startup runs for a Remote
        /// programmer; the constructor rejects a null delegate.
        /// </summary>
        private readonly Func<ICloudRemoteSessionConnectionManager> _getCloudRemoteSessionConnectionManager;

        public IProgrammerInformation ProgrammerInformation { get; }

        /// <summary>
        /// A programmer whose type is the null-programmer type never reports IsConnected as true.
        /// </summary>
        public bool IsNullProgrammer => ProgrammerInformation.ProgrammerType == NullProgrammerInformation.NullProgrammerType;
        /// <summary>
        /// Only the Remote type counts here; a ZenvaTec programmer in remote mode is covered only
        /// by IsAnyRemoteFittingProgrammer.
        /// </summary>
        public bool IsZenrovioRemoteFittingProgrammer => ProgrammerInformation.ProgrammerType == ProgrammerType.Remote;

        /// <summary>
        /// A programmer counts as remote if its type is Remote, or if it is a ZenvaTec
        /// programmer whose runtime configuration is in remote mode.
        /// </summary>
        public bool IsAnyRemoteFittingProgrammer => IsZenrovioRemoteFittingProgrammer || (ProgrammerInformation is ZenvaTecProgrammerInformation { RuntimeConfiguration.Mode: ZenvaTecMode.Remote } );

        /// <summary>
        /// Set by Startup and cleared by BeginShutdown; BeginShutdown stops the manager only when
        /// this is true.
        /// </summary>
        public bool IsStarted { get; private set; }

        public bool IsShutDown { get; private set; }

        public ICommunicationsManager CommunicationsManager { get; private set; }

        public ICommunicationsServiceProvider CommServices { get; private set; }

        /// <summary>
        /// The `== true` treats a missing ProgrammerModel as not connected, and the manager is only
        /// asked once the model reports a programmer connection.
        /// </summary>
        public bool IsConnected => !IsNullProgrammer &&
                                   CommunicationsManager.ProgrammerModel?.HasProgrammerConnection == true &&
                                   CommunicationsManager.IsProgrammerConnected();

        public ActiveProgrammer(IProgrammerInformation programmerInformation, ICommunicationsUI communicationsUI, IPatientDataProvider patientDataProvider, IProgrammerStatusUpdater programmerStatusUpdater, IBeginInvoke beginInvoke, ICommunicationsServiceProviderFactory communicationServiceProviderFactory, Func<ICloudRemoteSessionConnectionManager> getCloudRemoteSessionConnectionManager)
        {
            IsStarted = false;
            ProgrammerInformation = programmerInformation.ThrowIfNull(nameof(programmerInformation));


            // The order matters: the programmer model is given this object and the device model
            // factory, the manager wraps the model, and the device models are initialised with the
            // manager only after it exists.
            IDeviceModelFactory deviceModelFactory = new DeviceModelFactory(patientDataProvider, communicationsUI);
            IProgrammerModel programmerModel = ProgrammerModelFactory.CreateProgrammerModel(this, deviceModelFactory, patientDataProvider, new ProFitConnectionFactory());
            CommunicationsManager = CommunicationsManagerFactory.GetCommunicationsManager(programmerModel, beginInvoke, communicationsUI, programmerStatusUpdater);
            (programmerModel as IProgrammerModelConfiguration).InitializeDeviceModels(CommunicationsManager);

            // The services are built on the finished manager and are disposed in BeginShutdown.
            CommServices = communicationServiceProviderFactory.GetCommunicationsServiceProvider(CommunicationsManager);

            _getCloudRemoteSessionConnectionManager = getCloudRemoteSessionConnectionManager.ThrowIfNull(nameof(getCloudRemoteSessionConnectionManager));
        }

        public void Startup()
        {
            // Runs on the first call, and again whenever the manager reports its state machines as
            // not fully started, so a partial start is retried while a repeat call after a full
            // start does nothing.
            if (!IsStarted || !CommunicationsManager.ProgrammerStateMachinesFullyStarted)
            {
                // Only ProgrammerType.Remote invokes the delegate; every other type, including a
                // ZenvaTec programmer in remote mode, passes null.
                var cloudRemoteSessionConnectionManager = ProgrammerInformation.ProgrammerType == ProgrammerType.Remote
                    ? _getCloudRemoteSessionConnectionManager.Invoke()
                    : null;

                CommunicationsManager.StartProgrammerStateMachine(cloudRemoteSessionConnectionManager);
                IsStarted = true;
            }
        }

        public void BeginShutdown()
        {
            // Set first, so the object reads as shut down even if it was never started.
            IsShutDown = true;
            // only dispose of the CommunicationsManager if this active programmer was started (StartProgrammerStateMachine() called at least once on the CommunicationsManager)
            if (IsStarted)
            {
                // Null-conditional because WaitForShutdownComplete clears the manager reference.
                CommunicationsManager?.BeginShutdown();
                CommunicationsManager?.WaitForShutdownComplete(false);
            }
            IsStarted = false;

            // Disposing and then nulling the services means a second BeginShutdown does not
            // dispose them again.
            CommServices?.Dispose();
            CommServices = null;
        }

        /// <summary>
        /// Returns whatever the manager's wait returns, or null once the manager has been cleared;
        /// the finally block drops the reference even if the wait throws.
        /// </summary>
        public Exception WaitForShutdownComplete(bool showWaitDialog = true)
        {
            try
            {
                return CommunicationsManager?.WaitForShutdownComplete(showWaitDialog);
            }
            finally
            {
                CommunicationsManager = null;
            }
        }
    }
}
