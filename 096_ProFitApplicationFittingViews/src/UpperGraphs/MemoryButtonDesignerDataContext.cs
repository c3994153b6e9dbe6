using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using Zenrovio.Shared.Framework.MVVM;


namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Design data context for the memory buttons.
    /// </summary>
    public class MemoryButtonDesignerDataContext : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing value for the isPopupOpen property.
        /// </summary>
        private bool _IsPopupOpen;

        /// <summary>
        /// Constructor for the memory button design data context.
        /// </summary>
        public MemoryButtonDesignerDataContext()
        {
            // The popup command only ever opens the popup; closing goes through IsPopupOpen
            // directly.
            OpenPopupCommand = new DelegateCommand(ExecuteOpenPopup);
        }

        /// <summary>
        /// The memory index.
        /// </summary>
        public int MemoryIndex { get; set; }

        /// <summary>
        /// A flag to determine whether this is the current memory.
        /// </summary>
        public bool IsCurrentMemory { get; set; }

        /// <summary>
        /// The environment name.
        /// </summary>
        public string CurrentEnvironmentName { get; set; }

        /// <summary>
        /// The command to open the popup.
        /// </summary>
        public ICommand OpenPopupCommand { get; set; }

        /// <summary>
        /// Call to open the popup.
        /// </summary>
        /// <param name="obj">True to open the popup. False to not open the popup.</param>
        public void ExecuteOpenPopup(object obj)
        {
            // The parameter must be a boxed bool; null or any other type throws on the cast.
            if ((bool)obj)
            {
                IsPopupOpen = true;
            }
        }

        /// <summary>
        /// A flag to determine whether the popup should be open or closed.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return _IsPopupOpen; }
            set
            {
                // Notification is raised only on a real change, so setting the same value twice
                // raises nothing.
                if (_IsPopupOpen != value)
                {
                    _IsPopupOpen = value;

                    if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsPopupOpen"));
                }
            }
        }

        /// <summary>
        /// An event for property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Design-time shape that adds placement and per-side environment lists to the memory button
    /// data context.
    /// </summary>
    public class MemoryButtonDesignerVM : MemoryButtonDesignerDataContext
    {
        /// <summary>
        /// Gets or sets how the panel popup behaves relative to its PlacementTarget.
        /// </summary>
        public PlacementMode Placement
        {
            get;
            set;
        }

        public System.Collections.Generic.IEnumerable<EnvAdjustmentViewModel>
            LeftEnvironments
        {
            get;
            set;
        }

        public System.Collections.Generic.IEnumerable<EnvAdjustmentViewModel>
            RightEnvironments
        {
            get;
            set;
        }
    }
}
