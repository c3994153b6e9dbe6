/*
 * Provides a templated control that exposes, as dependency properties for its template to bind,
 * increment and decrement commands and adjustment sequences for the binaural, left and right
 * sides, plus CurrentSide and SupportedSide. After the template is applied, it subscribes to the
 * activate and deactivate events of PART_BinauralUpDownControl. It re-raises each of those events
 * on both PART_LeftUpDown and PART_RightUpDown, so pressing a binaural button drives the two side
 * controls together. Template parts are fetched anew on every access rather than cached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// Declares the binaural part for tooling; the left and right parts are looked up by name only
	/// in the private properties below.
	/// </summary>
	[TemplatePart(Name = "PART_BinauralUpDownControl", Type = typeof(UpDownSingleSideContextControl))]
	public class UpDownBinauralControl : Control
	{
		public static readonly DependencyProperty BinauralIncrementCommandProperty;
		public static readonly DependencyProperty BinauralDecrementCommandProperty;
		public static readonly DependencyProperty RightIncrementCommandProperty;
		public static readonly DependencyProperty RightDecrementCommandProperty;
		public static readonly DependencyProperty LeftIncrementCommandProperty;
		public static readonly DependencyProperty LeftDecrementCommandProperty;

		/// <summary>
		/// Local mode orders Tab among this control's children by their own TabIndex values, apart
		/// from the surrounding page.
		/// </summary>
		public UpDownBinauralControl()
		{
			SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Local);
		}

		/// <summary>
		/// All dependency properties are registered here, so every field holds its
		/// DependencyProperty before any instance or template can read it.
		/// </summary>
		static UpDownBinauralControl()
		{
			BinauralIncrementCommandProperty = DependencyProperty.Register("BinauralIncrementCommand", typeof(PreviewableCommand), typeof(UpDownBinauralControl), new UIPropertyMetadata(BinauralIncrementCommandPropertyChanged));
			BinauralDecrementCommandProperty = DependencyProperty.Register("BinauralDecrementCommand", typeof(PreviewableCommand), typeof(UpDownBinauralControl), new UIPropertyMetadata(BinauralDecrementCommandPropertyChanged));
			RightIncrementCommandProperty = DependencyProperty.Register("RightIncrementCommand", typeof(PreviewableCommand), typeof(UpDownBinauralControl), new UIPropertyMetadata(RightIncrementCommandPropertyChanged));
			RightDecrementCommandProperty = DependencyProperty.Register("RightDecrementCommand", typeof(PreviewableCommand), typeof(UpDownBinauralControl), new UIPropertyMetadata(RightDecrementCommandPropertyChanged));
			LeftIncrementCommandProperty = DependencyProperty.Register("LeftIncrementCommand", typeof(PreviewableCommand), typeof(UpDownBinauralControl), new UIPropertyMetadata(LeftIncrementCommandPropertyChanged));
			LeftDecrementCommandProperty = DependencyProperty.Register("LeftDecrementCommand", typeof(PreviewableCommand), typeof(UpDownBinauralControl), new UIPropertyMetadata(LeftDecrementCommandPropertyChanged));
			// These match the dynamic grid's defaults, CurrentSide Binaural and SupportedSide
			// None. The three sequences stay null until AdjustmentBinding or a binding supplies
			// them.
			CurrentSideProperty = DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(UpDownBinauralControl), new FrameworkPropertyMetadata(FittingSide.Binaural, OnCurrentSideChanged));
			SupportedSideProperty = DependencyProperty.Register("SupportedSide", typeof(FittingSide), typeof(UpDownBinauralControl), new FrameworkPropertyMetadata(FittingSide.None, OnSupportedSideChanged));
			LeftAdjustmentSequenceProperty = DependencyProperty.Register("LeftAdjustmentSequence", typeof(IAdjustmentSequence), typeof(UpDownBinauralControl), new FrameworkPropertyMetadata(null));
			RightAdjustmentSequenceProperty = DependencyProperty.Register("RightAdjustmentSequence", typeof(IAdjustmentSequence), typeof(UpDownBinauralControl), new FrameworkPropertyMetadata(null));
			BinauralAdjustmentSequenceProperty = DependencyProperty.Register("BinauralAdjustmentSequence", typeof(IAdjustmentSequence), typeof(UpDownBinauralControl), new FrameworkPropertyMetadata(null));

			// Makes WPF look up the default style keyed by this type, which is where the template
			// with the PART_ elements comes from.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownBinauralControl), new FrameworkPropertyMetadata(typeof(UpDownBinauralControl)));
		}

		/// <summary>
		/// AdjustmentBinding fills this property and its five sibling command properties from the
		/// matching side of its view model. This class only stores them for the template to bind.
		/// </summary>
		public PreviewableCommand BinauralIncrementCommand
		{
			get { return (PreviewableCommand)GetValue(BinauralIncrementCommandProperty); }
			set { SetValue(BinauralIncrementCommandProperty, value); }
		}

		private static void BinauralIncrementCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		public PreviewableCommand BinauralDecrementCommand
		{
			get { return (PreviewableCommand)GetValue(BinauralDecrementCommandProperty); }
			set { SetValue(BinauralDecrementCommandProperty, value); }
		}

		private static void BinauralDecrementCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		public PreviewableCommand RightIncrementCommand
		{
			get { return (PreviewableCommand)GetValue(RightIncrementCommandProperty); }
			set { SetValue(RightIncrementCommandProperty, value); }
		}

		private static void RightIncrementCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		public PreviewableCommand RightDecrementCommand
		{
			get { return (PreviewableCommand)GetValue(RightDecrementCommandProperty); }
			set { SetValue(RightDecrementCommandProperty, value); }
		}

		private static void RightDecrementCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{

		}

		public PreviewableCommand LeftIncrementCommand
		{
			get { return (PreviewableCommand)GetValue(LeftIncrementCommandProperty); }
			set { SetValue(LeftIncrementCommandProperty, value); }
		}

		private static void LeftIncrementCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		public PreviewableCommand LeftDecrementCommand
		{
			get { return (PreviewableCommand)GetValue(LeftDecrementCommandProperty); }
			set { SetValue(LeftDecrementCommandProperty, value); }
		}

		private static void LeftDecrementCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		#region CurrentSide DependencyProperty

		public static readonly DependencyProperty CurrentSideProperty;
		[System.ComponentModel.Category("UpDownBinauralControl")]
		public FittingSide CurrentSide
		{
			get { return (FittingSide)GetValue(CurrentSideProperty); }
			set { SetValue(CurrentSideProperty, value); }
		}

		/// <summary>
		/// Routes the static callback to the virtual instance method, so subclasses react by
		/// overriding OnCurrentSideChanged.
		/// </summary>
		private static void OnCurrentSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((UpDownBinauralControl)d).OnCurrentSideChanged(e);
		}
		/// <summary>
		/// CurrentSide has changed
		/// override this to listen for all changes of CurrenSide
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnCurrentSideChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		#endregion

		#region SupportedSide DependencyProperty
		public static readonly DependencyProperty SupportedSideProperty;
		public FittingSide SupportedSide
		{
			get { return (FittingSide)GetValue(SupportedSideProperty); }
			set { SetValue(SupportedSideProperty, value); }
		}

		/// <summary>
		/// Routes the SupportedSide callback to the overridable instance method in the same way.
		/// </summary>
		private static void OnSupportedSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

		{
			((UpDownBinauralControl)d).OnSupportedSideChanged(e);
		}
		/// <summary>
		/// SupportedSide has changed
		/// override this to listen for all changes of SupportSide
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSupportedSideChanged(DependencyPropertyChangedEventArgs e)
		{
		}
		#endregion

		#region LeftAdjustmentSequence DependencyProperty

		/// <summary>
		/// No change callback is registered, so assigning a new sequence triggers nothing in this
		/// class.
		/// </summary>
		public static readonly DependencyProperty LeftAdjustmentSequenceProperty;
		public IAdjustmentSequence LeftAdjustmentSequence
		{
			get { return (IAdjustmentSequence)GetValue(LeftAdjustmentSequenceProperty); }
			set { SetValue(LeftAdjustmentSequenceProperty, value); }
		}
		#endregion

		#region RightAdjustmentSequence DependencyProperty

		public static readonly DependencyProperty RightAdjustmentSequenceProperty;
		public IAdjustmentSequence RightAdjustmentSequence
		{
			get { return (IAdjustmentSequence)GetValue(RightAdjustmentSequenceProperty); }
			set { SetValue(RightAdjustmentSequenceProperty, value); }
		}
		#endregion

		#region BinauralAdjustmentSequence DependencyProperty

		public static readonly DependencyProperty BinauralAdjustmentSequenceProperty;
		public IAdjustmentSequence BinauralAdjustmentSequence
		{
			get { return (IAdjustmentSequence)GetValue(BinauralAdjustmentSequenceProperty); }
			set { SetValue(BinauralAdjustmentSequenceProperty, value); }
		}

		#endregion

		/// <summary>
		/// Subscribing after base.OnApplyTemplate is needed because the binaural part exists only
		/// once the template has been applied. A template without PART_BinauralUpDownControl makes
		/// the subscription throw a NullReferenceException.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			BindToBinauralButtonEvents();
		}

		/// <summary>
		/// Wires four events: activation and deactivation of the binaural increment and decrement
		/// buttons.
		/// </summary>
		private void BindToBinauralButtonEvents()
		{
			BinauralUpDown.IncrementActivate += BinauralUpDown_IncrementActivate;
			BinauralUpDown.IncrementDeactivate += BinauralUpDown_IncrementDeactivate;

			BinauralUpDown.DecrementActivate += BinauralUpDown_DecrementActivate;
			BinauralUpDown.DecrementDeactivate += BinauralUpDown_DecrementDeactivate;
		}

		/// <summary>
		/// Deactivation is forwarded to the left part first, then the right. Both side parts must
		/// exist in the template, or the forward throws.
		/// </summary>
		private void BinauralUpDown_DecrementDeactivate(object sender, RoutedEventArgs e)
		{
			LeftUpDown.RaiseDecrementDeactivateEvent();
			RightUpDown.RaiseDecrementDeactivateEvent();
		}

		private void BinauralUpDown_DecrementActivate(object sender, RoutedEventArgs e)
		{
			LeftUpDown.RaiseDecrementActivateEvent();
			RightUpDown.RaiseDecrementActivateEvent();
		}

		private void BinauralUpDown_IncrementDeactivate(object sender, RoutedEventArgs e)
		{
			LeftUpDown.RaiseIncrementDeactivateEvent();
			RightUpDown.RaiseIncrementDeactivateEvent();
		}

		/// <summary>
		/// One binaural increment activation becomes an increment activation on each side control,
		/// so both react as if their own increment had been activated.
		/// </summary>
		private void BinauralUpDown_IncrementActivate(object sender, RoutedEventArgs e)
		{
			LeftUpDown.RaiseIncrementActivateEvent();
			RightUpDown.RaiseIncrementActivateEvent();
		}

		/// <summary>
		/// Resolved through GetTemplateChild on each access. It returns null before the template is
		/// applied or if the template lacks the named part.
		/// </summary>
		private UpDownControl LeftUpDown
		{
			get
			{
				return GetTemplateChild("PART_LeftUpDown") as UpDownControl;
			}
		}

		private UpDownControl RightUpDown
		{
			get
			{
				return GetTemplateChild("PART_RightUpDown") as UpDownControl;
			}
		}

		/// <summary>
		/// Cast to UpDownSingleSideContextControl, the type named in the TemplatePart attribute; an
		/// element of another type yields null.
		/// </summary>
		private UpDownSingleSideContextControl BinauralUpDown
		{
			get
			{
				return GetTemplateChild("PART_BinauralUpDownControl") as UpDownSingleSideContextControl;
			}
		}

		/// <summary>
		/// Only a change to false is forwarded, as a disabled event on both side controls. Becoming
		/// enabled again raises nothing on them.
		/// </summary>
		private void BinauralIncrementIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(bool)e.NewValue)
			{
				LeftUpDown.RaiseIncrementDisabledEvent();
				RightUpDown.RaiseIncrementDisabledEvent();
			}
		}

		/// <summary>
		/// The decrement counterpart of the handler above, with the same rule that only a change to
		/// false is forwarded.
		/// </summary>
		private void BinauralDecrementIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(bool)e.NewValue)
			{
				LeftUpDown.RaiseDecrementDisabledEvent();
				RightUpDown.RaiseDecrementDisabledEvent();
			}
		}
	}
}
