using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.Bluegiga;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
	/// <summary>
	///     Information about a <see cref="BluegigaBGAPIProgrammer" />
	/// </summary>
	/// <seealso cref="IProgrammerInformation" />
	public class BluegigaProgrammerInformation : PhysicalProgrammerInformation
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="BluegigaProgrammerInformation" /> class with a specific Bluegiga
		///     programmer instance
		/// </summary>
		/// <param name="programmer">
		///     The <see cref="BluegigaBGAPIProgrammer" /></param>
		/// <param name="runtimeConfiguration"></param>
		/// <exception cref="ArgumentNullException"><paramref name="programmer" /> is <see langword="null" /></exception>
		/// <exception cref="ArgumentException"><paramref name="programmer" /> is not a Bluegiga programmer</exception>
		public BluegigaProgrammerInformation(IProgrammer programmer,
			IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
			: base(programmer, runtimeConfiguration)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="BluegigaProgrammerInformation" /> class based upon a serialized
		///     Bluegiga
		///     programmer (see <see cref="IProgrammerInformation.SerializedProgrammer" />)
		/// </summary>
		/// <param name="serializedProgrammer">A serialized Bluegiga programmer</param>
		/// <param name="runtimeConfiguration"></param>
		/// <exception cref="ArgumentNullException"><paramref name="serializedProgrammer" /> is <see langword="null" /></exception>
		/// <exception cref="ArgumentException"><paramref name="serializedProgrammer" /> is not a valid Bluegiga programmer format</exception>
		public BluegigaProgrammerInformation(string serializedProgrammer,
			IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
			: base(serializedProgrammer, new BluegigaProgrammerDetector(), runtimeConfiguration)
		{
		}

		/// <see cref="IProgrammerInformation.DisplayName" />
		public override string DisplayName => NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.BleProgrammerName);

		/// <see cref="IProgrammerInformation.InvariantName" />
		public override string InvariantName => "BLEProgrammer";

		/// <see cref="IProgrammerInformation.ToolTip" />
		/// <remarks>If this is null or empty the control will use <see cref="DisplayName" /> as the tool tip.</remarks>
		public override string ToolTip => DisplayName;

		/// <see cref="IProgrammerInformation.Port" />
		public override string Port => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PROGRAMMER_PORT_WIRELESS);

		/// <inheritdoc />
		public override bool IsDiscontinued => true;
	}
}
