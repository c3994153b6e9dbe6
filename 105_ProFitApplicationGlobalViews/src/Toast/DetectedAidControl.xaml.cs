/*
 * Code-behind for the card that shows one detected hearing aid, whose DataContext must be an
 * IDetectedAid. Pressing the mouse on its grid toggles that aid's IsSelected flag, gated by the
 * aid's side validity and the control's IsSelectable property. Setting
 * IsRequestingVisualIdentification to true scrolls the card into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ProFit.Application.GlobalViews.Toast
{
	public partial class DetectedAidControl : UserControl
	{
		public DetectedAidControl()
		{
			InitializeComponent();
			DataContextChanged += new DependencyPropertyChangedEventHandler(DetectedAidControl_DataContextChanged);
		}

		void DetectedAidControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Null passes this check, but any context that is not an IDetectedAid throws as soon
			// as it is assigned rather than at the first click.
			if (DataContext != null && !(DataContext is IDetectedAid))
			{
				throw new Exception("CommunicationsViewModel is being added to devices detected.  BAD!");
			}
		}

		void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var vm = (IDetectedAid)DataContext;
			// Both conditions must hold: with IsSelectable false (its default is true) or an
			// invalid side, clicks leave the selection unchanged.
			if (vm.IsSideValid && IsSelectable)
			{
				vm.IsSelected = !vm.IsSelected;
			}
		}

		// When the control's IsRequestingVisualIdentification property is set to true, this callback
		// will ensure that the control is able to be seen by bringing it into the view.
		protected static void OnIsRequestingVisualIdentificationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to true acts; setting the value back to false leaves the view where it
			// is.
			if (d is DetectedAidControl control && e.NewValue is bool isRequestingVisualIdentification && isRequestingVisualIdentification)
			{
				control.BringIntoView();
			}
		}

		public bool IsRequestingVisualIdentification
		{
			get { return (bool)GetValue(IsRequestingVisualIdentificationProperty); }
			set { SetValue(IsRequestingVisualIdentificationProperty, value); }
		}
				
		/// <summary>
		/// Defaults to false; WPF runs the callback only when the value actually changes, so
		/// setting true twice in a row scrolls only once.
		/// </summary>
		public static readonly DependencyProperty IsRequestingVisualIdentificationProperty =
			DependencyProperty.Register("IsRequestingVisualIdentification", typeof(bool), typeof(DetectedAidControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsRequestingVisualIdentificationChanged)));

		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}
		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DetectedAidControl), new UIPropertyMetadata(false));

		public bool IsSelectable
		{
			get { return (bool)GetValue(IsSelectableProperty); }
			set { SetValue(IsSelectableProperty, value); }
		}
		public static readonly DependencyProperty IsSelectableProperty =
			DependencyProperty.Register("IsSelectable", typeof(bool), typeof(DetectedAidControl), new UIPropertyMetadata(true));


		public double FlippedFactor
		{
			get { return (double)GetValue(FlippedFactorProperty); }
			set { SetValue(FlippedFactorProperty, value); }
		}
		public static readonly DependencyProperty FlippedFactorProperty =
			DependencyProperty.Register("FlippedFactor", typeof(double), typeof(DetectedAidControl), new UIPropertyMetadata(0.0));
	}
}
