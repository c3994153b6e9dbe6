namespace ProFit.Framework.Components
{
    /// <summary>
    /// Keys of the interface strings the data logging formatters and edge mode view read. Each value is its constant's name, the key UITranslator.GetString(string) looks up.
    /// </summary>
    public static class UITranslatorStringKeys
    {
        public const string StrDatalogCount_LessThan1 = "StrDatalogCount_LessThan1";
        public const string StrDatalogUiMsgNotAvailable = "StrDatalogUiMsgNotAvailable";
        public const string StrDlog_db_Value = "StrDlog_db_Value";
        public const string StrMSPrgDatlogEdgeActivations = "StrMSPrgDatlogEdgeActivations";
        public const string StrMSPrgDatlogEdgeActvPlrl = "StrMSPrgDatlogEdgeActvPlrl";
        public const string StrMSPrgDatlogEdgeAverageTime = "StrMSPrgDatlogEdgeAverageTime";
        public const string StrMSPrgDatlogEdgeAvrgTimePlrl = "StrMSPrgDatlogEdgeAvrgTimePlrl";
    }
}
