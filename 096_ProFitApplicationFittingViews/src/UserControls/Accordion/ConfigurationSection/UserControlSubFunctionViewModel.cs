/*
 * Describes one user-control function for a given side and gesture: a tooltip, two display labels
 * and a check against user preferences. Both labels are built once in the constructor from the
 * function type, so they keep the text translated at construction. ToolTip and
 * IsSupportedInUserPreferences are computed again on every read.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
	public class UserControlSubFunctionViewModel : PropertyChangedViewModel
	{
		#region Constructor

		public UserControlSubFunctionViewModel(UserControlFunction function, Side side, UserControlGesture gesture, string gestureDisplayString)
		{
			Function = function;
			GestureName = gestureDisplayString;
			Side = side;
			_gesture = gesture;

			// This must run after Side and _gesture are assigned, because GetDisplayString reads
			// both through the pair indexer and the press checks.
			DisplayString = GetDisplayString(false);
			SelectedDisplayString = GetDisplayString(true);
		}

		#endregion

		#region Public Properties

		public Side Side { get; }

		public string GestureName { get; }

		public string DisplayString { get; }

		public string SelectedDisplayString { get; }

		public UserControlFunction Function { get; }

		public FunctionType FunctionType
		{
			get { return Function.GetFunctionType(); }
		}

		public string ToolTip
		{
			get { return Function.GetTooltip(Side, GestureName); }
		}

		public bool IsSupportedInUserPreferences
		{
			get
			{
				// A new facade is created on every read, so the result reflects the preferences at
				// the moment the property is read.
				var userPreferences = new GeneralTabUserPreferencesFacade();
				var functionName = (string)Function;
				// Functions are compared by their string form. The sprinkler-increase,
				// left-raise-right-lower and down-up families each map to their own display flag,
				// and every other function counts as supported.
				if (functionName == (string)UserControlFunction.TinnitusSprinklerIncrease ||
					functionName == (string)UserControlFunction.VolumeSprinklerIncrease ||
					functionName == (string)UserControlFunction.AccessoryVolumeSprinklerIncrease)
				{
					return userPreferences.DisplaySprinklerIncrease;
				}
				if (functionName == (string)UserControlFunction.TinnitusLeftRaiseRightLower ||
					functionName == (string)UserControlFunction.VolumeLeftRaiseRightLower ||
					functionName == (string)UserControlFunction.AccessoryVolumeLeftRaiseRightLower)
				{
					return userPreferences.DisplayLRRL;
				}
				if (functionName == (string)UserControlFunction.TinnitusDownUp ||
					functionName == (string)UserControlFunction.VolumeDownUp ||
					functionName == (string)UserControlFunction.AccessoryVolumeDownUp)
				{
					return userPreferences.DisplayDownUp;
				}
				return true;
			}
		}

		#endregion

		#region Private Methods

		private string GetDisplayString(bool isSelectedDisplay)
		{
			// The pair is built with the right label first and the left label second; str.Right,
			// str.Left and str[Side] read from it.
			var str = new Pair<string>(UITranslator.GetString(ProFitStringKeys.UserControlStrings_Gestures_Right),
				UITranslator.GetString(ProFitStringKeys.UserControlStrings_Gestures_Left));

			switch (FunctionType)
			{
				case FunctionType.RightRaiseLeftLower:
					return $"{str.Right} ↑ {str.Left} ↓";
				case FunctionType.LeftRaiseRightLower:
					return $"{str.Left} ↑ {str.Right} ↓";
				case FunctionType.SprinklerIncrease:
					return $"{UITranslator.GetString(ProFitStringKeys.TinnitusPanel_SprinklerLabels_UpArrow)} ↑";
				case FunctionType.SprinklerDecrease:
					return $"{UITranslator.GetString(ProFitStringKeys.TinnitusPanel_SprinklerLabels_UpArrow)} ↓";
				case FunctionType.SprinklerDecreaseBalance:
					return UITranslator.GetString(ProFitStringKeys.TinnitusPanel_SprinklerLabels_UpArrow);
				case FunctionType.UpDown:
					// Example: for UpDown, a short press gives the side label with ↑ in the
					// selected text, and an extended press gives ↓. The plain text, or any other
					// press kind, shows ↑↓.
					if (_gesture.IsShortPress() && isSelectedDisplay)
					{
						return $"{str[Side]} ↑";
					}
					else if (_gesture.IsExtendedPress() && isSelectedDisplay)
					{
						return $"{str[Side]} ↓";
					}
					return $"{str[Side]} ↑↓";
				case FunctionType.DownUp:
					// DownUp reverses the arrows: when selected, a short press shows ↓ and an
					// extended press shows ↑, and otherwise ↓↑ is shown.
					if (_gesture.IsShortPress() && isSelectedDisplay)
					{
						return $"{str[Side]} ↓";
					}
					else if (_gesture.IsExtendedPress() && isSelectedDisplay)
					{
						return $"{str[Side]} ↑";
					}
					return $"{str[Side]} ↓↑";
				// Function types not listed above get an empty label in both display strings.
				default:
					return string.Empty;
			}
		}

		#endregion

		#region Private Fields

		private readonly UserControlGesture _gesture;

		#endregion
	}
}
