using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation
{
	/// <summary>
	///     Provides information about a null programmer
	/// </summary>
	/// <remarks>
	/// This class is a singleton, so use <see cref="Instance" />
	/// </remarks>
	/// <seealso cref="IProgrammerInformation" />
	public class NullProgrammerInformation : IProgrammerInformation
	{
		/// <see cref="IProgrammerInformation.Port" />
		public string Port => string.Empty;

		/// <see cref="IProgrammerInformation.ProgrammerSubType" />
		public string ProgrammerSubType => string.Empty;

		/// <see cref="IProgrammerInformation.IsWireless" />
		public bool IsWireless => false;

		/// <see cref="IProgrammerInformation.Programmer" />
		public IProgrammer? Programmer => null;

		/// <see cref="IProgrammerInformation.SerializedProgrammer" />
		public string SerializedProgrammer => string.Empty;

		/// <see cref="IProgrammerInformation.ProgrammerType" />
		public ProgrammerType ProgrammerType => NullProgrammerType;

		/// <see cref="IProgrammerInformation.DisplayName" />
		public string DisplayName => "Null programmer";

		/// <see cref="IProgrammerInformation.InvariantName" />
		public string InvariantName => "Null programmer";

		/// <see cref="IProgrammerInformation.ToolTip" />
		/// <remarks>If this is null or empty the control will use <see cref="IProgrammerInformation.DisplayName" /> as the tool tip.</remarks>
		public string ToolTip => string.Empty;

		/// <summary>
		/// Singelton instance of NullProgrammerInformation 
		/// </summary>
		public static NullProgrammerInformation Instance => _instance ??= new();
		/// <summary>
		/// This field is public and can be changed, so code that assigns it also changes what
		/// Instance returns.
		/// </summary>
		public static NullProgrammerInformation? _instance;

		/// <inheritdoc />
		public override bool Equals(object? obj) => obj is NullProgrammerInformation;

		/// <inheritdoc />
		public override int GetHashCode() => SerializedProgrammer.GetHashCode();

		/// <see cref="IProgrammerInformation.OpenProgrammerAsync" />
		public Task<IProgrammerConnection> OpenProgrammerAsync(CancellationToken cancellationToken = default) => throw new System.NotSupportedException();

		/// <summary>
		/// The constructor is private, so Instance is the only way to get this object. The lazy
		/// creation is not synchronized, so early concurrent calls may each build their own object,
		/// and these still compare equal.
		/// </summary>
		private NullProgrammerInformation() {}

		/// <summary>
		///     Gets the null programmer type
		/// </summary>
		public static ProgrammerType NullProgrammerType = new ProgrammerType("NULL");

	}
}
