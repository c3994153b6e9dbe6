using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.DataLog
{
	/// <summary>
	/// Definition of the parameters used in the Experts Data Log feature.
	/// </summary>
	public interface IDataLogFeature : IFeature
	{
		IAdjustment<bool> IsDataLoggingEnabled { get; }

		/// <summary>
		/// Whether acoustic percentages from the log are shown to the user.
		/// </summary>
		bool DisplayAcousticPercentagesToUser { get; }
	}
}
