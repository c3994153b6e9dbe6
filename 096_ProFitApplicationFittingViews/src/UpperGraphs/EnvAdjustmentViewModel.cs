using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Represents an environment adjustment on the EnvAdjustment card list.
    /// </summary>
    public class EnvAdjustmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing value for the name.
        /// </summary>
        private string _Name;
        /// <summary>
        /// The backing value for the checked property.
        /// </summary>
        private bool _IsChecked;
        /// <summary>
        /// The backing value for the enabled property.
        /// </summary>
        private bool _IsEnabled;
        /// <summary>
        /// The backing value for the child environments.
        /// </summary>
        private IEnumerable<EnvAdjustmentViewModel> _Children;
        /// <summary>
        /// A flag to determine whethe the secondary list is highlighted or not.
        /// </summary>
        private bool _IsHighlightedArtificially;
        /// <summary>
        /// The backing value for the highlighted property.
        /// </summary>
        private bool _IsHighlighted;

        /// <summary>
        /// Constructor for the environment adjustment.
        /// </summary>
        public EnvAdjustmentViewModel()
        {
            // Items start enabled; only an explicit false disables them.
            IsEnabled = true;
            SelectCommand = new DelegateCommand(ExecuteSelectCommand);
        }

        /// <summary>
        /// A sets the environment selected.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteSelectCommand(object obj)
        {
            IsChecked = true;
        }

        /// <summary>
        /// The single selection mediator for the children environment adjustments.
        /// </summary>
        public SingleSelectionMediator ChildrenSingleSelectionMediator { get; private set; }

        /// <summary>
        /// The name of the environment adjustment.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// A flag to determine whether teh environment adjustment is checked or not.
        /// </summary>
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // Unlike the other setters this always raises IsChecked, even when the value is
                // unchanged, so re-selecting an already checked item still notifies listeners.
                _IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// A flag to determine whether the environment adjustment is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// The listing of child environment adjustments.
        /// </summary>
        public IEnumerable<EnvAdjustmentViewModel> Children
        {
            get { return _Children; }
            set
            {
                // Each assignment builds a new mediator and hooks it; the old mediator keeps its
                // handler, so replacing Children repeatedly leaves earlier subscriptions alive.
                _Children = value;
                ChildrenSingleSelectionMediator = new SingleSelectionMediator(_Children);
                ChildrenSingleSelectionMediator.MediatedObjectSelected +=
                    ChildrenSingleSelectionMediator_MediatedObjectSelected;
            }
        }

        /// <summary>
        /// Handles the event of when the single selection mediator for teh children has one selected.
        /// </summary>
        private void ChildrenSingleSelectionMediator_MediatedObjectSelected(object sender, SingleSelectionMediator.MediatedObjectSelectedEventArgs e)
        {
            // An item whose name contains "Normal Offset" takes the name of its checked child, so
            // after the first child pick the name no longer matches and later picks leave the name
            // unchanged.
            if (Name.Contains("Normal Offset")
                && Children != null)
            {
                // First() throws if no child is checked at the moment the mediator reports a
                // selection.
                Name = Children.Where(o => o.IsChecked).First().Name;
            }
            // Selecting any child also checks this parent item.
            IsChecked = true;
        }

        /// <summary>
        /// The command to call when an environment selection changes.
        /// </summary>
        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// A flag to determine whether in the background the environment is
        /// selected, but the side is not.
        /// </summary>
        public bool IsHighlightedArtificially
        {
            get { return _IsHighlightedArtificially; }
            set
            {
                if (_IsHighlightedArtificially != value)
                {
                    _IsHighlightedArtificially = value;
                    OnPropertyChanged("IsHighlightedArtificially");
                }
            }
        }

        /// <summary>
        /// A flag to determine whether the environment adjustment is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return _IsHighlighted; }
            set
            {
                if (_IsHighlighted != value)
                {
                    _IsHighlighted = value;
                    OnPropertyChanged("IsHighlighted");
                }
            }
        }

        /// <summary>
        /// Event to handle the property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property on this view model changes.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying is not done here, so the null check and the invoke read the event field
            // twice.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
