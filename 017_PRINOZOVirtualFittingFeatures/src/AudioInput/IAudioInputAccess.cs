/*
 * Lets other features refresh the automatic telephone response event and GMR states, and read or
 * replace the mic and stream shaping vectors.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
	public interface IAudioInputAccess
	{
		void UpdateAutomaticTelephoneResponseEventState();

		void UpdateGiantMagnetoResistanceState(bool forceStateOff);

		IReadOnlyList<double> GetMicShapingVector();

		void SetMicShapingVector(IReadOnlyList<double> micShapingVector);

		IReadOnlyList<double> GetStreamShapingVector();

		void SetStreamShapingVector(IReadOnlyList<double> streamShapingVector);
	}
}
