using System;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// One collapsible section; expansion is driven through IsSelected, Select and Deselect rather
    /// than by setting IsExpanded from outside.
    /// </summary>
    public class AccordionSectionViewModel : ViewModelBase
    {
        private bool isHidden;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isEnabled;
        private bool _highlightBorder;

        /// <summary>
        /// Sections start collapsed and enabled; IsSelected starts false because it is not set
        /// here.
        /// </summary>
        public AccordionSectionViewModel(bool allowUserCollapsing, string automationID) : base(null)
        {
            AllowUserCollapsing = allowUserCollapsing;
            AutomationId = automationID;
            IsExpanded = false;
            IsEnabled = true;
        }

        public bool IsHidden
        {
            get => isHidden;
            set => SetProperty(ref isHidden, value, "IsHidden");
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // if we're collpasing the section and user collapsing is 
                // allowed, then allow the section to collapse, as long as
                // we're not also expanding the section
                if (!value && AllowUserCollapsing)
                {
                    IsExpanded = !IsExpanded;
                    _isSelected = value;
                }

                // inform the view model to offer some validation
                if (value == true && _isEnabled)
                {
                    bool allowExpand = false;

                    // Any exception from OnSelected is treated as a veto, so a failing check
                    // leaves the section unselected instead of propagating.
                    try
                    {
                        allowExpand = this.OnSelected();
                    }
                    catch
                    {
                        allowExpand = false;
                    }

                    // view model has given us permission to go ahead and expand
                    if (allowExpand)
                    {
                        _isSelected = value;
                        
                        IsExpanded = value;

                        // Other sections are closed only after this one has expanded; without a
                        // parent callback the section expands alone.
                        if (DeselectOtherSections != null)
                        {
                            DeselectOtherSections(this); 
                        }
                    }
                }

                this.OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            // Collapsed fires only on a real change to false, not when already collapsed.
            protected set
            {
                if (SetProperty(ref _isExpanded, value, "IsExpanded") && !value)
                {
                    this.OnCollapsed();
                }
            }
        }
        protected virtual void OnCollapsed()
        {
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value, "IsEnabled");
        }

        public string AutomationId { get; private set; }

        public Action<AccordionSectionViewModel> DeselectOtherSections { get; set; }

        public bool AllowUserCollapsing { get; set; }

        /// <summary>
        /// Skips OnSelected and the user-collapsing rule; always ends collapsed.
        /// </summary>
        public virtual void Deselect()
        {
            _isSelected = false;
            this.OnPropertyChanged("IsSelected");

            IsExpanded = false;
        }

        // Select allows the ViewModel to programatically select this view inside of its parent container.
        // This does not cause the selection to be checked for legality.
        public void Select()
        {
            _isSelected = true;
            this.OnPropertyChanged("IsSelected");

            IsExpanded = true;
        }

        /// <summary>
        /// Override to veto expansion by returning false.
        /// </summary>
        protected virtual bool OnSelected()
        {
            return true;
        }

        public bool HighlightBorder
        {
            get => _highlightBorder;
            set => SetProperty(ref _highlightBorder, value, "HighlightBorder");
        }

    }
}
