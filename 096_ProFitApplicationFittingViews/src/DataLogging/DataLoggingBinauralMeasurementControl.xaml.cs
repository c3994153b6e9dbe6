/*
 * Code-behind for a user control that loads its XAML content and exposes four dependency
 * properties: three strings (Label, SubLabel, UnitLabel) and an IValueConverter. Each CLR property
 * is a thin wrapper over GetValue and SetValue, so its value can come from bindings, styles or
 * direct assignment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DataLogging
{
	/// <summary>
	/// Interaction logic for DataLoggingBinauralMeasurementControl.xaml
	/// </summary>
	public partial class DataLoggingBinauralMeasurementControl : UserControl
	{
		#region Public Properties

		public String Label
		{
			get { return (String)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		public String SubLabel
		{
			get { return (String)GetValue(SubLabelProperty); }
			set { SetValue(SubLabelProperty, value); }
		}

		public String UnitLabel
		{
			get { return (String)GetValue(UnitLabelProperty); }
			set { SetValue(UnitLabelProperty, value); }
		}

		/// <summary>
		/// Typed as IValueConverter, so a caller can pass in any converter instance, which this
		/// code-behind only stores.
		/// </summary>
		public IValueConverter ValueConverter
		{
			get { return (IValueConverter)GetValue(ValueConverterProperty); }
			set { SetValue(ValueConverterProperty, value); }
		}
		#endregion
		#region ctor
		public DataLoggingBinauralMeasurementControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Static Locals
		/// <summary>
		/// Registered without metadata, so each property defaults to null and has no change
		/// callback. Static initialisation runs before any instance exists, so declaring these
		/// fields after the constructor does no harm.
		/// </summary>
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(String), typeof(DataLoggingBinauralMeasurementControl));

		public static readonly DependencyProperty SubLabelProperty = DependencyProperty.Register("SubLabel", typeof(String), typeof(DataLoggingBinauralMeasurementControl));
		
		public static readonly DependencyProperty UnitLabelProperty = DependencyProperty.Register("UnitLabel", typeof(String), typeof(DataLoggingBinauralMeasurementControl));

		public static readonly DependencyProperty ValueConverterProperty = DependencyProperty.Register("ValueConverter", typeof(IValueConverter), typeof(DataLoggingBinauralMeasurementControl));
		#endregion

	}
}
