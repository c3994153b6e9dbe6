namespace ProFit.Framework.Components
{
    /// <summary>
    /// Keys of the best fit tips and the graph display names. Each value is its constant's name, the key UITranslator.GetString(string) looks up.
    /// </summary>
    public static class PROFIT_StringKeys
    {
        public const string Best_Fit_All_Memories = "Best_Fit_All_Memories";
        public const string Best_Fit_Sub_2 = "Best_Fit_Sub_2";
        public const string CouplerOutput_Display = "CouplerOutput_Display";
        public const string Coupler_Gain = "Coupler_Gain";
        public const string FittingClip_BestFitOwnVoiceTip = "FittingClip_BestFitOwnVoiceTip";
        public const string RECD_Display = "RECD_Display";
        public const string Target_Match_All_Memories = "Target_Match_All_Memories";
    }
}
