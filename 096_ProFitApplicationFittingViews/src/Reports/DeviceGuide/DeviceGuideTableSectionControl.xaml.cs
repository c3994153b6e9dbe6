/*
 * Defines a device guide table section as a WPF user control. It exposes three dependency
 * properties, a header string, a dual-style text view model and a generic table view model, so
 * markup can bind them.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System.Windows;
	using System.Windows.Controls;

	using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
	using ProFit.Controls.General.WPF;

	/// <summary>
	/// DeviceGuideTableSectionControl
	/// </summary>
	public partial class DeviceGuideTableSectionControl : UserControl
	{
		/// <summary>
		/// Registered without metadata, so each of these properties defaults to null and has no
		/// change callback; the CLR wrappers below only call GetValue and SetValue.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty
		= DependencyProperty.Register("Header", typeof(string), typeof(DeviceGuideTableSectionControl));

		public static readonly DependencyProperty DualStyleTextProperty
			= DependencyProperty.Register("DualStyleText", typeof(DualStyleTextBlockViewModel), typeof(DeviceGuideTableSectionControl));

		public static readonly DependencyProperty TableDataProperty
			= DependencyProperty.Register("TableData", typeof(GenericTableViewModel), typeof(DeviceGuideTableSectionControl));

		public DeviceGuideTableSectionControl()
		{
			this.InitializeComponent();
		}

		#region Properties

		public string Header
		{
			get { return (string)this.GetValue(HeaderProperty); }
			set { this.SetValue(HeaderProperty, value); }
		}

		public DualStyleTextBlockViewModel DualStyleText
		{
			get { return (DualStyleTextBlockViewModel)this.GetValue(DualStyleTextProperty); }
			set { this.SetValue(DualStyleTextProperty, value); }
		}

		public GenericTableViewModel TableData
		{
			get { return (GenericTableViewModel)this.GetValue(TableDataProperty); }
			set { this.SetValue(TableDataProperty, value); }
		}

		#endregion
	}
}
