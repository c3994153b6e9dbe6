/*
 * Defines the T2 remote page of the device guide as a WPF user control, plus a view model exported
 * through MEF with a new instance per import. The view model keeps the injected configuration
 * panel view model and exposes two instruction pairs, each holding two translated strings.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Windows;
	using System.Windows.Controls;

	using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
	using ProFit.RemoteProgramming.Data;

	using Zenrovio.Shared.Framework.MVVM;

	using ProFitStringEnums;

	/// <summary>
	/// Interaction logic for DeviceGuideT2RemotePage.xaml
	/// </summary>
	public partial class DeviceGuideT2RemotePage : UserControl
	{
		public DeviceGuideT2RemotePage()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// DeviceGuideT2RemotePageViewModel
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DeviceGuideT2RemotePageViewModel : DeviceGuidePageViewModel
	{
		/// <summary>
		/// MEF supplies both arguments; the panel view model is stored as given and is not changed
		/// here.
		/// </summary>
		[ImportingConstructor]
		public DeviceGuideT2RemotePageViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel)
			: base(context)
		{
			this.ConfigurationPanelViewModel = configurationPanelViewModel;
		}

		#region Properties

		/// <summary>
		/// Gets the configuration panel view model.
		/// </summary>
		/// <value>The configuration panel view model.</value>
		public ConfigurationPanelViewModel ConfigurationPanelViewModel { get; private set; }

		/// <summary>
		/// This provides instructions for the activity
		/// </summary>
		public virtual IEnumerable<Tuple<string, string>> Instructions
		{
			// Builds a new list of two translated pairs on every read; subclasses may override the
			// property.
			get
			{
				return new List<Tuple<string, string>>
				{
					Tuple.Create(DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink_T_Memo_Left_1), DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink_PressAndHold)),
					Tuple.Create(DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink_T_Memo_Left_2), DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink_Paired)),
				};
			}
		}

		#endregion
	}
}
