using System;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.Tinnitus.TableControl;
using ProFit.Framework.Communications;

namespace ProFit.Application.FittingViews.Tinnitus.FineTuningSection
{
    /// <summary>
    /// TinnitusFineTuningPanelViewModel details
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TinnitusFineTuningPanelViewModel : TinnitusAccordionPanelViewModel, IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Created once in the constructor and set to null on Dispose; members that dereference it
        /// assume Dispose has not run.
        /// </summary>
        private TinnitusTablesViewModel _tinnitusTablesViewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        public TinnitusFineTuningPanelViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider)
            : base(context, currentMemoryIndexProvider)
        {
            TinnitusTablesViewModel = new TinnitusTablesViewModel(this);
        }

        /// <summary>
        /// The TinnitusTablesViewModel that holds the relevant properties for the two tinnitus GainTableControls
        /// </summary>
        public TinnitusTablesViewModel TinnitusTablesViewModel
        {
            get => _tinnitusTablesViewModel;
            set => SetProperty(ref _tinnitusTablesViewModel, value);
        }

        /// <summary>
        /// Notify the view-model that it has been made active. This will set the IsActive flag on its tables viewmodel.
        /// </summary>
        protected override void SetActive()
        {
            // Base state changes first, then the tables follow, so the tables never become active
            // before the panel.
            base.SetActive();
            TinnitusTablesViewModel.IsActive = true;
        }

        /// <summary>
        /// Notify the view-model that it has been made inactive. This will set the IsActive flag on its tables viewmodel.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();
            TinnitusTablesViewModel.IsActive = false;
        }

        /// <summary>
        /// Dispose of the tinnitus panel view-model
        /// </summary>
        public void Dispose()
        {
            // Dispose may be called more than once; the flag makes later calls do nothing instead
            // of disposing a null tables view-model.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            TinnitusTablesViewModel.Dispose();
            // Setting through the property raises a change notification so bound views drop their
            // reference.
            TinnitusTablesViewModel = null;
        }
    }
}
