/*
 * Each constant holds its own name as a literal string, so the translator receives a key identical
 * to the identifier. Unlike nameof, the literal does not follow a rename: changing a constant's
 * name leaves its key as it was, while changing the string changes the key.
 */
namespace ProFit.Application.FittingViews.Memories
{
    /// <summary>
    /// The translation keys of the memory environment texts, read by name through UITranslator.
    /// </summary>
    public static class TextDisplayStringConstants
    {
        /// <summary>
        /// Being const, these values are compiled into each caller, so a changed string takes
        /// effect only once the callers are rebuilt.
        /// </summary>
        public const string ADJUSTMENT_NOT_SUPPORTED_ERROR_TITLE = "ADJUSTMENT_NOT_SUPPORTED_ERROR_TITLE";
        public const string AUTO_TELECOIL_ADJ_TOOLTIP = "AUTO_TELECOIL_ADJ_TOOLTIP";
        public const string ENVIRONMENT_COIL_MIC_ADJ_TOOLTIP = "ENVIRONMENT_COIL_MIC_ADJ_TOOLTIP";
        public const string ENVIRONMENT_LAST_NOR_ERROR_MSG = "ENVIRONMENT_LAST_NOR_ERROR_MSG";
        public const string INDICATOR_STATUS_NONE = "INDICATOR_STATUS_NONE";
        public const string MEMORY_AUTOMATIC_ERROR_MSG = "MEMORY_AUTOMATIC_ERROR_MSG";
        public const string MEMORY_CATEGORY_NOT_CHANGEABLE_ERROR_MSG = "MEMORY_CATEGORY_NOT_CHANGEABLE_ERROR_MSG";
        public const string PHONE_OFFSET_ADJ_TITLE = "PHONE_OFFSET_ADJ_TITLE";
        public const string PHONE_OFFSET_ADJ_TOOLTIP = "PHONE_OFFSET_ADJ_TOOLTIP";
        public const string RECEIVE_STREAM_TC_ADJ_TITLE = "RECEIVE_STREAM_TC_ADJ_TITLE";
        public const string RECEIVE_STREAM_TC_ADJ_TOOLTIP = "RECEIVE_STREAM_TC_ADJ_TOOLTIP";
        public const string TELECOIL_ADJ_TOOLTIP = "TELECOIL_ADJ_TOOLTIP";
        public const string TELECOIL_MIC_ATTENUATIONS_UNDO_TXT = "TELECOIL_MIC_ATTENUATIONS_UNDO_TXT";
        public const string TELEPHONE_OR_RECEIVE_STREAM_STREAMING_UNIQUE_ERROR = "TELEPHONE_OR_RECEIVE_STREAM_STREAMING_UNIQUE_ERROR";
        public const string TITLE_ENVIRONMENT_ADJ_UNDO_TXT = "TITLE_ENVIRONMENT_ADJ_UNDO_TXT";
    }
}
