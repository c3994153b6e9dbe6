using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;

namespace ProFit.Resources.GlobalResources
{
    /// <summary>
    /// Maps the active target audience and locale to brand skin, support e-mail, companion app and
    /// per-feature on/off answers. Every member reads the audience again on each call, so answers
    /// follow the translation context as it is at call time.
    /// </summary>
    public class UIConfigurationManager
    {
        /// <summary>
        /// Branches are tried top to bottom and the first match wins. The brand-family checks
        /// (IsZenrovio, IsBrarilio, IsTaldaVan, IsGallaVik) sit beside exact comparisons, so an
        /// audience matched by a family check never reaches a later exact comparison. Any audience
        /// not listed here falls back to the "Zenrovio" skin.
        /// </summary>
        public static string SkinName
        {
            get
            {
                // Zenrovio is tested first and is also the final fallback, so moving this branch
                // changes which skin an overlapping audience gets.
                if (CurrentTargetAudience.IsZenrovio())
                    return "Zenrovio";
                else if(CurrentTargetAudience.IsBrarilio())
                    return "Brarilio";
                else if(CurrentTargetAudience.IsTaldaVan())
                    return "TaldaVan";
                else if(CurrentTargetAudience == TargetAudience.PrinovanGroup)
                    return "Prinovan Group";
                else if(CurrentTargetAudience == TargetAudience.Kind)
                    return "KIND";
                else if(CurrentTargetAudience == TargetAudience.NorsatoBrazil)
                    return "Norsato";
                else if(CurrentTargetAudience == TargetAudience.Mivenix)
                    return "Mivenix";
                else if(CurrentTargetAudience == TargetAudience.Telriria)
                    return "Telriria";
                else if(CurrentTargetAudience == TargetAudience.SyleVo)
                    return "SyleVo";
                else if(CurrentTargetAudience.IsGallaVik())
                    return "GallaVik";
                else if(CurrentTargetAudience == TargetAudience.Torrefen)
                    return "Torrefen";
                else if(CurrentTargetAudience == TargetAudience.Dravenia)
                    return "Dravenia";
                else
                    return "Zenrovio";
            }
        }

        /// <summary>
        /// Evaluated on every read. A change to App.config or to the audience shows up on the next
        /// access without a restart of this class.
        /// </summary>
        public static string SupportEmail => GetSupportEmail();

