/*
 * Hosts an acoustic analyzer detail page in a WPF fitting dialog, with a host view wrapping
 * content that derived classes supply through GetContentView and GetContentViewModel. Showing puts
 * the host into the dialog and activates view models built from a new child container; the host
 * view model is told whether a live fitting exists, and its close command closes the dialog. While
 * active, the content view model's memory-enabled flag follows preset changes, and Hide removes
 * those subscriptions.
 */
using System;
using ProFitStringEnums;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Application.Main.Dialogs;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    [InheritedExport]
    public abstract class AcousticAnalyzerDetailsDirector : FittingDirector
    {
        #region Protected Fields

        protected CompositionContainer _container;
        protected AcousticAnalyzerDetailsHostViewModel _viewModel;
        protected int _currentMemoryIndex;

        #endregion

        #region Abstract Methods

        protected abstract UserControl GetContentView();

        protected abstract IAcousticAnalyzerDetailsViewModel GetContentViewModel();

        #endregion

        #region Constructors

        protected AcousticAnalyzerDetailsDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            // The host view exists before InitializeDirector runs, and Show reuses it as the
            // dialog content.
            HostPanel = new AcousticAnalyzerDetailsHostView();

            InitializeDirector();
        }

        #endregion

        #region Public Properties

        protected virtual string MainScreenName
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.UI_FunctionTitlebar_Main);
            }
        }

        [Import]
        protected AcousticAnalyzerDetailsHostViewModel HostViewModel { get; private set; }

        protected AcousticAnalyzerDetailsHostView HostPanel { get; set; }

        #endregion

        #region Public Methods

        public override void Show()
        {
            // Activation happens only when the director is not already showing, so repeated Show
            // calls do not subscribe the preset handlers twice.
            if (IsShowing == false)
            {
                Dialog.Content = HostPanel;
                ActivateViewModel();
            }

            base.Show();
        }     

        public override void Hide()
        {
            // Needs an earlier activation, since DeactivateViewModel reads _viewModel.
            DeactivateViewModel();
            
            base.Hide();
        }

        protected virtual void ActivateViewModel()
        {
            // Each activation builds a new child container. SatisfyImportsOnce fills HostViewModel
            // on this director, and _viewModel is a separate export read from the same container.
            _container = _Controller.CreateFittingChildContainer();
            AttributedModelServices.SatisfyImportsOnce(_container, this);
            _viewModel = _container.GetExportedValue<AcousticAnalyzerDetailsHostViewModel>();

            _viewModel.CloseCommandExecuted += ViewModelOnCloseCommandExecuted;

            var contentViewModel = GetContentViewModel();

            _viewModel.IsLiveFitting = State.IsThereALiveFitting;
            _viewModel.ContentViewModel = contentViewModel;
            _viewModel.ContentViewModel.IsActive = true;


            State.PresetChanged += State_PresetChanged;
            // Both handlers are called once right after subscribing, to bring the content view
            // model in line with the current state. Example: with _currentMemoryIndex 0, preset 0
            // and compatible circuits, the first call changes nothing, but the enabled handler
            // then sets the flag anyway.
            State_PresetChanged(State.CurrentPresetIndex, FittingSide.Binaural);
            State.CurrentPresetEnabledChanged += State_CurrentPresetEnabledChanged;
            State_CurrentPresetEnabledChanged(null, null);

            _viewModel.IsActive = true;

            HostPanel.ContentPanel = GetContentView();
            HostPanel.ContentPanel.DataContext = contentViewModel;
            HostPanel.DataContext = _viewModel;

            // The title is the main screen name, a space, then the content's detail title.
            if(Dialog != null)
                Dialog.Title = string.Format(CultureInfo.CurrentCulture,"{0} {1}", MainScreenName, _viewModel.ContentViewModel.DetailTitle);

        }

        protected void State_CurrentPresetEnabledChanged(object sender, EventArgs e)
        {
            _viewModel.ContentViewModel.IsCurrentMemoryEnabled = State.IsCurrentPresetEnabled;
        }

        protected void State_PresetChanged(int memoryIndex, FittingSide side)
        {
            // Updates only when the preset index has actually changed, or on every call while
            // binaural circuits are incompatible.
            if (memoryIndex != _currentMemoryIndex || State.BinauralCircuitsIncompatible)
            {
                _currentMemoryIndex = memoryIndex;
                _viewModel.ContentViewModel.IsCurrentMemoryEnabled = State.IsCurrentPresetEnabled;
            }
        }

        protected void ViewModelOnCloseCommandExecuted(object sender, CloseCommandEventArgs closeCommandEventArgs)
        {
            if (Dialog != null) Dialog.ForceClose();
        }

        protected void DeactivateViewModel()
        {
            State.PresetChanged -= State_PresetChanged;
            State.CurrentPresetEnabledChanged -= State_CurrentPresetEnabledChanged;

            HostPanel.DataContext = null;

            _viewModel.IsActive = false;

            _viewModel.ContentViewModel.IsActive = false;
        }

        public override void Dispose()
        {
            // Only the container from the most recent activation is held here.
            if (_container != null)
            {
                _container.Dispose();
            }

            base.Dispose();
        }

        #endregion
    }
}
