namespace ProFit.Application.Main.Menu
{
    /// <summary>
    /// Unique Identifier for each menu item displayed in the ProFit Main Menu. This will likely not scale to external ID's since
    /// it is under the ProFit.Application.Main namespace, but for now, this is how menu items are identified within the application.
    /// </summary>
    public enum MenuItemId
    {
        /// <summary>
        /// Prefixes group items by top-level menu; only the names are used, the numeric values are
        /// not pinned.
        /// </summary>
        File_New,
        File_Open,
        File_Save,
        File_SaveAs,
        File_Print,
        File_Close,

        Edit_Undo,
        Edit_Redo,
        /// <summary>
        /// Copies the fitting from left to right; Edit_CopyRTOL copies the other way.
        /// </summary>
        Edit_CopyLTOR,
        Edit_CopyRTOL,

        /// <summary>
        /// Each Preferences_ item opens the matching UserPreferenceTab, though the two enums list
        /// them in different orders.
        /// </summary>
        Preferences_General,
        Preferences_Target,
        Preferences_AutoRealEar,
        Preferences_Shipping,
        Preferences_AudioFileMgmt,
        Preferences_Reports,
        Preferences_DeviceGuideTips,
        Preferences_Connect,
        Preferences_Configuration,

        Tools_ResetToFactory,
        Tools_ShipMode,
        Tools_Communications,
        Tools_MediaPlayer,
        Tools_SerialNumberOverride,
        Tools_ShowTranslations,
        Tools_DeviceAccessSettings,
        Tools_ScifMode,
        Tools_BluetoothCommunication,
        Tools_OpenCustomUITestScreen,
        Tools_ClearRealEarMeasurement,
        Tools_ClearTalnomexBasedAcousticModeling,
        Tools_ClearAutoFitAcousticMeasure,
        Tools_ExportParameterSnapshotData,

        /// <summary>
        /// Display_GV_ items choose the graph view type; the rest toggle separate displays.
        /// </summary>
        Display_GV_2CG,
        Display_GV_2CSPL,
        Display_GV_SIG,
        Display_GV_SRESPL,
        Display_GV_Multicurve,
        Display_Speech,
        Display_Sinusoid,
        Display_Input,
        Display_DeviceGain,
        Display_TechnicalToolbox,
        Display_MemoryDiagnostics,
        Display_TestUIBlocking,
        Display_HTTPToolkit,

        /// <summary>
        /// Help items open help content, online resources or dialogs about the application.
        /// </summary>
        Help_GenAIProFitAssistant,
        Help_ReportAProblem,
        Help_PreviousProblemSubmissions,
        Help_ProFit,
        Help_ManufacturerOnline,
        Help_AudiologyOnDemand,
        Help_EndUserLicenseAgreement,
        Help_DSLv5_About,
        Help_CablesAndConnectors,
        Help_SmartphoneCompatibility,
        Help_CheckForUpdates,
        Help_About,

        // 024: the office system's print request for a report goes to the print command
        Tools_PrintReport = File_Print,
    }
}
