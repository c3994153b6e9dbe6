/*
 * Code-behind for the main label control; the constructor only loads its XAML, and no other logic
 * is added.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Interaction logic for FeedbackCancellerMainLabel.xaml
    /// </summary>
    public partial class FeedbackCancellerMainLabel : UserControl
    {
        public FeedbackCancellerMainLabel()
        {
            InitializeComponent();
        }
    }
}