        /// <summary>
        /// Single entry point for feature toggles. Each enum member needs its own case. An unlisted
        /// member, including one added later without a case here, throws NotImplementedException
        /// instead of returning false.
        /// </summary>
        public static bool SupportsUIConfigurationFeature(UIConfigurationFeature feature)
        {
            switch (feature)
            {
                case UIConfigurationFeature.CablesAndConnectors:
                    return SupportsCablesAndConnectors();
                case UIConfigurationFeature.AboutDSLv5:
                    return SupportsAboutDSLv5();
                case UIConfigurationFeature.ProductFiltering:
                    return SupportsProductFiltering();
                case UIConfigurationFeature.ProductSelectionStyle:
                    return SupportsProductSelectionStyle();
                case UIConfigurationFeature.ProductSelectionTier:
                    return SupportsProductSelectionTier();
                case UIConfigurationFeature.HearingAidTest:
                    return SupportsHearingAidTest();
                case UIConfigurationFeature.AcousticOptions:
                    return SupportsAcousticOptions();
                case UIConfigurationFeature.ShowExperienceManagerAsAdvancedFeature:
                    return ShowExperienceManagerAsAdvancedFeature();
                case UIConfigurationFeature.OnlineOrdering:
                    return SupportsOnlineOrdering();
                case UIConfigurationFeature.ServiceRequest:
                    return SupportsServiceRequest();
                case UIConfigurationFeature.UseBCAudiogramPointsByDefault:
                    return UseBCAudiogramPointsByDefault();
                case UIConfigurationFeature.InspireHelp:
                    return SupportsInspireHelp();
                case UIConfigurationFeature.ZenrovioOnline:
                    return SupportsZenrovioOnline();
                case UIConfigurationFeature.SimulateCros:
                    return SupportsCrosSimulation();
                case UIConfigurationFeature.RemoteCloudProgramming:
                    return SupportsRemoteCloudProgramming();
                case UIConfigurationFeature.RenewalCode:
                    return SupportsRenewalCode();
                case UIConfigurationFeature.LatestNews:
                    return SupportsLatestNews();
                case UIConfigurationFeature.Resources:
                    return SupportsResources();
                case UIConfigurationFeature.PersonalVoiceAssistant:
                    return SupportsPersonalVoiceAssistant();
                case UIConfigurationFeature.AudiologyOnDemand:
                    return SupportsAudiologyOnDemand();
                case UIConfigurationFeature.SmartphoneCompatibility:
                    return SupportsSmartphoneCompatibility();
                case UIConfigurationFeature.ProFitUpdater:
                    return SupportsProFitUpdater();
                case UIConfigurationFeature.MyZenrovio:
                    return SupportsMyZenrovio();
                // This feature name maps to the Paris remote check. Turning on Paris support is
                // what makes both remotes appear.
                case UIConfigurationFeature.ShowBothParisAndStarLink2Remotes:
                    return SupportsParisRemoteControl();
                case UIConfigurationFeature.RemoteMicPlus:
                    return SupportsRemoteMicPlus();
                case UIConfigurationFeature.MiniRemoteMic:
                    return SupportsMiniRemoteMic();
                case UIConfigurationFeature.ScifMode:
                    return SupportsScifMode();
                case UIConfigurationFeature.ProgrammerFirmwareUpdate:
                    return SupportsProgrammerFirmwareUpdate();
                case UIConfigurationFeature.GenAIProFitAssistant:
                    return SupportsGenAIProFitAssistant();
                case UIConfigurationFeature.HearingAidLockCode:
                    return SupportsHearingAidLockCode();
                case UIConfigurationFeature.RemImcModuleSave:
                    return SupportsRemImcModuleSave();
                case UIConfigurationFeature.RemSnapshotSave:
                    return SupportsRemSnapshotSave();
                case UIConfigurationFeature.RemMpoSweep:
                    return SupportsRemMpoSweep();
                case UIConfigurationFeature.TinnitusReadOnly:
                    return SupportsTinnitusReadOnly();
                case UIConfigurationFeature.GallaVikSSO:
                    return SupportsGallaVikSSO();
                case UIConfigurationFeature.PatientDisplayShowsPatientIDInsteadOfName:
                    return SupportsPatientDisplayShowsPatientIDInsteadOfName();
                case UIConfigurationFeature.QuickFitFineTuningWorkflowOverride:
                    return SupportsQuickFitFineTuningWorkflowOverride();
                case UIConfigurationFeature.ExpandFineTuningTablesByDefault:
                    return SupportsExpandFineTuningTablesByDefault();
                case UIConfigurationFeature.GraphDisplayComboOnUpperGraphs:
                    return SupportsGraphDisplayComboOnUpperGraphs();
                // Features the other versions' callers name that no configuration of this one
                // offers; None gates nothing.
                case UIConfigurationFeature.None:
                    return true;
                case UIConfigurationFeature.WirelessCertificates:
                case UIConfigurationFeature.HiDef:
                case UIConfigurationFeature.DacAttachments:
                case UIConfigurationFeature.MFASupport:
                case UIConfigurationFeature.NuanceBodyWornStreamingAccessory:
                case UIConfigurationFeature.NuanceBodyWornBodyMicStreamingAccessory:
                case UIConfigurationFeature.RemMeasurementsProvideMultipleAidedCurves:
                case UIConfigurationFeature.MeasurementsUsesAidedCurves:
                case UIConfigurationFeature.TargetableAudiogram:
                case UIConfigurationFeature.AlreZaSSOEnabled:
                case UIConfigurationFeature.AlrezaCloudFeatures:
                case UIConfigurationFeature.FittingLinks:
                    return false;
                // Throwing here keeps a new feature from being silently hidden or shown.
                default:
                    throw new NotImplementedException("Unsupported feature");
            }
        }


        #region Support Methods

