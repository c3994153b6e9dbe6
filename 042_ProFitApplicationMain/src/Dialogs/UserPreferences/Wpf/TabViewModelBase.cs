using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// A base class for a tab contained in the view model of the user preferences dialog.
    /// </summary>
    public class TabViewModelBase : PropertyChangedViewModel
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TabViewModelBase class.
        /// </summary>
        /// <param name="parent">A reference to the view model that contains this tab.</param>
        public TabViewModelBase(UserPreferencesViewModel parent)
        {
            _parent = parent;
        }

        #endregion //Constructors

        #region public methods

        /// <summary>
        /// Applies any changes the user has made to the backend configuration.
        /// </summary>
        public virtual bool ApplyChanges()
        {
            return true;
        }

        /// <summary>
        /// Restores all configuration data to its defaults.
        /// </summary>
        /// <remarks>
        /// This will also have the side effect of causing the 
        /// IsDirty member to return true.
        /// </remarks>
        public virtual void RestoreToDefaults()
        {
        }

        /// <summary>
        /// This method is called after the user preferences dialog
        /// closes.
        /// 
        /// Override this method if any cleanup after this dialog is closed
        /// should happen.
        /// </summary>
        public virtual void OnClosed()
        {
        }

        #endregion //public methods

        #region public properties

        /// <summary>
        /// The associated enumeration member of UserPreferenceTab that this tab is designed to handle.
        /// It might not make sense for every tab to have a corresponding UserPreferenceTab, so
        /// some tabs will just return UserPreferenceTab.None.
        /// </summary>
        public virtual UserPreferenceTab UserPreferenceType
        {
            get
            {
                return UserPreferenceTab.General;
            }
        }

        /// <summary>
        /// The text to use as a header in UI elements.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // Derived tabs are expected to override this with a translated name.
                return "Unknown";
            }
        }

        /// <summary>
        /// Whether this is the tab that the user currently has open.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value, ((ExpressionEvaluator<TabViewModelBase>)((m) => m.IsSelected)));
            }
        }

        /// <summary>
        /// True if something in the settings for this tab has been changed by the user
        /// but not yet committed to the back end.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                // The parent is notified only when the value actually changes, so setting the same
                // value again raises nothing.
                if (SetProperty(ref _isDirty, value, ((ExpressionEvaluator<TabViewModelBase>)((m) => m.IsDirty))))
                {
                    // The parent given to the constructor must not be null, or the first dirty
                    // change throws.
                    _parent.OnDirtyChanged();
                }
            }
        }

        #endregion //public properties

        #region public members

        protected UserPreferencesViewModel _parent;
        private bool _isSelected;
        private bool _isDirty;
        protected bool _restoringToDefaults;
        #endregion //public members
    }
}
