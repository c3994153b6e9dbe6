/*
 * Holds the soft, average, loud, max and multicurve input levels drawn on fitting graphs,
 * mirroring most of them from target-tab user preferences. Activation subscribes to preference
 * change events and to navigation view changes, then copies the current preference values in.
 * Deactivation removes those subscriptions. The average level depends on whether the AutoFit view
 * is active, so the view flag is refreshed before each average assignment. Each setter goes
 * through SetProperty with the property's name, which InputStimulusCurvesViewModel observes to
 * redraw its curves.
 */
using System.ComponentModel.Composition;
using ProFit.Application.MVC;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InputLevelsViewModel : BinauralFittingViewModel
    {
        #region Properties
        private bool _isAutoFitActiveView;
        private int _softLevel;
        private int _averageLevel;
        private int _loudLevel;
        private int _maxLevel;
        private int _multicurveLevel;
        /// <summary>
        /// One preferences facade per instance; its events update the levels only between SetActive
        /// and SetInactive.
        /// </summary>
        private TargetTabUserPreferencesFacade _targetUserPrefs = new();

        #endregion

        #region Constructor
        [ImportingConstructor]
        public InputLevelsViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        { }
        #endregion

        #region Functions

        private bool GetIsAutoFitActiveView()
        {
            return ((NavigationController)AppController.Instance).ActiveView.IsViewType(FittingViewType.AutoFit);
        }

        protected override void SetActive()
        {
            base.SetActive();
            ((NavigationController)AppController.Instance).ViewChanged += Instance_ViewChanged;
            _targetUserPrefs.TargetLevelSoftChanged += targetUserPrefs_TargetLevelSoftChanged;
            _targetUserPrefs.TargetLevelMediumChanged += targetUserPrefs_TargetLevelMediumChanged;
            _targetUserPrefs.TargetLevelLoudChanged += targetUserPrefs_TargetLevelLoudChanged;

            // The flag has to be read before AverageLevel is assigned below, because the setter
            // uses it to map -1 to 65.
            _isAutoFitActiveView = GetIsAutoFitActiveView();

            SoftLevel = _targetUserPrefs.TargetLevelSoft;
            AverageLevel = _targetUserPrefs.TargetLevelMedium;
            LoudLevel = _targetUserPrefs.TargetLevelLoud;
            // The multicurve level has no change event of its own here; it is re-read in the
            // medium-level handler instead.
            MulticurveLevel = _targetUserPrefs.MulticurveLevel;
        }

        /// <summary>
        /// Removes exactly the handlers SetActive added, so a later activation does not add a
        /// second copy of each.
        /// </summary>
        protected override void SetInactive()
        {
            ((NavigationController)AppController.Instance).ViewChanged -= Instance_ViewChanged;
            _targetUserPrefs.TargetLevelSoftChanged -= targetUserPrefs_TargetLevelSoftChanged;
            _targetUserPrefs.TargetLevelMediumChanged -= targetUserPrefs_TargetLevelMediumChanged;
            _targetUserPrefs.TargetLevelLoudChanged -= targetUserPrefs_TargetLevelLoudChanged;
            base.SetInactive();
        }

        private void targetUserPrefs_TargetLevelSoftChanged()
        {
            SoftLevel = _targetUserPrefs.TargetLevelSoft;
        }

        /// <summary>
        /// The multicurve level is refreshed together with the medium level, since no other handler
        /// updates it after activation.
        /// </summary>
        private void targetUserPrefs_TargetLevelMediumChanged()
        {
            AverageLevel = _targetUserPrefs.TargetLevelMedium;
            MulticurveLevel = _targetUserPrefs.MulticurveLevel;
        }

        private void targetUserPrefs_TargetLevelLoudChanged()
        {
            LoudLevel = _targetUserPrefs.TargetLevelLoud;
        }
        #endregion

        #region Levels Properties
        public int SoftLevel
        {
            get { return _softLevel; }
            set
            {
                // The name strings must match the property names, or PropertyObserver handlers
                // registered on these properties would not fire.
                SetProperty(ref _softLevel, value, "SoftLevel");
            }
        }
        public int AverageLevel
        {
            get { return _averageLevel; }
            set
            {
                // While AutoFit is the active view, -1 is stored as 65; in any other view -1 is
                // stored unchanged. For example, with AutoFit active, an incoming -1 gives
                // AverageLevel 65.
                if (value == -1 && _isAutoFitActiveView) { value = 65; }
                SetProperty(ref _averageLevel, value, "AverageLevel");
            }
        }
        public int LoudLevel
        {
            get { return _loudLevel; }
            set
            {
                SetProperty(ref _loudLevel, value, "LoudLevel");
            }
        }
        public int MaxLevel
        {
            get { return _maxLevel; }
            set
            {
                SetProperty(ref _maxLevel, value, "MaxLevel");
            }
        }
        public int MulticurveLevel
        {
            get { return _multicurveLevel; }
            set
            {
                SetProperty(ref _multicurveLevel, value, "MulticurveLevel");
            }
        }
        /// <summary>
        /// These fixed 50 and 90 values are exposed for binding; nothing here changes them.
        /// </summary>
        public int FiftyLevel => 50;
        public int NinetyLevel => 90;
        #endregion

        #region SpectrumCurvesFunctions
        /// <summary>
        /// Category values other than the four cases are ignored. MaxLevel is only set through this
        /// method, since no preference event feeds it.
        /// </summary>
        public void SetLevel(InputLevelCategory level, int value)
        {
            switch (level)
            {
                case InputLevelCategory.Soft:
                    SoftLevel = value;
                    break;
                case InputLevelCategory.Average:
                    AverageLevel = value;
                    break;
                case InputLevelCategory.Loud:
                    LoudLevel = value;
                    break;
                case InputLevelCategory.Max:
                    MaxLevel = value;
                    break;
            }
        }
        #endregion

        private void Instance_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            // The flag is updated before the reassignment below, so moving into or out of AutoFit
            // applies or drops the 65 substitution.
            _isAutoFitActiveView = GetIsAutoFitActiveView();
            AverageLevel = _targetUserPrefs.TargetLevelMedium; // refresh Average Level to reflect 65 input level for auto fit view
        }
    }
}
