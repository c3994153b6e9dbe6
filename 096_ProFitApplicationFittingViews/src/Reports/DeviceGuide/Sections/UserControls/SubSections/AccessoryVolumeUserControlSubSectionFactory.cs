/*
 * Builds the device guide subsection that explains how to adjust accessory volume from the user
 * controls. IsSupported decides whether the subsection is shown. BuildSubSection collects the
 * gestures on each side whose selected function is accessory volume, has the base class turn them
 * into descriptors, and passes them to BuildSubSectionStrings. There the base helper
 * BuildTextFromUserControlAttributes calls back into either the binaurally-equal builder or the
 * one-side builder, and each picks a translated text from the gesture and the physical switch
 * type. A text that ends up empty yields null instead of a subsection.
 */
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections
{
	/// <summary>
	/// Sub Section Factory for the Accessory Volume button (From the DORMEREX-14645)
	/// </summary>
	public class AccessoryVolumeUserControlSubSectionFactory : UserControlSubSectionFactory
	{
		/// <summary>
		/// Passes every argument straight to the base factory; this class declares no fields of its
		/// own and reads _textToBold from the base.
		/// </summary>
		public AccessoryVolumeUserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
			:
			base(parent, accessoriesViewModel, supportsLEAudioAccessories, showIndicatorsInitiatedFromRemote)
		{
		}

		public override bool IsSupported
		{
			// Because && binds tighter than ||, a set _showIndicatorsInitiatedFromRemote alone
			// makes this true, even when no gesture supports accessory volume. Otherwise three
			// things must all hold: the selection manager offers an AccessoryVolume function (a
			// null manager counts as false), a gesture on a side from the binaural iterator has it
			// selected, and an instrument on SupportedSide has a gesture that supports it.
			get
			{
				// if there are not any "Accessory Volume" function selections for gesture0 or gesture1, the section should not be visible
				bool gestureIsSupported = Instruments.ViewFrom(SupportedSide)
					.Any(fi => fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.UserControls.IUserControlsFeature>().Gestures.Values
						.Any(gesture => gesture.Supports(PRINOZO.VirtualFitting.Features.UserControls.UserControlFunctionType.AccessoryVolume)));

				// Should the section be supported when there is something to say about Indicators?
				return (
					(SelectionManager?.Functions.Any(function => function.FunctionType == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunctionType.AccessoryVolume) ?? false) &&
					FittingSide.Binaural.GetSingleDormerex2SideIterator().SelectMany(side => GetGestures(side)).Any(gesture => gesture.SelectedFunction.IsAccessoryVolume())
				) && gestureIsSupported || _showIndicatorsInitiatedFromRemote;
			}
		}

		public override DeviceGuideSubSectionViewModel BuildSubSection()
		{
			// Section and Header are fixed here; Text and TextToBold are filled only in
			// BuildSubSectionStrings, and only when some text was produced.
			DeviceGuideSubSectionViewModel subSection = new DeviceGuideSubSectionViewModel()
			{
				Section = LevelSectionType.AccessoryVolume,
				Header = DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_Button_AccessoryVolume)
			};

			var leftGestures = GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Left);
			// Matches by equality with the AccessoryVolume function value rather than the
			// IsAccessoryVolume test used in IsSupported. Where is deferred, so the filter runs
			// only when the base class enumerates the sequence.
			var leftAccessory = leftGestures.Where(x => x.SelectedFunction == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.AccessoryVolume);
			var rightGestures = GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Right);
			var rightAccessory = rightGestures.Where(x => x.SelectedFunction == PRINOZO.VirtualFitting.Features.UserControls.UserControlFunction.AccessoryVolume);

			// Left and right matches go to the base class together, and the descriptor list it
			// returns is what BuildTextFromUserControlAttributes walks below.
			IList<UserControlAttributes> leftAndRightDescriptors = BuildListOfGestureDescriptors(leftAccessory, rightAccessory);

			return BuildSubSectionStrings(subSection, leftAndRightDescriptors);
		}

		/// <summary>
		/// Build Section Content Strings
		/// </summary>
		/// <param name="section"></param>
		/// <param name="descriptors"></param>
		/// <returns></returns>
		protected override DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
		{
			StringBuilder sbText = new StringBuilder();
			// The base helper chooses which of the two builders below to call and supplies the
			// text; both builders return an empty string when no gesture and switch pair matches.
			sbText.Append(BuildTextFromUserControlAttributes(
				userControlAttributes: descriptors,
				createSubSectionStringForOneSide: CreateSubSectionStringsForOneSide,
				createSubSectionStringsForBinaurallyEqualSettings: CreateSubSectionStringsForBinaurallyEqualSettings));

			// Make sure we have something. May not... or may not determine is not supported due to components not supporting a fucntion being active...
			if (sbText.Length == 0)
			{
				// Empty text means no gesture and switch combination produced a sentence, so
				// callers get null rather than a section with no body and must handle that.
				return null;
			}
			else
			{
				section.Text = sbText.ToString();
				section.TextToBold = _textToBold;
				return section;
			}
		}

		protected override string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
		{
			string stringStringToBuild = string.Empty;
			string gStr = userControlAttributes.Gesture;

			// The Compressor checks run first and look at both sides. A plain short press with a
			// Compressor switch on either side takes the volume-switch text before the switch
			// statement is reached.
			if (gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPress &&
				AnySideHasPhysicalUserControlSwitch(PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor))
			{
				stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithShortPressAndVolumeSwitch);
			}
			else if (gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress &&
				AnySideHasPhysicalUserControlSwitch(PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor))
			{
				stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithExtendedPressAndVolumeSwitch);
			}
			else
			{
				// Reached for transmitter gestures, for plain presses when no side has a
				// Compressor switch, and for any other gesture. Example:
				// GestureShortPressTransmitter with a TwoState switch on either side gives the
				// short-press push-switch text. Without a TwoState switch, or for a gesture such
				// as rotate, there is no default case, so the result stays empty.
				switch (gStr)
				{
					case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPress
						|| gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPressTransmitter:
						if (AnySideHasPhysicalUserControlSwitch(PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState))
						{
							stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithShortPressAndPushSwitch);
						}

						break;
					case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
						|| gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPressTransmitter:
						if (AnySideHasPhysicalUserControlSwitch(PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState))
						{
							stringStringToBuild = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithExtendedPressAndPushSwitch);
						}

						break;
				}
			}

			return stringStringToBuild;
		}

		protected override string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes)
		{
			string sideString = GetLowercaseSideString(userControlAttributes.Side);
			string stringStringToBuild = string.Empty;
			// Unlike the binaural builder, this one checks only the switch of the descriptor's own
			// side. The returned configuration is dereferenced below without a null check, so the
			// lookup must yield one for that side.
			PRINOZO.TeldeLia.Definition.ProductStructures.CircuitConfiguration nonCrosCircuitConfigurationForSide = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);
			string gStr = userControlAttributes.Gesture;

			if (gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPress &&
				nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor)
			{
				// Each one-side template is formatted with the lowercase side name as its
				// argument, using the invariant culture.
				stringStringToBuild = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithShortPressAndVolumeSwitch_OneSide), sideString);
			}
			else if (gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress &&
				nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.Compressor)
			{
				stringStringToBuild = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithExtendedPressAndVolumeSwitch_OneSide), sideString);
			}
			else
			{
				// Same fall-through as the binaural builder, but per side. Example: a right side
				// with a TwoState switch and GestureExtendedPressTransmitter gives the
				// extended-press push-switch template formatted with the right side's name. The
				// same gesture with a Compressor switch gives an empty string.
				switch (gStr)
				{
					case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPress
						|| gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureShortPressTransmitter:
						if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState)
						{
							stringStringToBuild = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithShortPressAndPushSwitch_OneSide), sideString);
						}

						break;
					case var _ when gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPress
						|| gStr == PRINOZO.VirtualFitting.Features.UserControls.UserControlGesture.GestureExtendedPressTransmitter:
						if (nonCrosCircuitConfigurationForSide.SwitchType == PRINOZO.TeldeLia.Definition.ProductStructures.SwitchType.TwoState)
						{
							stringStringToBuild = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Text_UserControl_AccessoryVolume_AdjustWithExtendedPressAndPushSwitch_OneSide), sideString);
						}

						break;
				}
			}

			return stringStringToBuild;
		}
	}
}
