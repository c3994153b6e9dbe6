/*
 * Code-behind for the tinnitus fitting wizard view. LeftGraph and RightGraph pass content straight
 * through to content containers named in the XAML. ShowMoreDetails is a dependency property that
 * defaults to false and that ShowMoreDetailsCommand sets to true.
 */
using System.Windows;
using System.Windows.Controls;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Tinnitus
{
	/// <summary>
	/// Interaction logic for TinnitusFittingWizardView.xaml
	/// </summary>
	public partial class TinnitusFittingWizardView : UserControl
	{
		private DelegateCommand _showMoreDetailsCommand;


		public TinnitusFittingWizardView()
		{
			this.InitializeComponent();
		}

		public object RightGraph
		{
			get { return rightGraphContainer.Content; }
			set { rightGraphContainer.Content = value; }
		}

		public object LeftGraph
		{
			get { return leftGraphContainer.Content; }
			set { leftGraphContainer.Content = value; }
		}

		public static readonly DependencyProperty ShowMoreDetailsProperty =
			DependencyProperty.Register(nameof(ShowMoreDetails), typeof(bool), typeof(TinnitusFittingWizardView), new PropertyMetadata(false));

		public DelegateCommand ShowMoreDetailsCommand
		{
			get
			{
				// The command is created on first access and then cached. It only sets
				// ShowMoreDetails to true and never back to false.
				return _showMoreDetailsCommand ?? (_showMoreDetailsCommand = new DelegateCommand(_ => ShowMoreDetails = true));
			}
		}

		public bool ShowMoreDetails
		{
			// Because the value is backed by a dependency property, XAML bindings and styles can
			// set or observe it.
			get { return (bool) GetValue(ShowMoreDetailsProperty); }
			set { SetValue(ShowMoreDetailsProperty, value); }
		}
	}
}
