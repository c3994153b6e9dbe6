namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	using ProFit.Framework.Components;
	using ProFit.Framework.Preferences.UserPreferencesLogicCore;

	using Zenrovio.Shared.Framework.MVVM;

	using ProFitStringEnums;

	/// <summary>
	/// Interaction logic for DeviceGuideTipsForSuccessPage.xaml
	/// </summary>
	public partial class DeviceGuideTipsForSuccessPage : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceGuideTipsForSuccessPage" /> class.
		/// </summary>
		public DeviceGuideTipsForSuccessPage()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// DeviceGuideTipsForSuccessPageViewModel
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DeviceGuideTipsForSuccessPageViewModel : DeviceGuidePageViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceGuideTipsForSuccessPageViewModel"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		[ImportingConstructor]
		public DeviceGuideTipsForSuccessPageViewModel(IFittingViewModelContext context)
			: base(context)
		{
			// Built once at construction; preference changes made later do not show until a new
			// view model is created.
			this.TipsForSuccess = BuildTipsForSuccess();
		}

		/// <summary>
		/// This provides tips for success that are populated from user prefs
		/// </summary>
		/// <returns>List of strings</returns>
		protected virtual IEnumerable<string> BuildTipsForSuccess()
		{
			// A new facade is made on each build; the tips come from the user preferences it
			// reads.
			DeviceGuideTabUserPreferencesFacade deviceGuideTabUserPreferencesFacade =
				new DeviceGuideTabUserPreferencesFacade();

			List<string> tipsForSuccess = new List<string>();
			// The numbers shown are kept separate from i, so skipped tips leave no gaps. For
			// example, if only tips 1 and 3 are included, they print as "1." and "2.".
			int currentNumber = 1;
			const string TipNamePrefix = "Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuideTip";
			// TipsForSuccess is enumerated again on each pass of Count() and ElementAt(i), which
			// costs O(n²) on a lazy sequence.
			for (int i = 0;
				i < deviceGuideTabUserPreferencesFacade.TipsForSuccess.Count();
				i++)
			{
				DeviceGuideTabTipForSuccess tipForSuccess = deviceGuideTabUserPreferencesFacade.TipsForSuccess.ElementAt(i);
				if (tipForSuccess.Include && !string.IsNullOrWhiteSpace(tipForSuccess.Text))
				{
					// The key suffix is the tip's position in the preferences and starts at 1, so
					// the second tip maps to ...DeviceGuideTip2, whether or not earlier tips are
					// skipped.
					string translationKey = TipNamePrefix + (i + 1).ToString();
					// A tip still equal to its UI-language default is replaced by its
					// report-language translation; text the user has edited is printed exactly as
					// typed.
					string tipVal = tipForSuccess.Text == UITranslator.GetString(translationKey)
						? DeviceGuideTranslator.GetProFitString(translationKey)
						: tipForSuccess.Text;
					// Two spaces follow the number, as in "3.  text".
					tipsForSuccess.Add(currentNumber + ".  " + tipVal);
					currentNumber++;
				}
			}

			return tipsForSuccess;
		}

		/// <summary>
		/// Gets the tips for success.
		/// </summary>
		/// <value>The tips for success.</value>
		public IEnumerable<string> TipsForSuccess
		{
			get;
			private set;
		}
	}
}
