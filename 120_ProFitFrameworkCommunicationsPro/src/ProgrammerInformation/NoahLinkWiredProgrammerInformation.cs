using System;
using System.Globalization;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
    /// <summary>
    ///     Information about a <see cref="NoahLinkWiredProgrammer" />
    /// </summary>
    /// <seealso cref="IProgrammerInformation" />
    public class NoahLinkWiredProgrammerInformation : PhysicalProgrammerInformation
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NoahLinkWiredProgrammerInformation" /> class with a specific Link
        ///     programmer instance
        /// </summary>
        /// <param name="programmer">
        ///     The <see cref="NoahLinkWiredProgrammer" /></param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="programmer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="programmer" /> is not a Link programmer</exception>
        public NoahLinkWiredProgrammerInformation(IProgrammer programmer,
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
            : base(programmer, runtimeConfiguration)
        {
            // Display name and port are computed once here and frozen. Later changes to the
            // programmer's name or COM port are not reflected.
            var (displayName, port) = GetDisplayInfoFromProgrammer(Programmer);
            DisplayName = displayName;
            Port = port;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="NoahLinkWiredProgrammerInformation" /> class based upon a serialized
        ///     programmer (see <see cref="IProgrammerInformation.SerializedProgrammer" />)
        /// </summary>
        /// <param name="serializedProgrammer">A serialized Link programmer</param>
        /// <param name="runtimeConfiguration"></param>
        /// <exception cref="ArgumentNullException"><paramref name="serializedProgrammer" /> is <see langword="null" /></exception>
        /// <exception cref="ArgumentException"><paramref name="serializedProgrammer" /> is not a valid Link programmer format</exception>
        public NoahLinkWiredProgrammerInformation(string serializedProgrammer,
            IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
            : base(serializedProgrammer, new NoahLinkWiredProgrammerDetector(), runtimeConfiguration)
        {
            var (displayName, port) = GetDisplayInfoFromProgrammer(Programmer);
            DisplayName = displayName;
            Port = port;
        }

        #endregion

        #region Utility methods

        /// <summary>
        ///     Gets the display information from an programmer by converting to a <see cref="NoahLinkWiredProgrammer" />
        /// </summary>
        /// <param name="programmer">A programmer</param>
        /// <returns>A tuple with the display name and the port</returns>
        private static (string displayName, string port) GetDisplayInfoFromProgrammer(IProgrammer programmer)
        {
            if (programmer is NoahLinkWiredProgrammer noahLinkWiredProgrammer)
            {
                // A blank device name falls back to the translated generic name. The port is built
                // by inserting ComPort into the translated COM title format.
                return (string.IsNullOrEmpty(noahLinkWiredProgrammer.Name)
                        ? NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.NoahLinkWired)
                        : noahLinkWiredProgrammer.Name,
                    string.Format(CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PROGRAMMER_PORT_TITLE_COM),
                        noahLinkWiredProgrammer.ComPort));
            }

            // If the programmer is not the wired type, this falls back to the generic name and the
            // wireless port label instead of throwing.
            return (NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.NoahLinkWired),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PROGRAMMER_PORT_WIRELESS));
        }

        #endregion

        #region Properties

        /// <see cref="IProgrammerInformation.DisplayName" />
        public override string DisplayName { get; }

        /// <see cref="IProgrammerInformation.Port" />
        public override string Port { get; }

        /// <inheritdoc/>
        protected override (string? version, bool? isSupported) FirmwareInformation => new (null, true);

        #endregion
    }
}
