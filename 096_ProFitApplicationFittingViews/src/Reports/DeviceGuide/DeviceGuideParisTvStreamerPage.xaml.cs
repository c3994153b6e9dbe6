/*
 * Defines the TV streamer page of the device guide as a WPF user control, plus a view model
 * exported through MEF with a new instance per import. The view model's constructor fills
 * ImageWithLegendViewModel once, choosing an image type, three legend strings and a title. It uses
 * the Afton TV streamer set when at least one fitted instrument supports LE Audio accessories, and
 * the Paris TV streamer set otherwise. All texts come from DeviceGuideTranslator in the base
 * class.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
	using ProFit.Framework.Utils;

	using Zenrovio.Shared.Framework.MVVM;

	using ProFitStringEnums;

	/// <summary>
	/// Interaction logic for DeviceGuideTvStreamerPage.xaml
	/// </summary>
	public partial class DeviceGuideParisTvStreamerPage : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceGuideParisTvStreamerPage" /> class.
		/// </summary>
		public DeviceGuideParisTvStreamerPage()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// DeviceGuideTvStreamerPageViewModel
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DeviceGuideTvStreamerPageViewModel : DeviceGuidePageViewModel
	{
		/// <summary>
		/// The base constructor runs first, so the context and DeviceGuideTranslator are available
		/// to the branch below.
		/// </summary>
		[ImportingConstructor]
		public DeviceGuideTvStreamerPageViewModel(IFittingViewModelContext context)
			: base(context)
		{
			// Any is true as soon as one instrument qualifies, so a mixed left/right fitting still
			// gets the LE Audio layout; an empty instrument list gives false and falls to the
			// Paris branch.
			if (context.Instruments.Any(fi => FeatureUtils.SupportsLEAudioAccessories(fi.VirtualHearingAid)))
			{
				// LE Audio case: shows the Afton image, a shared general instruction line, then an
				// Afton-specific line and one Paris legend line.
				ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel()
				{
					ImageType = AccessoryImageType.AftonTvs,
					LegendItems = new List<string>()
								{
									DeviceGuideTranslator.GetString(ProFitStringKeys.General_GetInstructions_Text1),
									DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_AftonTVs_Legend2),
									DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_ParisTvs_Left_Legend_2)
								},
					Title = DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_AftonTVs_LegendTitle)
				};
			}
			else
			{
				// Non-LE Audio case: same first legend line, followed by the second and third
				// Paris legend lines and the Paris title.
				ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel()
				{
					ImageType = AccessoryImageType.ParisTvs,
					LegendItems = new List<string>()
								{
									DeviceGuideTranslator.GetString(ProFitStringKeys.General_GetInstructions_Text1),
									DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_ParisTvs_Left_Legend_2),
									DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_ParisTvs_Left_Legend_3),
								},
					Title = DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_ParisTvs_LegendTitle)
				};
			}
		}

		/// <summary>
		/// Gets or sets the ImageWithLegendViewModel.
		/// </summary>
		public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; set; }
	}
}
