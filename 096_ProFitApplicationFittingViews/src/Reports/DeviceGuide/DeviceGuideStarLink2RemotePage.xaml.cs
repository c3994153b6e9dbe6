/*
 * Builds the StarLink2 remote page of the device guide on top of the Paris remote view model. The
 * constructor lets the base build its image-and-legend view model, then swaps in the StarLink2
 * image, a seven-item legend and a title that depends on LE Audio. It overrides the pairing
 * instruction so CROS fittings name both aids in order, and it replaces the text for starting and
 * stopping accessory streaming.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;

	using ProFit.Application.FittingLogicCore;
	using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
	using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
	using ProFit.Application.MVC;
	using ProFit.Framework.Components;
	using ProFit.Framework.Preferences.UserPreferencesLogicCore;
	using ProFit.RemoteProgramming.Data;
	using ProFit.ProductSelection;

	using PRINOZO.Common.ComponentFramework.Data;
	using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;

	using ProFitStringEnums;

	using Zenrovio.Shared.Framework.MVVM;

	/// <summary>
	/// Interaction logic for DeviceGuideStarLink2RemotePage.xaml
	/// </summary>
	public partial class DeviceGuideStarLink2RemotePage : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceGuideStarLink2RemotePage"/> class.
		/// </summary>
		public DeviceGuideStarLink2RemotePage()
		{
			this.InitializeComponent();
		}
	}

	/// <summary>
	/// DeviceGuideStarLink2RemotePageViewModel
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DeviceGuideStarLink2RemotePageViewModel : DeviceGuideParisRemotePageViewModel
	{
		/// <summary>
		/// Runs after the Paris remote base constructor, so the assignments below overwrite what
		/// that base set.
		/// </summary>
		[ImportingConstructor]
		public DeviceGuideStarLink2RemotePageViewModel(IFittingViewModelContext context)
			: base(context)
		{
			// This assumes the base constructor left ImageWithLegendViewModel non-null; otherwise
			// these property sets throw a NullReferenceException.
			ImageWithLegendViewModel.LegendItems = GetStarlink2LegendItems();
			ImageWithLegendViewModel.ImageType = AccessoryImageType.StarLink2;

			// Feature detection asks only the instrument returned by GetACurrentFittingInstrument;
			// a null component lookup means no LE Audio, which selects the plain StarLink2 title.
			bool hasLEAudioFeature = GetACurrentFittingInstrument().VirtualHearingAid.GetComponent<IAccessoriesLEAudioFeature>() != null;

			ImageWithLegendViewModel.Title = hasLEAudioFeature ? DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2WithLeAudio) : DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2);
		}

		// overridden to include cros device type
		protected override string GetPairingInstructionText()
		{
			// The CROS type of this single instrument decides between the side-word template and
			// the two-aid template.
			IFittingInstrument fittingInstr = this.GetACurrentFittingInstrument();

			if (fittingInstr.CrosDeviceType == CrosDeviceType.None)
			{
				// Without CROS, one side word fills the StarLink2 pairing template.
				string ordinalTextStr = string.Empty;
				// The word follows FeatureSupportedSide from the base class rather than the
				// instrument's own side.
				switch (FeatureSupportedSide)
				{
					case FittingSide.Binaural:
						ordinalTextStr = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Both_id_0_2217);
						break;

					case FittingSide.Left:
						ordinalTextStr = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Left_id_0_2219);
						break;

					case FittingSide.Right:
					// Any side value other than Binaural or Left, including unexpected ones, falls
					// through to the Right word.
					default:
						ordinalTextStr = DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Right_id_0_2218);
						break;
				}

				// The translated template is expected to hold one placeholder, which receives the
				// Both, Left or Right word.
				return string.Format(CultureInfo.InvariantCulture, DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Pairing_Instruction), ordinalTextStr);
			}

			// cros device type is either MemoAidCros or CrosAidMemo
			Side firstAid = fittingInstr.CrosDeviceType == CrosDeviceType.CrosAidMemo ? fittingInstr.Side : fittingInstr.Side.GetOtherSide();
			// firstAid is the instrument's side for CrosAidMemo and the opposite side for any
			// other CROS type, and secondAid takes whichever side firstAid did not. For example,
			// MemoAidCros on a Left instrument gives first = Right and second = Left.
			Side secondAid = firstAid == fittingInstr.Side ? fittingInstr.Side.GetOtherSide() : fittingInstr.Side;

			// These Left/Right keys differ from those used for the non-CROS side word above.
			string firstAidTxt = firstAid == Side.Left ? DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Left_id_104_1036) : DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Right_id_105_1036);
			string secondAidTxt = secondAid == Side.Left ? DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Left_id_104_1036) : DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Right_id_105_1036);

			// The CROS template receives the first aid's side word as argument 0 and the second
			// aid's as argument 1.
			return string.Format(CultureInfo.InvariantCulture, DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Twin_Memo_Hybrido_Instruction), firstAidTxt, secondAidTxt);
		}

		/// <summary>
		/// Replaces the base streaming start/stop text with the StarLink2 pill text for every
		/// fitting.
		/// </summary>
		protected override string StartStopAccessoryStreamText
		{
			get { return DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_PillStreamText_2); }
		}

		/// <summary>
		/// Gets the indicators legend.
		/// </summary>
		/// <returns>The legend items.</returns>
		protected static IEnumerable<string> GetStarlink2LegendItems()
		{
			// Builds a new list on each call, with the seven StarLink2 legend strings in their
			// fixed display order.
			return new List<string>
			{
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_1),
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_2),
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_3),
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_4),
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_5),
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_6),
				DeviceGuidePageViewModel.DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuide_StarLink2_Left_Legend_7),
			};
		}
	}
}
