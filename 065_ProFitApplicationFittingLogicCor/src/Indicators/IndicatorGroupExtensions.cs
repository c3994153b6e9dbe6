/*
 * Extension helpers on IndicatorGroup. ToLabel turns a group into a translated display string, and
 * a set of predicates classifies groups so callers can choose behaviour. GetEnableIndicator and
 * ToVolumeLabel support only AccessoryStream and throw for every other group.
 * IsEnablePlusVolumeIndicator is true for that same single group, so callers can check it before
 * calling either of them.
 */
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using Prinozo = PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public static class IndicatorGroupExtensions
  {
    /// <summary>
    /// Picks a translation key for the group, then reads either the normalized or the plain string
    /// for that key through the local Translate helper.
    /// </summary>
    public static string ToLabel(this IndicatorGroup indicatorGroup, bool normalized = false)
    {
      string label;

      switch (indicatorGroup)
      {
        case IndicatorGroup.VC:
          label = Translate(ProFitStringKeys.VC_Label, normalized);
          break;
        case IndicatorGroup.ContextualVC:
          label = Translate(ProFitStringKeys.ContextualVC_Label, normalized);
          break;
        case IndicatorGroup.Tinnitus:
          label = Translate(ProFitStringKeys.Tinnitus_Label, normalized);
          break;
        case IndicatorGroup.CrosVCBalance:
          label = Translate(ProFitStringKeys.Cros_Balance_VC_Label, normalized);
          break;
        case IndicatorGroup.CrosBalance:
          label = Translate(ProFitStringKeys.Cros_Balance_Label, normalized);
          break;
        case IndicatorGroup.LowBattery:
          label = Translate(ProFitStringKeys.LowBattery_Label, normalized);
          break;
        case IndicatorGroup.MemChange:
          label = Translate(ProFitStringKeys.MemoryChange_Label, normalized);
          break;
        case IndicatorGroup.PowerOn:
          label = Translate(ProFitStringKeys.PowerOnIndicator_Label, normalized);
          break;
        case IndicatorGroup.Telephone:
          label = Translate(ProFitStringKeys.Telephone_Label, normalized);
          break;
        case IndicatorGroup.Standby:
          label = Translate(ProFitStringKeys.StandbyClip_Label, normalized);
          break;
        case IndicatorGroup.T2Wake:
          label = Translate(ProFitStringKeys.T2MClip_Label, normalized);
          break;
        case IndicatorGroup.CrosStreamStart:
          label = Translate(ProFitStringKeys.CrosStreamingIndicator_Label, normalized);
          break;
        case IndicatorGroup.CrosStreamStop:
          label = Translate(ProFitStringKeys.CrosStreamingOff_Label, normalized);
          break;
        case IndicatorGroup.TruLinkStreamBoost:
          label = Translate(ProFitStringKeys.TruLinkStreamBoost_Label, normalized);
          break;
        case IndicatorGroup.SelfCheckPass:
          label = Translate(ProFitStringKeys.SelfCheckPassIndicator_Label, normalized);
          break;
        case IndicatorGroup.SelfCheckFail:
          label = Translate(ProFitStringKeys.SelfCheckFailIndicator_Label, normalized);
          break;
        case IndicatorGroup.Reminder:
          label = Translate(ProFitStringKeys.Reminder_Label, normalized);
          break;
        case IndicatorGroup.PhoneAlertIndicator:
          label = Translate(ProFitStringKeys.MedicalAlertTones_Label, normalized);
          break;
        case IndicatorGroup.NoiseControl:
          label = Translate(ProFitStringKeys.NoiseControl_Label, normalized);
          break;
        case IndicatorGroup.SpecialFeature:
          label = Translate(ProFitStringKeys.SpecialFeature_Label, normalized);
          break;
        // The two informative memory groups reuse the memory change and telephone keys, so
        // different groups can show the same text.
        case IndicatorGroup.InformativeMemories:
          label = Translate(ProFitStringKeys.MemoryChange_Label, normalized);
          break;
        case IndicatorGroup.InformativeMemoryTelephone:
          label = Translate(ProFitStringKeys.Telephone_Label, normalized);
          break;
        case IndicatorGroup.VCMax:
          label = Translate(ProFitStringKeys.VCMax_Label, normalized);
          break;
        case IndicatorGroup.VCMin:
          label = Translate(ProFitStringKeys.VCMin_Label, normalized);
          break;
        case IndicatorGroup.VCIncrease:
          label = Translate(ProFitStringKeys.VCIncrease_Label, normalized);
          break;
        case IndicatorGroup.VCDecrease:
          label = Translate(ProFitStringKeys.VCDecrease_Label, normalized);
          break;
        case IndicatorGroup.VCProgrammed:
          label = Translate(ProFitStringKeys.VCProgrammed_Label, normalized);
          break;
        case IndicatorGroup.PowerOff:
          label = Translate(ProFitStringKeys.PowerOffIndicator_Label, normalized);
          break;
        case IndicatorGroup.AutoFallManagement:
          label = Translate(ProFitStringKeys.AutoFallManagement_Label, normalized);
          break;
        case IndicatorGroup.ManualFallManagment:
          label = Translate(ProFitStringKeys.ManualFallManagment_Label, normalized);
          break;
        // Both accessory stream groups share one label.
        case IndicatorGroup.AccessoryStream:
        case IndicatorGroup.AccessoryStreamForContextualVC:
          label = Translate(ProFitStringKeys.MicAccStream_Label, normalized);
          break;
        case IndicatorGroup.PersonalAssistant:
          label = Translate(ProFitStringKeys.PersonalAssistant_Label, normalized);
          break;
        case IndicatorGroup.TuningAssistant:
          label = Translate(ProFitStringKeys.TuningAssistant_Label, normalized);
          break;
        case IndicatorGroup.OfflineMode:
          label = Translate(ProFitStringKeys.OfflineIndicator_Label, normalized);
          break;
        // Groups without a case get a fixed prefix plus the enum name rather than a translation.
        // An undefined value such as (IndicatorGroup)999 gives "z_999".
        default:
          label = $"z_{indicatorGroup}";
          break;
      }

      return label;

      // Static local function: it captures nothing and receives normalized as a parameter.
      static string Translate(ProFitStringKeys key, bool normalized)
      {
        return normalized ? UITranslator.GetNormalizedString(key) : UITranslator.GetString(key);
      }
    }
    
    /// <summary>
    /// Only AccessoryStream maps to an indicator event. Any other group throws
    /// InvalidOperationException with the group named in the message.
    /// </summary>
    public static Prinozo.IndicatorEvent GetEnableIndicator(this IndicatorGroup indicatorGroup)
    {
      if (indicatorGroup == IndicatorGroup.AccessoryStream)
        return Prinozo.IndicatorEvent.AccessoryStreamStartStream;

      throw new InvalidOperationException("There is no enabled indicator for the indicatorGroup in question: " + indicatorGroup);
    }

    public static bool IsEnablePlusVolumeIndicator(this IndicatorGroup indicatorGroup)
    {
      return indicatorGroup == IndicatorGroup.AccessoryStream;
    }    

    /// <summary>
    /// Matches both fall management groups, auto and manual.
    /// </summary>
    public static bool IsFallManagmentIndicator(this IndicatorGroup NGIndicatorGroup)
    {
      return NGIndicatorGroup == IndicatorGroup.AutoFallManagement || NGIndicatorGroup == IndicatorGroup.ManualFallManagment;
    }
    public static bool IsPersonalVoiceAssistantIndicator(this IndicatorGroup NGIndicatorGroup)
    {
      return NGIndicatorGroup == IndicatorGroup.PersonalAssistant;
    }
    /// <summary>
    /// True for VC and, through IsContextualVolumeControlIndicator, for ContextualVC, so changing
    /// the contextual check also changes this one.
    /// </summary>
    public static bool IsVolumeControlIndicator(this IndicatorGroup NGIndicatorGroup)
    {
      return NGIndicatorGroup == IndicatorGroup.VC || NGIndicatorGroup.IsContextualVolumeControlIndicator();
    }

    public static bool IsContextualVolumeControlIndicator(this IndicatorGroup NGIndicatorGroup)
    {
      return NGIndicatorGroup == IndicatorGroup.ContextualVC;
    }

    /// <summary>
    /// True only for the two informative memory groups, which ToLabel labels the same as memory
    /// change and telephone.
    /// </summary>
    public static bool IsProgramRelatedIndicatorGroup(this IndicatorGroup indicatorGroup)
    {
      return indicatorGroup == IndicatorGroup.InformativeMemories || indicatorGroup == IndicatorGroup.InformativeMemoryTelephone;
    }

    /// <summary>
    /// Uses the plain translation, not the normalized one, and throws for every group except
    /// AccessoryStream.
    /// </summary>
    public static string ToVolumeLabel(this IndicatorGroup indicatorGroup)
    {
      switch (indicatorGroup)
      {
        case IndicatorGroup.AccessoryStream:
          return UITranslator.GetString(ProFitStringKeys.MedardStreamVolume_Label);

        default:
          throw new InvalidOperationException(
            "There is no volume label for the indicatorGroup in question: " + indicatorGroup);
      }
    }

  }

}
