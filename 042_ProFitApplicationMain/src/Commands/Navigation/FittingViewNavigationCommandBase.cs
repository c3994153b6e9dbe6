/*
 * Navigates to the fitting view of the subclass's ViewType and ties its availability to a list of
 * candidate fitting features. At construction and on every view change, it picks the first feature
 * that the bound fitting state supports. If that pick changes, it raises change notifications for
 * Caption, ToolTip and IsAvailable. The command is available only while in fitting, and when
 * features were given, only if one of them is supported.
 */
using ProFit.Application.GlobalViews.Navigation;
using ProFit.Application.MVC;
using System.Linq;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal abstract class FittingViewNavigationCommandBase : ViewNavigationCommandBase, IFittingViewNavigationButtonCommand
    {
        protected FittingFeatures SupportedFeature { get; private set; }

        private readonly FittingFeatures[] _featuresToCheck;

        public abstract FittingViewType ViewType { get; }

        public FittingViewNavigationCommandBase(FittingViewId viewId, params FittingFeatures[] fittingFeatures)
        {
            ViewId = viewId;
            _featuresToCheck = fittingFeatures;
            CheckFeatures();
        }

        protected override void OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            CheckFeatures();
            base.OnViewChanged(sender, e);
        }

        private void CheckFeatures()
        {
            // Outside fitting, or with no feature list, the result is None. Otherwise
            // FirstOrDefault returns the first supported feature, or the enum's default value if
            // none match.
            FittingFeatures supportedFeature = (!CurrentViewManager.Instance.IsInFitting || _featuresToCheck == null) ? FittingFeatures.None :
                _featuresToCheck.FirstOrDefault(feature => CurrentViewManager.Instance.BoundFittingState.SupportsFeature(feature));

            if (supportedFeature != SupportedFeature)
            {
                SupportedFeature = supportedFeature;

                OnPropertyChanged("Caption");
                OnPropertyChanged("ToolTip");
                OnPropertyChanged("IsAvailable");
            }
        }

        public override bool IsAvailable => CurrentViewManager.Instance.IsInFitting && (_featuresToCheck == null || SupportedFeature != FittingFeatures.None);

        public override bool IsActiveView => AppController.Instance.ActiveView is IFittingView fittingView &&
                                             fittingView.ViewType.IsEquivalentTo(ViewType);

        /// <summary>
        /// A lone None feature becomes a null list, so the command needs no feature support.
        /// </summary>
        public FittingViewNavigationCommandBase(FittingViewId viewId, FittingFeatures fittingFeature = FittingFeatures.None)
            : this(viewId, fittingFeature == FittingFeatures.None ? null : new[] { fittingFeature })
        { }

        /// <summary>
        /// Stays executable while its own view is active, even when the base check rejects it.
        /// </summary>
        public override bool CanExecute(object parameter) => base.CanExecute(parameter) || IsActiveView;

        protected override void Navigate()
        {
            AppController.Instance.NavigateToFitting(ViewType);
        }

        public FittingViewId ViewId { get; }
    }
}
