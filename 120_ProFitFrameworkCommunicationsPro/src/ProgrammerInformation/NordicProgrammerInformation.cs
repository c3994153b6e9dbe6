using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE.Nordic;
using ProFit.Framework.Communications.Interfaces;
using ProFitStringEnums;
using static ProFit.Framework.Components.UITranslator;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
	/// <summary>
	///     Information about a <see cref="NordicProgrammer" />
	/// </summary>
	/// <seealso cref="IProgrammerInformation" />
	public class NordicProgrammerInformation : PhysicalProgrammerInformation
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="NordicProgrammerInformation" /> class with a specific Nordic
		///     programmer instance
		/// </summary>
		/// <param name="programmer">
		///     The <see cref="NordicProgrammer" /></param>
		/// <param name="runtimeConfiguration"></param>
		/// <exception cref="ArgumentNullException"><paramref name="programmer" /> is <see langword="null" /></exception>
		/// <exception cref="ArgumentException"><paramref name="programmer" /> is not a Nordic programmer</exception>
		public NordicProgrammerInformation(IProgrammer programmer,
			IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
			: base(programmer, runtimeConfiguration)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="NordicProgrammerInformation" /> class based upon a serialized
		///     Nordic
		///     programmer (see <see cref="IProgrammerInformation.SerializedProgrammer" />)
		/// </summary>
		/// <param name="serializedProgrammer">A serialized Nordic programmer</param>
		/// <param name="runtimeConfiguration"></param>
		/// <exception cref="ArgumentNullException"><paramref name="serializedProgrammer" /> is <see langword="null" /></exception>
		/// <exception cref="ArgumentException"><paramref name="serializedProgrammer" /> is not a valid Nordic programmer format</exception>
		public NordicProgrammerInformation(string serializedProgrammer,
			IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
			: base(serializedProgrammer, new NordicProgrammerDetector(), runtimeConfiguration)
		{
		}

		/// <see cref="IProgrammerInformation.DisplayName" />
		public override string DisplayName => "Nordic";

		/// <see cref="IProgrammerInformation.Port" />
		public override string Port => GetString(ProFitStringKeys.PROGRAMMER_PORT_WIRELESS);
	}
}
