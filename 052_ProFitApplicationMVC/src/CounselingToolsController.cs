/*
 * Keeps the hearing loss simulator sound identifiers that count as playing in the model and offers
 * play, stop and toggle operations over them. Most sound and effect hooks are left as virtual
 * no-ops for derived controllers. It subscribes to the application controller's ViewChanged event
 * on construction, forwards each change to the model, and unsubscribes on disposal.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.MVC
{
    public class CounselingToolsController : Controller<CounselingToolsModel, ICounselingToolsView, CounselingToolsViewType>, ICounselingToolsController
    {
        protected bool _thisControllerHasAlreadyBeenToHearingLossSimulator = false;

        public CounselingToolsController()
        { 
            AppController.Instance.ViewChanged += AppControllerViewChangedHandler;
        }

        public ICounselingToolsModel AbstractModel
        {
            get { return this.Model; }
        }

        /// <summary>
        /// Membership in PlayingSounds decides the direction: a sound already listed is stopped,
        /// otherwise it is played, so derived overrides of both are reached through this method.
        /// </summary>
        public void OnTogglePlayStopSound(string hearingLossSimulatorSoundType)
        {
            if (this.Model.PlayingSounds.Contains(hearingLossSimulatorSoundType))
            {
                this.StopSound(hearingLossSimulatorSoundType);
            }
            else
            {
                this.PlaySound(hearingLossSimulatorSoundType);
            }
        }

        /// <summary>
        /// Observers of StopAnimating are notified before PlayingSounds is emptied, so they still
        /// see which sounds were playing.
        /// </summary>
        public virtual void StopAll()
        {
            this.OnStopAnimating();
            this.Model.PlayingSounds.Clear();
        }

        public event EventHandler StopAnimating;

        protected void OnStopAnimating() 
        {
            if (this.StopAnimating != null)
            {
                this.StopAnimating(this, EventArgs.Empty);
            }
        }

        public bool IsSoundPlaying(string hearingLossSimulatorSoundType)
        { 
            return this.Model.PlayingSounds.Contains(hearingLossSimulatorSoundType);
        }

        /// <summary>
        /// Stopping a sound that is not listed is a no-op.
        /// </summary>
        public virtual void StopSound(string hearingLossSimulatorSoundType)
        {
            if (this.Model.PlayingSounds.Contains(hearingLossSimulatorSoundType))
            {
                this.Model.PlayingSounds.Remove(hearingLossSimulatorSoundType);
            }
        }

        /// <summary>
        /// The base implementation reports success without navigating anywhere.
        /// </summary>
        public virtual NavigationResult NavigateToHearingLossSimulator()
        {
            return NavigationResult.Succeeded;
        }

        public bool CanCreateHearingLossSimulatorReport
        {
            get { return this._thisControllerHasAlreadyBeenToHearingLossSimulator; }
        }

        public virtual void InitializeSounds()
        {
        }

        public virtual void UninitializeSounds()
        {
        }

        public event EventHandler UpdateEffectEvent;

        protected void OnUpdateEffect()
        {
            if (UpdateEffectEvent != null)
            {
                UpdateEffectEvent(this, EventArgs.Empty);
            }
        }

        public virtual void UpdateEffect(FittingSide currentSide, FittingAudiogram currentAudiogram)
        { 
        }

        public virtual void DisableEffect(FittingSide currentSide)
        {
        }


        /// <summary>
        /// Returns null when no known view implements IHearingLossSimulatorView; only views this
        /// controller has already created are searched.
        /// </summary>
        public IHearingLossSimulatorView GetHearingLossSimulatorView()
        {
            return this.Views.OfType<IHearingLossSimulatorView>().FirstOrDefault();
        }

        protected override ICounselingToolsView CreateView(CounselingToolsViewType viewType)
        {
            return AppController.Instance.ViewFactory.CreateCounselingToolsView(this, viewType);
        }

        /// <summary>
        /// The membership check keeps PlayingSounds free of duplicates when a sound is played
        /// twice.
        /// </summary>
        protected virtual void PlaySound(string hearingLossSimulatorSoundType)
        { 
            if (!this.Model.PlayingSounds.Contains(hearingLossSimulatorSoundType))
            { 
                this.Model.PlayingSounds.Add(hearingLossSimulatorSoundType);
            }
        }        

        private void AppControllerViewChangedHandler(object sender, ViewChangedEventArgs e)
        {
            this.Model.OnViewChanged(sender, e);
        }

        public override void Dispose()
        {
            // Unsubscribing first stops the application controller from calling into a model that
            // base.Dispose is about to dispose and clear.
            AppController.Instance.ViewChanged -= AppControllerViewChangedHandler;
            base.Dispose();
        }
    }
}
