/*
 * Wires the communications view to a programmer manager and exposes fitting lifecycle operations
 * on top of it. The constructor gives the manager callbacks for the current view and for the
 * remote session connection manager, so both are looked up when needed. Initialize creates the
 * view before handing its getter to the manager. CommServices always reads through the manager's
 * current programmer. FittingEnded clears that programmer only after termination has been
 * attempted.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications;
using FittingInterfacesAndTypes = ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Interfaces;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Windows;

namespace ProFit.Application.MVC
{
    public class CommunicationsController : Controller<CommunicationsModel, ICommunicationsView, CommunicationsViewType, AppController>, ICommunicationsController
    {
        /// <summary>
        /// Set on the first Dispose call so that later calls skip the whole shutdown sequence.
        /// </summary>
        private bool _disposing;

        public IProgrammerManager ProgrammerManager { get; }

        public CommunicationsController(AppController parent)
            : base(parent)
        {
            // The view is passed as a lambda rather than a value, so the factory resolves
            // CurrentView when it needs it and gets whatever view exists at that time.
            var factory = new CommunicationsAdapterFactory(this, () => this.CurrentView, AppController.Instance.BeginInvoke);
            // The connection manager lambda yields null when the parent has no cloud remote
            // session manager.
            ProgrammerManager = new ProgrammerManager(factory, PatientDataProvider.Instance, () => Parent.CloudRemoteSessionManager?.RemoteSessionConnectionManager, Parent.BeginInvoke);
        }

        protected override ICommunicationsView CreateView(CommunicationsViewType viewType)
        {
            // The requested view type is ignored; every request produces the same communications
            // view from the parent's view factory.
            return Parent.ViewFactory.CreateCommunicationsView(this);
        }

        public FittingInterfacesAndTypes.ICommunicationsServiceProvider CommServices
        {
            // Null when no programmer is current, so callers that dereference it need a selected
            // programmer first.
            get { return ProgrammerManager.CurrentProgrammer?.CommServices; }
        }

        public void Initialize(bool startSelectedProgrammers)
        {
            //CurrentView is just used to force the creation of the view
            var tempView = this.CurrentView;

            // Runs after the view exists, so the getter handed to the manager returns the view
            // already created rather than creating one on first use.
            this.ProgrammerManager.Initialize(() => this.CurrentView, startSelectedProgrammers);
        }

        /// <summary>
        /// Refresh the active programmer list based off of what is configured in the communications window
        /// </summary>
        public void UpdateActiveProgrammerCollection()
        {
            ProgrammerManager.StartSelectedProgrammers();
        }

        public void CleanupAllNonFittingProgrammers()
        {
            // Passes the current programmer as the one to keep.
            ProgrammerManager.ShutdownAndRemoveAllButOne(ProgrammerManager.CurrentProgrammer);
        }

        public void StartRemoteFitting()
        {
            ProgrammerManager.SelectRemoteFittingProgrammer();

            //Start listening for a remote update (sets the right programmer, as well)
            CommServices.GetInterface<FittingInterfacesAndTypes.IFittingServices>().StartRemoteFitting();
        }

        public void FittingEnded(bool shuttingDown)
        {
            AsyncHelper.RunSyncWithoutBlockingDispatcher(async () =>
            {
                try
                {
                    // Any exception here, including one from a null CommServices, is logged and
                    // swallowed, so the rest of FittingEnded still runs.
                    await CommServices.GetInterface<FittingInterfacesAndTypes.IFittingServices>().TerminateFittingAsync(FittingSide.Binaural, shuttingDown);
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Error("FittingEnded caught an unhandled exception attempting to terminate the fitting.", ex);
                }
            });

            this.CurrentView.OnFittingTerminated();

            ProgrammerManager.RemoveRemoteFittingProgrammer();
            // Clearing the current programmer comes last because CommServices reads through it;
            // clearing it earlier would leave the termination call above without services.
            ProgrammerManager.SetCurrentProgrammer(null);
        }

        public override void Dispose()
        {
            if (!this._disposing)
            {
                this._disposing = true;
                BasicLogManager.GetLogger(GetType()).Info(@"Disposing CommunicationsController");

                //ShutdownAll
                try
                {
                    BasicLogManager.GetLogger(GetType()).Info(@"Shutting down communications");
                    // ShutdownAll runs before the manager is disposed; a failure in either is
                    // logged at Info level and does not stop base.Dispose from disposing the
                    // views, model and tracked objects.
                    this.ProgrammerManager.ShutdownAll();
                    ((IDisposable)this.ProgrammerManager).Dispose();
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(GetType()).Info(@"Error shutting down communications", ex);
                }

                base.Dispose();
            }
        }
    }
}
