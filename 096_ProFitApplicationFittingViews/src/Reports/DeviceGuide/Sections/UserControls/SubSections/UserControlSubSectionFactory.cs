using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.UserControls;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using System.Linq;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Text;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls.SubSections;

/// <summary>
/// Creator of subsections to decouple UserControlsSection from subsection grouping logic.
/// </summary>
public abstract class UserControlSubSectionFactory
{
    /// <summary>
    /// Constructs new user control subsection factory
    /// </summary>
    /// <param name="parent">user control section</param>
    /// <param name="accessoriesViewModel">The accessories view model.  May be null.</param>
    /// <param name="supportsLEAudioAccessories">A value indicating whether or not user control functions that are supported by Bluetooth accessories can use Bluetooth LE for communication. </param>
    /// <param name="showIndicatorsInitiatedFromRemote">A value indicating whether or not the user control subsection will present attribute texts for remote initiation, if supported by both accessories and hearing instruments.</param>
    protected UserControlSubSectionFactory(UserControlsSectionViewModel parent, AccessoriesViewModelBase accessoriesViewModel, bool supportsLEAudioAccessories, bool showIndicatorsInitiatedFromRemote)
    {
        // Every member below delegates to the parent, so the parent must not be null for any of
        // them to work.
        _parent = parent;
        _accessoriesViewModel = accessoriesViewModel;
        _supportsLEAudioAccessories = supportsLEAudioAccessories;
        _showIndicatorsInitiatedFromRemote = showIndicatorsInitiatedFromRemote;

        // Both strings are fetched once in the current translator language; text built later will
        // only match them for bolding if the language has not changed since construction.
        _textToBold = new List<string>(2) { DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_UC_Title_SeeStepsBelow), DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideStrings_UC_Title_BodyTextAbove) };
    }

    /// <summary>
    /// The parent user controls section.
    /// </summary>
    protected readonly UserControlsSectionViewModel _parent;

    /// <summary>
    /// The accessories view model.  May be null.
    /// </summary>
    protected readonly AccessoriesViewModelBase _accessoriesViewModel;

    /// <summary>
    /// A value indicating whether or not user control functions that are supported by Bluetooth accessories should use Bluetooth LE
    /// </summary>
    protected readonly bool _supportsLEAudioAccessories;

    /// <summary>
    /// A value indicating whether or not the user control subsection will present attribute texts for remote initiation, if supported by both accessories and hearing instruments.
    /// </summary>
    protected readonly bool _showIndicatorsInitiatedFromRemote;

    /// <summary>
    /// Boldable text
    /// </summary>
    protected readonly IList<string> _textToBold;

    /// <summary>
    /// IFittingInstruments with psuedo null check.
    /// </summary>
    protected IReadOnlyPair<IFittingInstrument> Instruments { get { return _parent.Instruments; } }

    /// <summary>
    /// The selection manager.
    /// </summary>
    protected UserControlSelectionManager SelectionManager { get { return _parent.SelectionManager; } }

    /// <summary>
    /// Gets the Left side <see cref="IFittingInstrument"/>.
    /// </summary>
    protected IFittingInstrument LeftFI { get { return Instruments.Left; } }

    /// <summary>
    /// Gets the Right side <see cref="IFittingInstrument"/>.
    /// </summary>
    protected IFittingInstrument RightFI { get { return Instruments.Right; } }

    /// <summary>
    /// Indicates if there is a physical left side device.
    /// </summary>
    protected bool HasLeftDevice { get { return _parent.HasLeftDevice; } }

    /// <summary>
    /// Indicates if there is a physical right side device.
    /// </summary>
    protected bool HasRightDevice { get { return _parent.HasRightDevice; } }

    /// <summary>
    /// Indicates whether this is a wired hearing aid.
    /// </summary>
    protected bool IsWired { get { return _parent.IsWired; } }

    /// <summary>
    /// Indicates whether this is a CROS fitting.
    /// </summary>
    protected bool IsCrosFitting { get { return _parent.IsCrosFitting; } }

    /// <summary>
    /// The supported side.
    /// </summary>
    protected FittingSide SupportedSide { get { return _parent.SupportedSide; } }

    /// <summary>
    /// Indicates broadcast functionality is supported.
    /// </summary>
    protected bool SupportsBroadcastFunctionality { get { return _parent.SupportsBroadcastFunctionality; } }

    /// <summary>
    /// Indicates if Third Party Ultra Flow is active in the hw
    /// </summary>
    protected bool IsCustomStyle { get { return _parent.IsCustomStyle; } }

    /// <summary>
    /// Creates a device guide subsection containing user control information.
    /// </summary>
    /// <returns>
    /// A view model for a user control device guide subsection.  This may contain only
    /// a header if the subsection is not supported.
    /// </returns>
    public abstract DeviceGuideSubSectionViewModel BuildSubSection();

    /// <summary>
    /// Fills the subsection with the text built from the descriptors.
    /// </summary>
    /// <param name="section">The subsection to fill.</param>
    /// <param name="descriptors">The user control attribute descriptors.</param>
    /// <returns>The filled subsection, or null if there is no text to display.</returns>
    protected abstract DeviceGuideSubSectionViewModel BuildSubSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors);

    /// <summary>
    /// Creates the text for a setting on a single side.
    /// </summary>
    /// <param name="userControlAttributes">The user control attributes.</param>
    /// <returns>The user readable string.</returns>
    protected abstract string CreateSubSectionStringsForOneSide(UserControlAttributes userControlAttributes);

    /// <summary>
    /// Creates the text for a setting that is equal on both the left and right.
    /// </summary>
    /// <param name="userControlAttributes">The user control attributes.</param>
    /// <returns>The user readable string.</returns>
    protected abstract string CreateSubSectionStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes);

    /// <summary>
    /// Gets a value indicating whether the subsection supports the current selection.
    /// </summary>
    /// 
    public virtual bool IsSupported
    {
        // The base default is true, so a subclass that has preconditions must override this.
        get { return true; }
    }
  
    #region Shared methods
    /// <summary>
    /// Indicates whether T2 is enabled in the <see cref="IVirtualHearingAid"/>
    /// </summary>
    /// <param name="vha">VHA to check.</param>
    /// <returns>True if T2 is enabled.</returns>
    protected static bool IsT2Enabled(IVirtualHearingAid vha)
    {
        // Any null along the chain (aid, feature, setting) counts as T2 disabled rather than
        // throwing.
        return vha?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled?.Position ?? false;
    }

    /// <summary>
    /// Gets a collection of <see cref="IGestureViewModel"/> for side specified. 
    /// </summary>
    /// <param name="side">The side.</param>
    /// <returns>The collection of <see cref="IGestureViewModel"/>.</returns>
    protected IEnumerable<IGestureViewModel> GetGestures(Side side)
    {
       // The returned sequence comes from the parent unfiltered; callers narrow it to the
       // functions they describe.
       return _parent.GetGestures(side);
    }

    /// <summary>
    /// Builds the text attributes for UserControls.
    /// </summary>
    /// <param name="rightGestures">Selections for the right side.</param>
    /// <param name="leftGestures">Selections for the left side.</param>
    /// <returns>List of attributes.</returns>
    protected IList<UserControlAttributes> BuildListOfGestureDescriptors(IEnumerable<IGestureViewModel> rightGestures, IEnumerable<IGestureViewModel> leftGestures)
    {
        return _parent.BuildListOfGestureDescriptors(rightGestures, leftGestures);
    }

    /// <summary>
    /// Builds the text from UserControlAttributes using the provided delegates.
    /// </summary>
    /// <param name="descriptors">List attribute descriptors</param>
    /// <param name="oneSideDelegate">Delegate to create strings for a single side not matching the other.</param>
    /// <param name="binauralDelegate">Delegate to create strings for a settings that match on both the left and right.</param>
    /// <returns>String word that represents the control descriptors.</returns>
    /// <remarks>
    /// The subsections return the delegate passed to this method.  If the subsection
    /// does not use custom delegates for each of the left and right, then the subsection
    /// classes should just implement CreateSubSectionString with a switch on ButtonInteraction.
    /// There are delegate overloads in case the implementer prefers them.
    /// </remarks>
    protected string BuildTextFromUserControlAttributes(IList<UserControlAttributes> userControlAttributes, DeviceGuideSectionViewModel.CreateStringsDelegate createSubSectionStringForOneSide, DeviceGuideSectionViewModel.CreateStringsDelegate createSubSectionStringsForBinaurallyEqualSettings)
    {
        // The parent calls back into the two delegates, choosing one text per descriptor depending
        // on whether both sides hold an equal setting.
        return _parent.BuildTextFromUserControlAttributes(userControlAttributes, createSubSectionStringForOneSide, createSubSectionStringsForBinaurallyEqualSettings);
    }

    /// <summary>
    /// Gets the non cros transmitter circuit configuration based on the side and the virtual hearing aid.
    /// </summary>
    /// <param name="side">The side to check. This side will be adjusted as necessary if the virtual hearing aid is configured for CROS or is wired.</param>
    /// <returns>The <see cref="CircuitConfiguration"/> for the transmitter.</returns>
    /// <remarks>
    /// This method will return the CircuitConfiguration for the contralateral side if the hearing aid configured for CROS even if the side passed to this
    /// method was right or left.
    /// </remarks>
    protected CircuitConfiguration GetNonCrosTransmitterCircuitConfigurationForSide(FittingSide side)
    {
        // Callers must not expect the returned configuration to belong to the side they passed
        // when the fitting is CROS or wired.
        return _parent.GetNonCrosTransmitterCircuitConfigurationForSide(side);
    }

    /// <summary>
    /// Gets lowercase string of the side.
    /// </summary>
    /// <param name="side">The side to get. This must be a singleton value or a value of none which will result in a
    /// copy of "unknown-side".</param>
    /// <returns>Side string from the resource table in lower case.</returns>
    protected static string GetLowercaseSideString(FittingSide side)
    {
        return DeviceGuideSectionViewModel.GetLowercaseSideString(side);
    }

    /// <summary>
    /// Gets the attribute text for T2.
    /// </summary>
    /// <param name="functionType">The type of function to get a string for.</param>
    /// <returns>The user readable string.</returns>
    protected string BuildT2Text(UserControlFunctionType functionType)
    {
        return _parent.BuildT2Text(functionType);
    }

    /// <summary>
    /// Gets the attribute text for accessories.
    /// </summary>
    /// <param name="functionType">The type of functions to get a string for</param>
    /// <returns>The user readable string</returns>
    protected string BuildAccessoriesText(UserControlFunctionType functionType)
    {
        return _parent.BuildAccessoriesText(functionType);
    }

    /// <summary>
    /// Indicates if any side has matching physical user control buttons.
    /// </summary>
    /// <param name="switchType">The type of switch to check.</param>
    /// <returns>True if any side has a matching physical user control button.</returns>
    protected bool AnySideHasPhysicalUserControlSwitch(SwitchType switchType)
    {
        // True as soon as either side has a virtual hearing aid whose switch type matches; a side
        // without a virtual hearing aid counts as no match.
        return Instruments.Either((fi, side) =>
        {
            IVirtualHearingAid vha = fi.VirtualHearingAid;
            if (vha is null)
            {
                return false;
            }

            return vha.HearingAidConfiguration.CircuitConfiguration.SwitchType == switchType;
        });
    }
    #endregion
}
