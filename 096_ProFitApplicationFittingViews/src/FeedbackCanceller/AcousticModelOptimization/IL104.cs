/*
 * Holds the prompt keys as compile-time string constants, each equal to its own name, so a lookup
 * receives exactly the constant's text; changing a value changes the key looked up.
 */
namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization
{
    /// <summary>
    /// The translation keys of the acoustic model optimization prompts (vent and acoustic model update instructions,
    /// the side words and buttons), read by name through UITranslator.
    /// </summary>
    public static class IL104
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so those
        /// callers must be rebuilt after a change.
        /// </summary>
        public static class StringConstants
        {
            /// <summary>
            /// Both, Left and Right are keys too, not the text shown.
            /// </summary>
            public const string Both = "Both";
            public const string Left = "Left";
            public const string Right = "Right";
            public const string btn_got_it = "btn_got_it";
            public const string btn_no = "btn_no";
            /// <summary>
            /// Numbered steps 01 to 04 are separate keys, each picked by its own constant.
            /// </summary>
            public const string instr_update_acoustic_model_01 = "instr_update_acoustic_model_01";
            public const string instr_update_acoustic_model_02 = "instr_update_acoustic_model_02";
            public const string instr_update_acoustic_model_03 = "instr_update_acoustic_model_03";
            public const string instr_update_acoustic_model_04 = "instr_update_acoustic_model_04";
            public const string instr_update_vent_01 = "instr_update_vent_01";
            public const string instr_update_vent_02 = "instr_update_vent_02";
            public const string instr_update_vent_03 = "instr_update_vent_03";
            public const string instr_update_vent_04 = "instr_update_vent_04";
            public const string optimizing_both_not_allowed_header_01 = "optimizing_both_not_allowed_header_01";
        }
    }
}
