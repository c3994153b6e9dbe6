/*
 * Starts the programmer search when the panel first gets a DataContext, by queuing
 * InitializeWithProgrammersAsync on the dispatcher, and clears every selection when its rectangle
 * gets a left-button release.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// Interaction logic for ProgrammerSelectionPanel.xaml
    /// </summary>
    public partial class ProgrammerSelectionPanel : UserControl
    {
        private bool _CalledSearchProgrammersIfNeeded;

        public ProgrammerSelectionPanel()
        {
            InitializeComponent();

            this.DataContextChanged += ProgrammerSelectionPanel_DataContextChanged;
        }

        /// <summary>
        /// The flag is set only after the queued initialization has been started, so later
        /// DataContext changes do not start another search.
        /// </summary>
        private async void ProgrammerSelectionPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Only do this once
            if (!_CalledSearchProgrammersIfNeeded)
            {
                // Input priority sits below Loaded and Render, so pending loading and rendering
                // work runs before the search begins.
                await Dispatcher.BeginInvoke(new System.Func<Task>(async () => await InitializeViewModelAsync()), DispatcherPriority.Input);
                _CalledSearchProgrammersIfNeeded = true;
            }
        }

        private async Task InitializeViewModelAsync()
        {
            // The DataContext must be a ProgrammerSelectionViewModel; otherwise the as-cast yields
            // null and awaiting the call throws.
            await (DataContext as ProgrammerSelectionViewModel).InitializeWithProgrammersAsync();
        }

        private void Rectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((ProgrammerSelectionViewModel)DataContext).UnselectAll();
        }
    }
}
