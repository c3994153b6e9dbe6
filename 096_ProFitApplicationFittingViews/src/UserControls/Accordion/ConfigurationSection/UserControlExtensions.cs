/*
 * Maps user-control functions, function categories and gestures to tooltip text, grid cells, sort
 * ranks, display names and tracking ids for the accordion's configuration section. Functions and
 * gestures are mostly compared through their explicit string conversion, so two values match when
 * their names are equal. GetFunctionType folds the volume, tinnitus and accessory-volume variants
 * into shared direction types, and GetColumn and GetRow turn that type into a cell of a
 * two-column, three-row layout. The category helpers switch over UserControlFunctionType, and the
 * gesture helpers rank gestures, pair short with extended presses and map device gestures to their
 * transmitter variants. No state is shared, and most unmatched inputs fall back to an empty
 * string, NA, false, double.MaxValue or null instead of throwing.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Text;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection {
	public static class UserControlExtensions {
		/// <summary>
		/// Builds the localized tooltip for a function bound to a gesture on one side. Sprinkler
		/// entries pass sideText and gestureName, in that order, as format arguments 0 and 1.
		/// Down/up entries pass only sideText. Raise/lower and balance entries return the
		/// translation unchanged, so side and gestureName have no effect on them.
		/// </summary>
		public static string GetTooltip(this UserControlFunction function, Side side, string gestureName) {
			// Any side value other than Left, not only Right, gets the right-side text.
			var sideText = side == Side.Left ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_Side_Left) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_Side_Right);
			// Every branch compares against this string form rather than against the function
			// instance, so a match depends only on the name.
			string functionName = (string)function;
			// The resource behind each sprinkler key must use argument 0 for the side and argument
			// 1 for the gesture, or the text will come out in the wrong order.
			if (functionName == (string)UserControlFunction.VolumeSprinklerDecrease) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_Sprinkler_DecreaseNotSimple),
					sideText,
					gestureName);

			} else if (functionName == (string)UserControlFunction.VolumeSprinklerIncrease) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_Sprinkler_IncreaseNotSimple),
					sideText,
					gestureName);

			} else if (functionName == (string)UserControlFunction.VolumeLeftRaiseRightLower) {
				// Raise/lower functions act on both sides at once, so the plain translation is
				// returned with no format arguments.
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_LeftRaiseRightLower);

			} else if (functionName == (string)UserControlFunction.VolumeRightRaiseLeftLower) {
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_RightRaiseLeftLower);

			} else if (functionName == (string)UserControlFunction.VolumeDownUp) {
				// Down/up and up/down tooltips take only the side text. A gesture name placeholder
				// in such a resource would make string.Format throw.
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_DownUp),
					sideText);

			} else if (functionName == (string)UserControlFunction.VolumeUpDown) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_UpDown),
					sideText);

			} else if (functionName == (string)UserControlFunction.TinnitusSprinklerDecrease) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Tinnitus_Sprinkler_DecreaseNotSimple),
					sideText,
					gestureName);

			} else if (functionName == (string)UserControlFunction.TinnitusSprinklerIncrease) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Tinnitus_Sprinkler_IncreaseNotSimple),
					sideText,
					gestureName);

			} else if (functionName == (string)UserControlFunction.TinnitusLeftRaiseRightLower) {
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Tinnitus_LeftRaiseRightLower);

			} else if (functionName == (string)UserControlFunction.TinnitusRightRaiseLeftLower) {
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Tinnitus_RightRaiseLeftLower);

			} else if (functionName == (string)UserControlFunction.TinnitusDownUp) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Tinnitus_DownUp),
					sideText);

			} else if (functionName == (string)UserControlFunction.TinnitusUpDown) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Tinnitus_UpDown),
					sideText);

			} else if (functionName == (string)UserControlFunction.AccessoryVolumeSprinklerDecrease) {
				// The accessory volume branches mirror the volume branches one for one but read
				// their own resource keys.
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_AccessorySprinkler_DecreaseNotSimple),
					sideText,
					gestureName);

			} else if (functionName == (string)UserControlFunction.AccessoryVolumeSprinklerIncrease) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_AccessorySprinkler_IncreaseNotSimple),
					sideText,
					gestureName);

			} else if (functionName == (string)UserControlFunction.AccessoryVolumeLeftRaiseRightLower) {
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_AccessoryLeftRaiseRightLower);

			} else if (functionName == (string)UserControlFunction.AccessoryVolumeRightRaiseLeftLower) {
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_AccessoryRightRaiseLeftLower);

			} else if (functionName == (string)UserControlFunction.AccessoryVolumeDownUp) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_AccessoryDownUp),
					sideText);

			} else if (functionName == (string)UserControlFunction.AccessoryVolumeUpDown) {
				return string.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Volume_AccessoryUpDown),
					sideText);

			} else if (functionName == (string)UserControlFunction.BalanceSprinkler) {
				// Both balance functions return fixed text that does not depend on the side or the
				// gesture.
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Balance_Sprinkler);

			} else if (functionName == (string)UserControlFunction.BalanceBinaural) {
				return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Live_AccordionControls_Tooltip_Balance_Binaural);

			} else {
				// Any function not listed above has no tooltip and gets an empty string.
				return string.Empty;
			}
		}

		/// <summary>
		/// Collapses each volume, tinnitus and accessory-volume variant into one direction type, so
		/// GetColumn and GetRow place them the same way. For example, AccessoryVolumeDownUp,
		/// VolumeDownUp and TinnitusDownUp all give DownUp.
		/// </summary>
		public static FunctionType GetFunctionType(this UserControlFunction function) {
			string functionName = (string)function;
			// BalanceSprinkler is the only function that yields SprinklerDecreaseBalance.
			// BalanceBinaural joins the right-raise group in the next branch.
			if (functionName == (string)UserControlFunction.BalanceSprinkler) {
				return FunctionType.SprinklerDecreaseBalance;
			} else if (functionName == (string)UserControlFunction.BalanceBinaural ||
					   functionName == (string)UserControlFunction.TinnitusRightRaiseLeftLower ||
					   functionName == (string)UserControlFunction.VolumeRightRaiseLeftLower ||
					   functionName == (string)UserControlFunction.AccessoryVolumeRightRaiseLeftLower) {
				return FunctionType.RightRaiseLeftLower;
			} else if (functionName == (string)UserControlFunction.TinnitusLeftRaiseRightLower ||
					   functionName == (string)UserControlFunction.VolumeLeftRaiseRightLower ||
					   functionName == (string)UserControlFunction.AccessoryVolumeLeftRaiseRightLower) {
				return FunctionType.LeftRaiseRightLower;
			} else if (functionName == (string)UserControlFunction.TinnitusUpDown ||
					   functionName == (string)UserControlFunction.VolumeUpDown ||
					   functionName == (string)UserControlFunction.AccessoryVolumeUpDown) {
				return FunctionType.UpDown;
			} else if (functionName == (string)UserControlFunction.TinnitusDownUp ||
					   functionName == (string)UserControlFunction.VolumeDownUp ||
					   functionName == (string)UserControlFunction.AccessoryVolumeDownUp) {
				return FunctionType.DownUp;
			} else if (functionName == (string)UserControlFunction.TinnitusSprinklerIncrease ||
					   functionName == (string)UserControlFunction.VolumeSprinklerIncrease ||
					   functionName == (string)UserControlFunction.AccessoryVolumeSprinklerIncrease) {
				return FunctionType.SprinklerIncrease;
			} else if (functionName == (string)UserControlFunction.TinnitusSprinklerDecrease ||
					   functionName == (string)UserControlFunction.VolumeSprinklerDecrease ||
					   functionName == (string)UserControlFunction.AccessoryVolumeSprinklerDecrease) {
				return FunctionType.SprinklerDecrease;
			} else {
				// Anything outside these groups is NA, which GetColumn places in column 0 and
				// GetRow in row 2.
				return FunctionType.NA;
			}
		}

		/// <summary>
		/// Column 1 holds LeftRaiseRightLower, DownUp and SprinklerIncrease. Every other type lands
		/// in column 0, including RightRaiseLeftLower, UpDown, SprinklerDecrease,
		/// SprinklerDecreaseBalance and NA. For example, VolumeDownUp becomes DownUp and goes to
		/// column 1.
		/// </summary>
		public static int GetColumn(this UserControlFunction function) {
			switch (function.GetFunctionType()) {
				case FunctionType.LeftRaiseRightLower:
				case FunctionType.DownUp:
				case FunctionType.SprinklerIncrease:
					return 1;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Raise/lower types go to row 0 and up/down types to row 1. All sprinkler types and NA go
		/// to row 2. Combined with GetColumn, VolumeSprinklerIncrease lands in row 2, column 1, and
		/// BalanceSprinkler in row 2, column 0.
		/// </summary>
		public static int GetRow(this UserControlFunction function) {
			switch (function.GetFunctionType()) {
				case FunctionType.LeftRaiseRightLower:
				case FunctionType.RightRaiseLeftLower:
					return 0;
				case FunctionType.UpDown:
				case FunctionType.DownUp:
					return 1;
				default:
					return 2;
			}
		}

		/// <summary>
		/// Returns the translated label for a category, using the normalized lookup when normalized
		/// is true. When supportsAccessoryVolume is true, Volume shows the combined
		/// volume-and-hearing-assistance label. When supportsBroadcastFunctionality is true,
		/// AccessoryStream shows the sound-stream label. Every other category ignores both flags,
		/// and an unlisted category returns an empty string.
		/// </summary>
		public static string GetDisplayName(this UserControlFunctionType functionType, bool supportsAccessoryVolume, bool supportsBroadcastFunctionality, bool normalized) {
			switch (functionType) {
				case UserControlFunctionType.Balance:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_Balance, normalized);
				case UserControlFunctionType.Volume:
					return supportsAccessoryVolume ?
						translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_Live_VolumeAndHearingAssistance, normalized) :
						translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_Volume, normalized);
				case UserControlFunctionType.Tinnitus:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_Tinnitus, normalized);
				case UserControlFunctionType.Memory:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_StoreRestoreAdjustmentPrograms, normalized);
				case UserControlFunctionType.Mute:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_MuteUnmute, normalized);
				case UserControlFunctionType.PowerOff:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_HearingAidPowerOff, normalized);
				case UserControlFunctionType.AccessoryStream:
					return supportsBroadcastFunctionality ?
						translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_SoundStreamStartStop, normalized) :
						translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_AccessoryStreamStartStop, normalized);
				case UserControlFunctionType.AccessoryVolume:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_AccessoryVolume, normalized);
				case UserControlFunctionType.Disabled:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_Disabled, normalized);
				case UserControlFunctionType.ManualAlert:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_ManualEmergencyAlert, normalized);
				case UserControlFunctionType.PersonalVoiceAssistant:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_PersonalVoiceAssistant, normalized);
				case UserControlFunctionType.TuningAssistant:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_TuningAssistant, normalized);
				case UserControlFunctionType.OfflineMode:
					return translate(ProFitStringEnums.ProFitStringKeys.HIAS_FittingView_Fitting_OfflineMode, normalized);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Tests whether a function belongs to a category by calling one predicate per category on
		/// the function. TuningAssistant is checked with IsAdaptiveTuningAssistant. Categories
		/// without a case return false, so an unlisted category contains no function.
		/// </summary>
		public static bool IncludesFunction(this UserControlFunctionType type, UserControlFunction function) {
			switch (type) {
				case UserControlFunctionType.Balance:
					return function.IsBalanceControl();
				case UserControlFunctionType.Memory:
					return function.IsMemoryChange();
				case UserControlFunctionType.Mute:
					return function.IsMuteToggle();
				case UserControlFunctionType.Tinnitus:
					return function.IsTinnitusLevelControl();
				case UserControlFunctionType.Volume:
					return function.IsVolumeControl();
				case UserControlFunctionType.PowerOff:
					return function.IsPowerOff();
				case UserControlFunctionType.AccessoryStream:
					return function.IsAccessoryStreamStartStop();
				case UserControlFunctionType.AccessoryVolume:
					return function.IsAccessoryVolume();
				case UserControlFunctionType.Disabled:
					return function.IsDisabled();
				case UserControlFunctionType.ManualAlert:
					return function.IsManualEmergencyAlert();
				case UserControlFunctionType.PersonalVoiceAssistant:
					return function.IsPersonalVoiceAssistant();
				case UserControlFunctionType.TuningAssistant:
					return function.IsAdaptiveTuningAssistant();
				case UserControlFunctionType.OfflineMode:
					return function.IsOfflineMode();
				default:
					return false;
			}
		}

		/// <summary>
		/// Gives each category a fixed sort key: Disabled is 0, then Volume, Memory, Tinnitus,
		/// Mute, AccessoryStream, AccessoryVolume, ManualAlert, PowerOff and Balance, up to
		/// OfflineMode at 12. Unlisted categories get double.MaxValue, which places them after
		/// every known category in an ascending sort.
		/// </summary>
		public static double GetOrderRank(this UserControlFunctionType functionType) {
			switch (functionType) {
				case UserControlFunctionType.Disabled:
					return 0;
				case UserControlFunctionType.Volume:
					return 1;
				case UserControlFunctionType.Memory:
					return 2;
				case UserControlFunctionType.Tinnitus:
					return 3;
				case UserControlFunctionType.Mute:
					return 4;
				case UserControlFunctionType.AccessoryStream:
					return 5;
				case UserControlFunctionType.AccessoryVolume:
					return 6;
				case UserControlFunctionType.ManualAlert:
					return 7;
				case UserControlFunctionType.PowerOff:
					return 8;
				case UserControlFunctionType.Balance:
					return 9;
				case UserControlFunctionType.PersonalVoiceAssistant:
					return 10;
				case UserControlFunctionType.TuningAssistant:
					return 11;
				case UserControlFunctionType.OfflineMode:
					return 12;
				default:
					return double.MaxValue;
			}
		}

		/// <summary>
		/// Returns fixed literals equal to the category member names, so renaming an enum member
		/// does not change the recorded id. Unlisted categories give an empty id.
		/// </summary>
		public static string GetDataTrackingId(this UserControlFunctionType functionType) {
			switch (functionType) {
				case UserControlFunctionType.Disabled:
					return "Disabled";
				case UserControlFunctionType.Volume:
					return "Volume";
				case UserControlFunctionType.Memory:
					return "Memory";
				case UserControlFunctionType.Tinnitus:
					return "Tinnitus";
				case UserControlFunctionType.Balance:
					return "Balance";
				case UserControlFunctionType.Mute:
					return "Mute";
				case UserControlFunctionType.PowerOff:
					return "PowerOff";
				case UserControlFunctionType.AccessoryStream:
					return "AccessoryStream";
				case UserControlFunctionType.AccessoryVolume:
					return "AccessoryVolume";
				case UserControlFunctionType.ManualAlert:
					return "ManualAlert";
				case UserControlFunctionType.PersonalVoiceAssistant:
					return "PersonalVoiceAssistant";
				case UserControlFunctionType.TuningAssistant:
					return "TuningAssistant";
				case UserControlFunctionType.OfflineMode:
					return "OfflineMode";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Ranks gestures for display: Rotate 0, short press 1, extended press 2 and tap 4. Each
		/// transmitter variant shares the rank of its device gesture, so the two sort together. The
		/// comparison uses the string form, and any unknown gesture gets double.MaxValue.
		/// </summary>
		public static double GetOrderRank(this UserControlGesture gesture) {
			string gestureName = (string)gesture;
			if (gestureName == (string)UserControlGesture.GestureRotate) {
				return 0;
			} else if (gestureName == (string)UserControlGesture.GestureShortPress ||
					   gestureName == (string)UserControlGesture.GestureShortPressTransmitter) {
				return 1;
			} else if (gestureName == (string)UserControlGesture.GestureExtendedPress ||
					   gestureName == (string)UserControlGesture.GestureExtendedPressTransmitter) {
				return 2;
			} else if (gestureName == (string)UserControlGesture.GestureTap ||
					   gestureName == (string)UserControlGesture.GestureTapTransmitter) {
				return 4;
			} else {
				return double.MaxValue;
			}
		}

		/// <summary>
		/// Swaps short and extended press while staying in the same family. For example,
		/// ShortPressTransmitter gives ExtendedPressTransmitter, and ExtendedPress gives
		/// ShortPress. Rotate, tap and any other gesture return null, so callers must check the
		/// result.
		/// </summary>
		public static UserControlGesture GetPairedGesture(this UserControlGesture gesture) {
			if (gesture == UserControlGesture.GestureExtendedPress) {
				return UserControlGesture.GestureShortPress;
			} else if (gesture == UserControlGesture.GestureShortPress) {
				return UserControlGesture.GestureExtendedPress;
			} else if (gesture == UserControlGesture.GestureShortPressTransmitter) {
				return UserControlGesture.GestureExtendedPressTransmitter;
			} else if (gesture == UserControlGesture.GestureExtendedPressTransmitter) {
				return UserControlGesture.GestureShortPressTransmitter;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Maps a device gesture to its transmitter counterpart. A gesture that is already a
		/// transmitter gesture, Rotate, or anything else returns null.
		/// </summary>
		public static UserControlGesture GetTransmitterGesture(this UserControlGesture gesture) {
			if (gesture == UserControlGesture.GestureShortPress) {
				return UserControlGesture.GestureShortPressTransmitter;
			} else if (gesture == UserControlGesture.GestureExtendedPress) {
				return UserControlGesture.GestureExtendedPressTransmitter;
			} else if (gesture == UserControlGesture.GestureTap) {
				return UserControlGesture.GestureTapTransmitter;
			} else {
				return null;
			}
		}

		public static string GetDataTrackingId(this UserControlGesture gesture) {
			// The first match in the chain wins. Extended press is tracked as "PushAndHold"
			// instead of its member name, and an unknown gesture gives an empty id.
			string dataTrackingId = gesture == UserControlGesture.GestureShortPress ? "ShortPress" :
									gesture == UserControlGesture.GestureExtendedPress ? "PushAndHold" :
									gesture == UserControlGesture.GestureRotate ? "Rotate" :
									gesture == UserControlGesture.GestureTap ? "Tap" :
									gesture == UserControlGesture.GestureShortPressTransmitter ? "ShortPressTransmitter" :
									gesture == UserControlGesture.GestureExtendedPressTransmitter ? "PushAndHoldTransmitter" :
									gesture == UserControlGesture.GestureTapTransmitter ? "TapTransmitter" :
									string.Empty;

			return dataTrackingId;
		}

		/// <summary>
		/// Central switch between normalized and plain translation. GetDisplayName routes every
		/// label through it, so the normalized flag applies to all categories alike.
		/// </summary>
		private static string translate(ProFitStringEnums.ProFitStringKeys key, bool normalized) {
			if (normalized) {
				return UITranslator.GetNormalizedString(key);
			} else {
				return UITranslator.GetString(key);
			}
		}
	}
}
