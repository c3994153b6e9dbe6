using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	/// <summary>
	/// The gain limits the target match applies (the data access bundle's discovery makes it). No gain limit table
	/// is part of this source or the product database it reads, so it holds no entry: no configuration has gain
	/// limits or CROS gain limits, and the target match applies none.
	/// </summary>
	public class GainLimitProvider : IGainLimitProvider
	{
		public bool TryGetGainLimits(IHearingAidConfiguration hearingAidConfiguration, int channelCount, bool isAcousticPlumbingOpen, bool includeTubing,
			bool isFrequencyTranslationTurnedOn, out IReadOnlyDictionary<int, double> gainLimits)
		{
			gainLimits = null;
			return false;
		}

		public bool TryGetCrosGainLimits(IHearingAidConfiguration hearingAidConfiguration, AudiogramSpectrum airConductionThresholds, bool isAcousticPlumbingOpen,
			out IReadOnlyDictionary<int, double> crosGainLimits)
		{
			crosGainLimits = null;
			return false;
		}
	}
}
