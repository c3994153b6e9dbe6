using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
    /// <summary>
    ///     Information about a <see cref="NoahlinkWireless2Programmer" />
    /// </summary>
    /// <seealso cref="IProgrammerInformation" />
    public class NoahlinkWireless2ProgrammerInformation : NoahlinkWirelessProgrammerInformationBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="NoahlinkWireless2ProgrammerInformation" /> class with a specific
        ///     Noahlink Wireless 2 programmer instance
        /// </summary>
        /// <param name="programmer">
        ///     The <see cref="NoahlinkWireless2Programmer" /></param>
        /// <param name="discovery"></param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="programmer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="programmer" /> is not a Noahlink Wireless 2 programmer</exception>
        public NoahlinkWireless2ProgrammerInformation(IProgrammer programmer,
            IProgrammerDiscovery? discovery,
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
            : base(programmer, discovery, runtimeConfiguration)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="NoahlinkWireless2ProgrammerInformation" /> class based upon a
        ///     serialized Noahlink Wireless 2 programmer (see <see cref="IProgrammerInformation.SerializedProgrammer" />)
        /// </summary>
        /// <param name="serializedProgrammer">A serialized Noahlink Wireless 2 programmer</param>
        /// <param name="discovery"></param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="serializedProgrammer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="serializedProgrammer" /> is not a valid Noahlink Wireless 2 programmer format</exception>
        public NoahlinkWireless2ProgrammerInformation(string serializedProgrammer,
            IProgrammerDiscovery? discovery,
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
            : base(serializedProgrammer, new NoahlinkWireless2ProgrammerDetector(), discovery, runtimeConfiguration)
        {
        }

        #region Properties

        /// <see cref="IProgrammerInformation.DisplayName" />
        public override string DisplayName => NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.NoahlinkWireless2);

        /// <see cref="IProgrammerInformation.InvariantName" />
        public override string InvariantName => "Noahlink Wireless 2";

        /// <see cref="IProgrammerInformation.Port" />
        public override string Port => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PROGRAMMER_PORT_WIRELESS);

        #endregion
    }
}
