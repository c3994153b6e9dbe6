/*
 * Builds the pairing-instruction content for LE Audio accessories. Each entry combines a
 * translated title, translated details and a relative image path, and is handed to the base view
 * model. The dialog itself is passed through to the base.
 */
using PRINOZO.Fitting.Binaural.HearingAid;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	public class LEAudioAccessoryPairingInstructionsViewModel : AccessoryBluetoothPairingInstructionsViewModel
	{
		private const string TvStreamerImagePath = "../Images/AftonTVStreamerRedCircle.png";

		private const string Starlink2RemoteControlImagePath = "../Images/Starlink2Remote-Popup.png";

		private const string RemoteMicImagePath = "../Images/BlaineRemoteMicRedCircle.png";

		private const string NuanceTableMicImagePath = "../Images/BlaineNuance-Popup.png";

		public LEAudioAccessoryPairingInstructionsViewModel(IWPFDialog dialog)
			: base(dialog)
		{
			// Entries are added in the order TV streamer, remote mic, table mic, remote control.
			// The remote control title uses the same key as RemoteControlAccessoryItemViewModel's
			// AccessoryName, so the two names match.
			AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringKeys.SSTR_PT_TV), UITranslator.GetString(ProFitStringKeys.SSTR_PT_TV_DETAILS), "../Images/AftonTVStreamerRedCircle.png"));
			AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringKeys.SSTR_PT_REMOTE_MIC), UITranslator.GetString(ProFitStringKeys.SSTR_PT_REMOTE_MIC_DETAILS), "../Images/BlaineRemoteMicRedCircle.png"));
			AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringKeys.SSTR_PT_TABLE_MIC), UITranslator.GetString(ProFitStringKeys.SSTR_PT_TABLE_MIC_DETAILS), "../Images/BlaineNuance-Popup.png"));
			AddInstructions(new AccessoryPairingInstructions(UITranslator.GetString(ProFitStringKeys.STR_PT_REMOTE_CONTROL_SHORT), UITranslator.GetString(ProFitStringKeys.SSTR_PT_REMOTE_CONTROL_DETAILS), "../Images/Starlink2Remote-Popup.png"));
		}
	}
}