        private static bool SupportsLatestNews()
        {
            var audience = CurrentTargetAudience;
            var locale = CurrentLocale;

            // Some entries require both audience and locale to match. For example, ZenrovioCanada
            // shows news only with English Canadian, while Brarilio and PrinovanGroup show it in
            // any locale.
            if((audience == TargetAudience.Default && locale == Locale.EnglishNeutral) ||  //for testing
               (audience == TargetAudience.ZenrovioUSA && locale == Locale.EnglishNeutral) ||
               (audience == TargetAudience.ZenrovioCanada && locale == Locale.EnglishCanadian) ||
               audience == TargetAudience.Brarilio ||
               (audience == TargetAudience.BrarilioCanada && locale == Locale.EnglishCanadian) ||
               audience == TargetAudience.PrinovanGroup)
            { 
                return true;
            }

            return false;
        }

        private static bool SupportsResources()
        {
            var audience = CurrentTargetAudience;
            var locale = CurrentLocale;

            // Unlike latest news, ZenrovioCanada and BrarilioCanada get resources in every locale.
            // Default and ZenrovioUSA still need English Neutral.
            if ((audience == TargetAudience.Default && locale == Locale.EnglishNeutral) || //for testing
               (audience == TargetAudience.ZenrovioUSA && locale == Locale.EnglishNeutral) ||
               audience == TargetAudience.ZenrovioCanada ||
               audience == TargetAudience.Brarilio ||
               audience == TargetAudience.BrarilioCanada ||
               audience == TargetAudience.PrinovanGroup ||
               audience == TargetAudience.SyleVo)
            {
                return true;
            }

            return false;
        }
        private static bool SupportsOnlineOrdering()
        {
            var audience = CurrentTargetAudience;
            var locale = CurrentLocale;

            // Only Default and ZenrovioUSA are tied to a locale. Every other listed audience gets
            // online ordering whatever its language.
            if ((audience == TargetAudience.Default && locale == Locale.EnglishNeutral) || //for testing
               (audience == TargetAudience.ZenrovioUSA && locale == Locale.EnglishNeutral) ||
               audience == TargetAudience.ZenrovioCanada ||
               audience == TargetAudience.ZenrovioFrance ||
               audience == TargetAudience.ZenrovioGermany ||
               audience == TargetAudience.ZenrovioUK ||
               audience == TargetAudience.ZenrovioItaly ||
               audience == TargetAudience.ZenrovioBrazil ||
               audience == TargetAudience.ZenrovioColombia ||
               audience == TargetAudience.ZenrovioAustralia ||
               audience == TargetAudience.ZenrovioNewZealand ||
               audience == TargetAudience.ZenrovioKorea ||
               audience == TargetAudience.Brarilio ||
               audience == TargetAudience.BrarilioCanada ||
               audience == TargetAudience.BrarilioUK ||
               audience == TargetAudience.TaldaVanGermany ||
               audience == TargetAudience.TaldaVanItaly ||
               audience == TargetAudience.ZenrovioVA ||
               audience == TargetAudience.PrinovanGroup ||
               audience == TargetAudience.NorsatoBrazil ||
               audience == TargetAudience.Mivenix ||
               audience == TargetAudience.SyleVo ||
               audience == TargetAudience.Torrefen)
            {
                return true;
            }

            return false;
        }
        private static bool SupportsServiceRequest()
        {
            var audience = CurrentTargetAudience;
            var locale = CurrentLocale;

            // Service request is the narrowest of the audience lists. Only Default and ZenrovioUSA
            // depend on the locale.
            if ((audience == TargetAudience.Default && locale == Locale.EnglishNeutral) || //for testing
               (audience == TargetAudience.ZenrovioUSA && locale == Locale.EnglishNeutral) ||
               audience == TargetAudience.ZenrovioKorea ||
               audience == TargetAudience.Brarilio ||
               audience == TargetAudience.ZenrovioVA ||
               audience == TargetAudience.PrinovanGroup ||
               audience == TargetAudience.SyleVo)
            {
                return true;
            }

            return false;
        }
        private static bool SupportsAudiologyOnDemand()
        {
            var audience = CurrentTargetAudience;
            var locale = CurrentLocale;

            // Audiences paired with a locale get the feature only in those languages. For example,
            // ZenrovioPartnerEurope qualifies in English, French, German or Italian Neutral and in
            // no other locale. An audience that is not listed gets false.
            if ((audience == TargetAudience.Default && locale == Locale.EnglishNeutral) || //for testing
                (audience == TargetAudience.ZenrovioUSA && locale == Locale.EnglishNeutral) ||
                audience == TargetAudience.ZenrovioBenelux ||
                audience == TargetAudience.ZenrovioCanada ||
                audience == TargetAudience.ZenrovioFrance ||
                (audience == TargetAudience.ZenrovioGermany && locale == Locale.GermanNeutral) ||
                audience == TargetAudience.ZenrovioUK ||
                audience == TargetAudience.ZenrovioItaly ||
                (audience == TargetAudience.ZenrovioPartnerEurope && locale == Locale.EnglishNeutral) ||
                (audience == TargetAudience.ZenrovioPartnerEurope && locale == Locale.FrenchNeutral) ||
                (audience == TargetAudience.ZenrovioPartnerEurope && locale == Locale.GermanNeutral) ||
                (audience == TargetAudience.ZenrovioPartnerEurope && locale == Locale.ItalianNeutral) ||
                audience == TargetAudience.ZenrovioPoland ||
                audience == TargetAudience.ZenrovioMexico ||
                audience == TargetAudience.ZenrovioBrazil ||
                audience == TargetAudience.ZenrovioColombia ||
                audience == TargetAudience.ZenrovioAustralia ||
                audience == TargetAudience.ZenrovioNewZealand ||
                audience == TargetAudience.ZenrovioChina ||
                audience == TargetAudience.ZenrovioIndia ||
                audience == TargetAudience.ZenrovioJapan ||
                audience == TargetAudience.ZenrovioKorea ||
                audience == TargetAudience.Brarilio ||
                audience == TargetAudience.BrarilioCanada ||
                (audience == TargetAudience.BrarilioFrance && locale == Locale.FrenchNeutral) ||
                (audience == TargetAudience.BrarilioFrance && locale == Locale.FrenchBelgian) ||
                (audience == TargetAudience.BrarilioGermany && locale == Locale.GermanNeutral) ||
                (audience == TargetAudience.BrarilioGermany && locale == Locale.FrenchBelgian) ||
                (audience == TargetAudience.BrarilioUK && locale == Locale.EnglishUK) ||
                audience == TargetAudience.BrarilioChina ||
                audience == TargetAudience.BrarilioIndia ||
                audience == TargetAudience.TaldaVanFrance ||
                audience == TargetAudience.TaldaVanGermany ||
                audience == TargetAudience.TaldaVanItaly ||
                audience == TargetAudience.TaldaVanPartnerUSA ||
                (audience == TargetAudience.TaldaVanUK && locale == Locale.EnglishUK) ||
                audience == TargetAudience.TaldaVanRussia ||
                (audience == TargetAudience.TaldaVanPartnerEMEA && locale == Locale.EnglishNeutral) ||
                (audience == TargetAudience.TaldaVanPartnerEMEA && locale == Locale.FrenchNeutral) ||
                (audience == TargetAudience.TaldaVanPartnerEMEA && locale == Locale.GermanNeutral) ||
                (audience == TargetAudience.TaldaVanPartnerEMEA && locale == Locale.ItalianNeutral) ||
                audience == TargetAudience.TaldaVanTurkey ||
                audience == TargetAudience.TaldaVanChina ||
                audience == TargetAudience.TaldaVanIndia ||
                audience == TargetAudience.TaldaVanTaiwan ||
                audience == TargetAudience.ZenrovioVA ||
                audience == TargetAudience.PrinovanGroup ||
                audience == TargetAudience.NorsatoBrazil ||
                audience == TargetAudience.Mivenix ||
                audience == TargetAudience.SyleVo ||
                audience == TargetAudience.Torrefen ||
                audience == TargetAudience.Dravenia )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only ZenrovioNorway is excluded. Every other audience, including unknown ones, gets
        /// inspire help.
        /// </summary>
        private static bool SupportsInspireHelp()
        {
            if(CurrentTargetAudience == TargetAudience.ZenrovioNorway)
                return false;

            return true;
        }

        /// <summary>
        /// An App.config value takes precedence over every audience rule. A missing, empty or
        /// whitespace-only setting counts as unset and falls through to the audience defaults.
        /// </summary>
        private static string GetSupportEmail()
        {
            //Return email, if defined in App.config
            var value = ConfigurationManager.AppSettings["SupportEmail"];
            if (!string.IsNullOrWhiteSpace(value))
                return value;

            //Return audience-specific support email
            var audience = CurrentTargetAudience;

            if(audience == TargetAudience.SyleVo)
                return "protech@retail-partner.example";

            // This uses the family check, so every audience for which IsGallaVik is true shares
            // this address.
            if (audience.IsGallaVik())
                return "softwaresupport@partner-brand.example";

            // Default for every audience not matched above.
            return "softwaresupport@vendor.example";
        }

        /// <summary>
        /// Opt-out list. Any audience not excluded here, including unknown ones, gets Zenrovio
        /// Online.
        /// </summary>
        private static bool SupportsZenrovioOnline()
        {
            var audience = CurrentTargetAudience;

            if (audience == TargetAudience.Telriria)
                return false;

            if (audience.IsGallaVik())
                return false;

            if (audience == TargetAudience.ZenrovioNorway)
                return false;

            return true;
        }

        /// <summary>
        /// Opt-out list. The GallaVik family, Torrefen and Dravenia are the only exclusions.
        /// </summary>
        private static bool SupportsCablesAndConnectors()
        {
            var audience = CurrentTargetAudience;

            if (audience.IsGallaVik())
                return false;
            if (audience == TargetAudience.Torrefen)
                return false;
            if(audience == TargetAudience.Dravenia)
                return false;

            return true;
        }

        /// <summary>
        /// Opt-out list. Telriria and SyleVo are excluded.
        /// </summary>
        private static bool SupportsSmartphoneCompatibility()
        {
            var audience = CurrentTargetAudience;

            if (audience == TargetAudience.Telriria)
                return false;
            if (audience == TargetAudience.SyleVo)
                return false;

            return true;
        }

        private static bool SupportsAboutDSLv5()
        {
            return true;
        }

        private static bool SupportsProductFiltering()
        {
            return true;
        }

        private static bool SupportsProductSelectionStyle()
        {
            return true;
        }

        private static bool SupportsProductSelectionTier()
        {
            return true;
        }

        private static bool SupportsHearingAidTest()
        {
            // GetValueOrDefault turns a missing or unparsed setting into false. The hearing test
            // screen shows only when the setting is explicitly true.
            return AppConfigSettings.GetAppSettingBool("DisplayHearingTestScreen").GetValueOrDefault();
        }

        private static bool SupportsAcousticOptions()
        {
            return true;
        }

        private static bool ShowExperienceManagerAsAdvancedFeature()
        {
            return false;
        }

        private static bool UseBCAudiogramPointsByDefault()
        {
            return false;
        }

        private static bool SupportsCrosSimulation()
        {
            return true;
        }

        /// <summary>
        /// Opt-out list. Telriria and SyleVo are excluded.
        /// </summary>
        private static bool SupportsRemoteCloudProgramming()
        {
            var audience = CurrentTargetAudience;

            if ((audience == TargetAudience.Telriria) || (audience == TargetAudience.SyleVo))
                return false;

            return true;
        }

        /// <summary>
        /// Opt-in. Only the exact Brarilio audience qualifies, not BrarilioCanada or the other
        /// Brarilio variants.
        /// </summary>
        private static bool SupportsRenewalCode()
        {
            var currentTargetAudience = CurrentTargetAudience;

            if (currentTargetAudience == TargetAudience.Brarilio)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only the three China audiences are excluded.
        /// </summary>
        private static bool SupportsPersonalVoiceAssistant()
        {
            if((CurrentTargetAudience == TargetAudience.ZenrovioChina) ||
               (CurrentTargetAudience == TargetAudience.BrarilioChina) ||
               (CurrentTargetAudience == TargetAudience.TaldaVanChina))
                return false;

            return true;
        }

        /// <summary>
        /// Opt-out list with the same exclusions as smartphone compatibility.
        /// </summary>
        private static bool SupportsMyZenrovio()
        {
            TargetAudience audience = CurrentTargetAudience;
            
            if (audience == TargetAudience.Telriria)
                return false;

            if (audience == TargetAudience.SyleVo)
                return false;

            return true;
        }

        /// <summary>
        /// Opt-in list. Any audience not named here returns false.
        /// </summary>
        private static bool SupportsParisRemoteControl()
        {
            TargetAudience audience = CurrentTargetAudience;

            if (audience == TargetAudience.Default)
                return true;
            if (audience == TargetAudience.ZenrovioUSA)
                return true;
            if (audience == TargetAudience.ZenrovioCanada)
                return true;
            if (audience == TargetAudience.ZenrovioVA)
                return true;
            if (audience == TargetAudience.Brarilio)
                return true;
            if (audience == TargetAudience.BrarilioCanada)
                return true;
            if (audience == TargetAudience.PrinovanGroup)
                return true;

            return false;
        }

        private static bool SupportsRemoteMicPlus()
        {
            //Handle special case target audiences
            if (CurrentTargetAudience.IsGallaVik())
                return false;
            return true;
        }

        private static bool SupportsMiniRemoteMic()
        {
            return true;
        }

        /// <summary>
        /// The machine-level switch is checked before any audience rule, so it disables the updater
        /// for every audience.
        /// </summary>
        private static bool SupportsProFitUpdater()
        {
            if (UpdaterConfiguration.UpdaterDisabledForThisMachine())
                return false;

            TargetAudience audience = CurrentTargetAudience;

            if (audience == TargetAudience.ZenrovioVA)
                return false;

            // This is an exact comparison, not the IsGallaVik family check. Other audiences in
            // that family keep the updater.
            if (audience == TargetAudience.GallaVik)
                return false;

            return true;
        }

        /// <summary>
        /// Opt-in list. Any audience not named here returns false.
        /// </summary>
        private static bool SupportsScifMode()
        {
            var currentTargetAudience = CurrentTargetAudience;

            if (currentTargetAudience == TargetAudience.Default)
                return true;
            if (currentTargetAudience == TargetAudience.ZenrovioUSA)
                return true;
            if (currentTargetAudience == TargetAudience.ZenrovioVA)
                return true;
            if (currentTargetAudience == TargetAudience.Brarilio)
                return true;
            if (currentTargetAudience == TargetAudience.PrinovanGroup)
                return true;

            return false;
        }

        private static bool SupportsProgrammerFirmwareUpdate()
        {
            //Handle special case target audiences
            if (CurrentTargetAudience.IsGallaVik())
                return false;

            return true;
        }

        /// <summary>
        /// Opt-out list. Telriria, SyleVo, the GallaVik family and ZenrovioNorway are excluded.
        /// </summary>
        private static bool SupportsGenAIProFitAssistant()
        {
            var currentTargetAudience = CurrentTargetAudience;

            if (currentTargetAudience == TargetAudience.Telriria)
                return false;
            if (currentTargetAudience == TargetAudience.SyleVo)
                return false;
            if (currentTargetAudience.IsGallaVik())
                return false;
            if (currentTargetAudience == TargetAudience.ZenrovioNorway)
                return false;

            return true;
        }

        /// <summary>
        /// The GallaVik family and TaldaVanPartnerUSA are excluded. All others get the lock code.
        /// </summary>
        private static bool SupportsHearingAidLockCode()
        {
            var currentTargetAudience = CurrentTargetAudience;

            if (currentTargetAudience.IsGallaVik())
                return false;
            if (currentTargetAudience == TargetAudience.TaldaVanPartnerUSA)
                return false;

            return true;
        }

        /// <summary>
        /// The GallaVik family always gets this. Everyone else needs EnableAdvancedREMForAllMfg set
        /// to true, and a missing setting counts as false. The same rule is repeated in the two
        /// methods below, so change all three together.
        /// </summary>
        private static bool SupportsRemImcModuleSave()
        {
            // Enable it only if this TA is SG or the advanced REM option has been enabled. 
            if(!CurrentTargetAudience.IsGallaVik())
            {
                return AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg").GetValueOrDefault();
            }

            return true;
        }

        /// <summary>
        /// Same rule as IMC module save: the GallaVik family, or the advanced REM setting.
        /// </summary>
        private static bool SupportsRemSnapshotSave()
        {
            // Enable it only if this TA is SG or the advanced REM option has been enabled. 
            if (!CurrentTargetAudience.IsGallaVik())
            {
                return AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg").GetValueOrDefault();
            }

            return true;
        }

        /// <summary>
        /// Same rule as IMC module save: the GallaVik family, or the advanced REM setting.
        /// </summary>
        private static bool SupportsRemMpoSweep()
        {
            // Enable it only if this TA is SG or the advanced REM option has been enabled. 
            if (!CurrentTargetAudience.IsGallaVik())
            {
                return AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg").GetValueOrDefault();
            }

            return true;
        }

        /// <summary>
        /// Exact GallaVik only. Other family members stay editable.
        /// </summary>
        private static bool SupportsTinnitusReadOnly()
        {
            if (CurrentTargetAudience == TargetAudience.GallaVik)
                return true;

            return false;
        }

        /// <summary>
        /// The exact GallaVik audience always gets SSO. Any other audience, including other family
        /// members, needs the setting set to true. A missing setting leaves SSO off.
        /// </summary>
        private static bool SupportsGallaVikSSO()
        {
            //Always turn it on for GallaVik
            if (CurrentTargetAudience == TargetAudience.GallaVik)
                return true;

            //Turn it on all target audiences if specified in the App.config
            return AppConfigSettings.GetAppSettingBool("EnableGallaVikSSOForAllTargetAudiences").
                           GetValueOrDefault();
        }

        /// <summary>
        /// Exact GallaVik only.
        /// </summary>
        private static bool SupportsPatientDisplayShowsPatientIDInsteadOfName()
        {
            return CurrentTargetAudience == TargetAudience.GallaVik;
        }

        /// <summary>
        /// ZenrovioVA only. The same single-audience rule is used by the two methods below.
        /// </summary>
        private static bool SupportsQuickFitFineTuningWorkflowOverride()
        {
            return CurrentTargetAudience == TargetAudience.ZenrovioVA;
        }

        private static bool SupportsExpandFineTuningTablesByDefault()
        {
            return CurrentTargetAudience == TargetAudience.ZenrovioVA;
        }

        private static bool SupportsGraphDisplayComboOnUpperGraphs()
        {
            return CurrentTargetAudience == TargetAudience.ZenrovioVA;
        }

        #endregion

        #region Helper Methods


        /// <summary>
        /// Gets the mobile companion app type supported by this target audience.
        /// </summary>
        public static MobileApplication GetMobileApplication()
        {
            TargetAudience audience = CurrentTargetAudience;
            if (audience.IsBrarilio())
                return MobileApplication.MyBrarilio;
            if (audience.IsTaldaVan())
                return MobileApplication.HearCircle;
            // NorsatoBrazil shares the TaldaVan companion app.
            if (audience == TargetAudience.NorsatoBrazil)
                return MobileApplication.HearCircle;
            if (audience == TargetAudience.Kind)
                return MobileApplication.BrineDex3;
            if (audience == TargetAudience.Telriria)
                return MobileApplication.Telriria;
            if (audience == TargetAudience.SyleVo)
                return MobileApplication.SyleVo;
            if (audience.IsGallaVik())
                return MobileApplication.MyGallaVik;

            return MobileApplication.MyZenrovio;
        }

        #endregion

        #region Private Helper Methods

        //Keep this private. TargetAudience should immutable for a given execution. Should the TargetAudience need 
        //to change for external testing purposes, it should be overridden as an app.config file setting so this doesn't need to change
        private static TargetAudience CurrentTargetAudience
        {
            get
            {
                // Whatever TranslationContext holds is passed to TargetAudience.Parse on every
                // call.
                return TargetAudience.Parse(Framework.Components.TranslationContext.CurrentTargetAudience);
            }
        }

        /// <summary>
        /// Parsed on each access, like the audience.
        /// </summary>
        private static Locale CurrentLocale
        {
            get
            {
                return Locale.Parse(Framework.Components.TranslationContext.CurrentLocale);
            }
        }

        #endregion
    }

    

}
