using System;
using System.ComponentModel.Composition;
using Shared.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.FittingViews.FrequencyRangeSelection;
using ProFit.Application.GlobalViews;
using ProFit.Application.MVC;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.Main.Patterns;
using ProFit.Application.Main.Windows;
using ProFit.Application.CounselingTools;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences;
using ProFit.Framework.Utils;

namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// A Director is responsible for displaying and updating their specified view.
    /// </summary>
    ///
    public abstract class FittingDirector : Director, IDisposable
    {
        /// <summary>
        /// Set once by ForceDirectorToListenToInstrumentChanged, so repeated calls do not subscribe
        /// again. It is never cleared, including by Dispose.
        /// </summary>
        private bool _IsForcedToListenToInstrumentChanged;

        #region Locals

        protected FittingDirector _Parent;
        protected readonly ProFitFittingController _Controller;
        protected readonly FittingModel _State;
        protected bool _Initialized;
        private bool _isShowing;
        private WeakMulticastDelegate<EventHandler> _IsShowingChanged;

        #endregion

        #region Contructors

        /// <summary>
        /// Private default constructor we don't want this ever to be called.
        /// </summary>
        private FittingDirector()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingDirector"/> class.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        protected FittingDirector(WPFFittingDialog dialog)
            : this(dialog.Controller)
        {
            // Runs after the controller constructor has set _Controller and _State, so Dialog is
            // the only thing left for this overload to assign.
            Dialog = dialog;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingDirector"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        protected FittingDirector(ProFitFittingController controller) : this()
        {
            _Controller = controller;
            // Every director shares the model held by its controller.
            _State = _Controller.Model;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingDirector"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected FittingDirector(FittingDirector parent)
            : this(parent.Controller)
        {
            // The parent supplies the controller, so a child director and its parent always work
            // on the same FittingModel.
            _Parent = parent;
        }

        #endregion

        /// <summary>
        /// Gets the type of this fitting director.
        /// </summary>
        ///
        public virtual FittingDirectorType FittingDirectorType { get { return FittingDirectorType.Other; } }

        /// <summary>
        /// Determines whether a feature is availabe.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns>
        /// 	<c>true</c> if the feature is available.
        /// </returns>
        public virtual bool IsFeatureAvailable(FittingFeatures feature)
        {
            // A feature the model does not support is never available. Overrides can narrow this
            // further but should keep this check.
            if (!State.SupportsFeature(feature))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the feature supported side.
        /// </summary>
        /// <value>The feature supported side.</value>
        public virtual FittingSide FeatureSupportedSide { get { return _State.SupportedSide; } }

        /// <summary>
        /// Returns whether the binaural option should be available.
        /// </summary>
        /// <value><c>true</c> if binaural; otherwise, <c>false</c>.</value>
        public virtual bool BinauralSupported { get { return true; } }

        /// <summary>
        /// Removing the handlers before adding them keeps at most one subscription per handler.
        /// Removing a handler that was never added does nothing, and the finally block adds them
        /// even if the removal throws.
        /// </summary>
        private void SafeSubscribeToInstrumentChangeEvents()
        {
            try
            {
                _State.FittingDataManager.InstrumentChanged -= InstrumentChanged;
                _State.FittingDataManager.InstrumentChanging -= InstrumentChanging;
            }
            finally
            {
                _State.FittingDataManager.InstrumentChanged += InstrumentChanged;
                _State.FittingDataManager.InstrumentChanging += InstrumentChanging;
            }
        }

        /// <summary>
        /// Makes this director receive instrument change events through the InstrumentChanged and
        /// InstrumentChanging overrides. Calling it more than once has no extra effect.
        /// </summary>
        protected void ForceDirectorToListenToInstrumentChanged()
        {
            if (!_IsForcedToListenToInstrumentChanged)
            {
                SafeSubscribeToInstrumentChangeEvents();

                _IsForcedToListenToInstrumentChanged = true;
            }
        }

        protected virtual void InstrumentChanged(object sender, SideEventArgs e)
        {
        }

        protected virtual void InstrumentChanging(object sender, SideEventArgs e)
        {
        }

        /// <summary>
        /// Forces the reinitialization.
        /// </summary>
        private void ForceReinitialization()
        {
            // Clearing the flag first means a director that is not showing rebuilds on its next
            // initialization. A showing director rebuilds straight away.
            _Initialized = false;
            if (IsShowing)
            {
                InitializeDirector();
            }
        }

        #region Properties

        /// <summary>
        /// Gets the Inspire view.
        /// </summary>
        /// <value>The Inspire view.</value>
        protected ProFitView InspireView
        {
            get { return ProFitController.Instance.View; }
        }

        /// <summary>
        /// Gets the parent WPFFittingDialog.
        /// </summary>
        /// <value>The dialog.</value>
        public WPFFittingDialog Dialog { get; private set; }

        protected IBeginInvoke BeginInvoke { get { return AppController.Instance.BeginInvoke; } }

        /// <summary>
        /// Gets the controller.
        /// </summary>
        /// <value>The controller.</value>
        public ProFitFittingController Controller
        {
            get { return _Controller; }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public FittingModel State
        {
            get { return _State; }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public FittingDirector Parent
        {
            get { return _Parent; }
        }

        protected virtual void InitializeDirector()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the view (comprised of potentially multiple windows)
        /// is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public bool Initialized
        {
            get { return _Initialized; }
            protected set { _Initialized = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is shown.
        /// </summary>
        /// <value><c>true</c> if this instance is shown; otherwise, <c>false</c>.</value>
        public bool IsShowing
        {
            get { return _isShowing; }
            set
            {
                bool wasShowing = _isShowing;
                _isShowing = value;
                // The event is raised only on a real transition, so setting the same value twice
                // does not notify listeners twice.
                if (_isShowing != wasShowing)
                {
                    OnIsShowingChanged();
                }
            }
        }

        protected void OnIsShowingChanged()
        {
            if (_IsShowingChanged != null)
            {
                _IsShowingChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handlers are held through weak references, so a listener that never unsubscribes does
        /// not keep itself alive through this director.
        /// </summary>
        [WeakEvent("_IsShowingChanged")]
        public event EventHandler IsShowingChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _IsShowingChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _IsShowingChanged, value); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows this director.
        /// </summary>
        public override void Show()
        {
            IsShowing = true;
        }

        /// <summary>
        /// Hides this director.
        /// </summary>
        public override void Hide()
        {
            IsShowing = false;
        }

        public virtual bool ShowLeftSideGraph { get { return true; } }
        public virtual bool ShowRightSideGraph { get { return true; } }
        public virtual bool IsScreenSupported { get { return true; } }

        /// <summary>
        /// If real-time is not available for the selected side a different side will need to be selected.
        /// This method is not called if the side doesn't support real-time.
        /// Derived classes should implement the necessary UI updates in the Show method
        /// </summary>
        protected void UpdateRealTimeCaptureSide()
        {
            // Starts from the current side and drops each single side whose real-time is
            // unavailable. For example, Binaural with the right side unavailable leaves Left.
            SideHelper realTimeCaptureSide = new SideHelper(State.CurrentSide);

            foreach (FittingSide fittingSide in realTimeCaptureSide.SingleSideIterator)
            {
                // A null FittingDataManager makes this comparison false, so the side is kept
                // rather than removed.
                if (State.FittingDataManager?.RealTimeManager.IsRealTimeAvailableInCurrentState(fittingSide) == false)
                {
                    realTimeCaptureSide.Remove(fittingSide);
                }
            }

            // When neither side can capture, Binaural is used as the target, not None.
            FittingSide realTimeCaptureTargetSide = (realTimeCaptureSide.Side == FittingSide.None) ? FittingSide.Binaural : realTimeCaptureSide.Side;

            if (this.State.FittingDataManager != null)
            {
                this.State.FittingDataManager.RealTimeCaptureManager.CaptureSide = realTimeCaptureTargetSide;
            }
        }

        #endregion

        /// <summary>
        /// Clean up
        /// </summary>
        public virtual void Dispose()
        {
            // Only the instrument change handlers are removed here. Subclasses release their own
            // resources in their overrides before calling this.
            if (_State?.FittingDataManager != null)
            {
                _State.FittingDataManager.InstrumentChanged -= InstrumentChanged;
                _State.FittingDataManager.InstrumentChanging -= InstrumentChanging;
            }
        }
    }
}
