/*
 * Maps each splitting frequency to a list of doubles and gives a filter gains index.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
	public interface IFrequencySplitterData
	{
		IReadOnlyDictionary<SplittingFrequency, IReadOnlyList<double>> TranslationDictionary { get; }

		int FilterGainsIndex { get; }
	}
}
