/*
 * Hosts the list of detected programmers and exposes a bindable heading text. A mouse-up on its
 * rectangle clears every selection in the ProgrammerCollectionViewModel it is bound to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;

using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// Interaction logic for DetectedProgrammersPanel.xaml
    /// </summary>
    public partial class DetectedProgrammersPanel : UserControl
    {
        public DetectedProgrammersPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless the DataContext is a ProgrammerCollectionViewModel; otherwise each
        /// programmer is set unselected, and each one that changes raises its own SelectedChanged.
        /// </summary>
        private void Rectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is ProgrammerCollectionViewModel viewModel)
            {
                viewModel.UnselectAll();
            }
        }

        #region Control Display Properties

        /// <summary>
        /// <see cref="ProgrammerTypeDisplay" />
        /// </summary>
        public static readonly DependencyProperty ProgrammerTypeDisplayProperty = DependencyProperty.Register(
            nameof(ProgrammerTypeDisplay), typeof(string), typeof(DetectedProgrammersPanel),
            new FrameworkPropertyMetadata(UITranslator.GetString(Received_Programmer)));

        /// <summary>
        /// Gets or sets the programmer type text shown by the panel.
        /// </summary>
        public string ProgrammerTypeDisplay
        {
            // The default value is the translated Received_Programmer string, read once when the
            // type is initialized, so it reflects the UI language active at that moment.
            get { return (string)GetValue(ProgrammerTypeDisplayProperty); }
            set { SetValue(ProgrammerTypeDisplayProperty, value); }
        }
        #endregion

    }
}
