/*
 * Holds the bindable state of the fitting screen: title texts, upper and lower content with their
 * visibility, side button visibility and memory bar visibility. Every bindable setter goes through
 * SetProperty, so bound views are told of changes. Memory bar visibility follows the feature
 * support service. It is read once in the constructor and recomputed whenever the service reports
 * that the supported features changed.
 */
using System;
using ProFit.Framework.Components;
using System.Windows;
using ProFit.Application.FittingViews.AdjustmentBinding;
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore.FittingAdjustments;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Exported to MEF with NonShared creation, so each import receives its own new instance rather
    /// than a shared one.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class FittingScreenViewModel : AdjustmentFittingViewModel
    {
        private readonly IFittingFeatureSupportService _featureSupportService;
        private string _title;
        private string _subTitle;
        private string _subTitleToolTip;
        private FrameworkElement _lowerContent;
        private object _upperContent;
        private bool _isLowerContentVisible;
        private bool _isUpperContentVisible;
        private bool _isMemoryBarVisible;

        public IDisplayServices DisplayServices { get; private set; }
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; private set; }

        /// <summary>
        /// Side buttons start visible. Every other flag starts false, and every text and content
        /// value starts null.
        /// </summary>
        private bool _areSideButtonsVisible = true;

        #region Public Constructors

        /// <summary>
        /// MEF supplies all the services through this constructor. The feature change handler is
        /// attached before the first read of memory bar support, and both work out the value with
        /// the same IsSupportedByActiveView call.
        /// </summary>
        [ImportingConstructor]
        public FittingScreenViewModel(IDisplayServices displayServices, 
            ICurrentMemoryIndexProvider currentMemoryIndexProvider, 
            IEventTransactionManager eventTransactionManager, 
            IFittingViewModelContext context,
            IFittingFeatureSupportService featureSupportService)
            : base(context)
        {
            DisplayServices = displayServices;
            CurrentMemoryIndexProvider = currentMemoryIndexProvider;
            _featureSupportService = featureSupportService;
            _featureSupportService.SupportedFittingFeaturesChanged += FeatureSupportService_SupportedFittingFeaturesChanged;

            IsMemoryBarVisible = _featureSupportService.IsSupportedByActiveView(Application.MVC.FittingFeatures.MemoryBar);
        }
        #endregion

        /// <summary>
        /// A plain auto-property: unlike the other properties it raises no change notification, so
        /// a binding sees a new value only when it reads the property again.
        /// </summary>
        public bool IsTopazFitting { get; set; }

        #region Public Properties

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, nameof(Title)); }
        }

        public string SubTitle
        {
            get { return _subTitle; }
            set { SetProperty(ref _subTitle, value, nameof(SubTitle)); }
        }

        public string SubTitleToolTip
        {
            get { return _subTitleToolTip; }
            set { SetProperty(ref _subTitleToolTip, value, nameof(SubTitleToolTip)); }
        }

        /// <summary>
        /// LowerContent must be a FrameworkElement, whereas UpperContent accepts any object.
        /// </summary>
        public FrameworkElement LowerContent
        {
            get { return _lowerContent; }
            set { SetProperty(ref _lowerContent, value, nameof(LowerContent)); }
        }

        public object UpperContent
        {
            get { return _upperContent; }
            set { SetProperty(ref _upperContent, value, nameof(UpperContent)); }
        }

        public bool IsLowerContentVisible
        {
            get { return _isLowerContentVisible; }
            set { SetProperty(ref _isLowerContentVisible, value, nameof(IsLowerContentVisible)); }
        }

        public bool IsUpperContentVisible
        {
            get { return _isUpperContentVisible; }
            set { SetProperty(ref _isUpperContentVisible, value, nameof(IsUpperContentVisible)); }
        }

        public bool AreSideButtonsVisible
        {
            get { return _areSideButtonsVisible; }
            set { SetProperty(ref _areSideButtonsVisible, value, nameof(AreSideButtonsVisible)); }
        }

        #endregion Public Properties

        #region Feature Support determined properties

        /// <summary>
        /// Recomputes memory bar support for the active view whenever the service signals a change.
        /// Assigning through the property raises the notification for bound views.
        /// </summary>
        private void FeatureSupportService_SupportedFittingFeaturesChanged(object sender, EventArgs e)
        {
            IsMemoryBarVisible = _featureSupportService.IsSupportedByActiveView(Application.MVC.FittingFeatures.MemoryBar);
        }

        public bool IsMemoryBarVisible
        {
            get { return _isMemoryBarVisible; }
            set { SetProperty(ref _isMemoryBarVisible, value, nameof(IsMemoryBarVisible)); }
        }

        #endregion Feature Support determined properties
    }
}
