using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.HiPro;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
    /// <summary>
    ///     Information about a <see cref="HiProProgrammer" />
    /// </summary>
    /// <seealso cref="IProgrammerInformation" />
    public class HiProProgrammerInformation : PhysicalProgrammerInformation
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="HiProProgrammerInformation" /> class with a specific HiPro
        ///     programmer instance
        /// </summary>
        /// <param name="programmer">
        ///     The <see cref="HiProProgrammer" /></param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="programmer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="programmer" /> is not a HiPro programmer</exception>
        public HiProProgrammerInformation(IProgrammer programmer,
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
            : base(programmer, runtimeConfiguration)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="HiProProgrammerInformation" /> class based upon a serialized
        ///     programmer (see <see cref="IProgrammerInformation.SerializedProgrammer" />)
        /// </summary>
        /// <param name="serializedProgrammer">A serialized HiPro programmer</param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="serializedProgrammer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="serializedProgrammer" /> is not a valid programmer format</exception>
        public HiProProgrammerInformation(string serializedProgrammer,
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
            : base(serializedProgrammer, new HiProProgrammerDetector(), runtimeConfiguration)
        {
        }

        #endregion

        #region Properties

        /// <see cref="IProgrammerInformation.DisplayName" />
        public override string DisplayName
        {
            get
            {
                // The hard cast throws InvalidCastException if Programmer is not a
                // HiProProgrammer. The constructor comments promise an ArgumentException for a
                // wrong kind, but that check is not visible here, so the cast is what actually
                // fails.
                return ((HiProProgrammer)Programmer).IsHighSpeed
                    ? NGTranslationUtils.GetDormerex2String(HIPRO_2_TRANSLATION_KEY)
                    : NGTranslationUtils.GetDormerex2String(HIPRO_USB_TRANSLATION_KEY);
            }
        }

        /// <see cref="IProgrammerInformation.InvariantName" />
        public override string InvariantName
        {
            get
            {
                // The high-speed flag picks "HiPro USB 2" and any other HiPro gets "HiPro USB".
                // These untranslated names are for the command line and animations, so changing
                // them affects anything that matches on them.
                if (((HiProProgrammer)Programmer).IsHighSpeed) return HIPRO_2_UNTRANSLATED_ENGLISH;

                return HIPRO_USB_UNTRANSLATED_ENGLISH;
            }
        }

        /// <see cref="IProgrammerInformation.Port" />
        public override string Port => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PROGRAMMER_PORT_WIRELESS);

        /// <see cref="IProgrammerInformation.ProgrammerSubType" />
        public override string ProgrammerSubType
        {
            // Only the high-speed device gets its own sub type; the others keep the base value, so
            // changing this affects how HiPro 2 is told apart.
            get { return ((HiProProgrammer)Programmer).IsHighSpeed ? HIPRO_2_PROGRAMMER_SUBTYPE : base.ProgrammerSubType; }
        }

        #endregion

        #region Constants

        /// <summary>
        ///     The translation key for the <see cref="IProgrammerInformation.DisplayName" />
        /// </summary>
        private const DORMEREX2StringKeys HIPRO_USB_TRANSLATION_KEY = DORMEREX2StringKeys.HiProName;

        /// <summary>
        ///     The translation key for the <see cref="IProgrammerInformation.DisplayName" />
        /// </summary>
        private const DORMEREX2StringKeys HIPRO_2_TRANSLATION_KEY = DORMEREX2StringKeys.HiPro2Name;

        /// <summary>
        ///     The <see cref="IProgrammerInformation.DisplayName" /> for HiPro1 USB programmers in untranslated English (for use in
        ///     the
        ///     command line, animations etc)
        /// </summary>
        private const string HIPRO_USB_UNTRANSLATED_ENGLISH = "HiPro USB";

        /// <summary>
        ///     The <see cref="IProgrammerInformation.DisplayName" /> for HiPro2 USB programmers in untranslated English (for use
        ///     in
        ///     the command line, animations etc)
        /// </summary>
        private const string HIPRO_2_UNTRANSLATED_ENGLISH = "HiPro USB 2";

        /// <summary>
        ///     The programmer sub type for HiPro 2 programmers
        /// </summary>
        private const string HIPRO_2_PROGRAMMER_SUBTYPE = "HiPro2";

        #endregion
    }
}
