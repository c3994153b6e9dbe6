/*
 * Gets and sets the stream and microphone shaping vectors as read-only lists of doubles, with one
 * getter and one setter per vector.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
	public interface IStreamingInputShapingVectorCalculator
	{
		IReadOnlyList<double> GetStreamShapingVector();

		IReadOnlyList<double> GetMicShapingVector();

		void SetStreamShapingVector(IReadOnlyList<double> streamShapingVector);

		void SetMicShapingVector(IReadOnlyList<double> micShapingVector);
	}
}
