/*
 * Exposes a static frequency-by-index-by-channel coefficient table as the factory IOutputMatrix
 * constant set, read one entry at a time or as a weighted sum over channels.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Constants.Implementation
{
	public class OutputMatrixBroadband : IOutputMatrix, IConstantSetProvider
	{
		#region -- Constants --

		private const byte FREQUENCY_INDEXES = 80;
		private const byte SPECTRUM_VALUES = 80;
		private const byte CHANNEL_NUMBER = 16;

		#endregion

		private static readonly double[,,] OutputMatrix;

		#region -- Implementation of IConstantSetProvider --

		public ConstantTargets ConstantTargets
		{
			get { return ConstantTargets.Factory; }
		}

		public Type ConstantSetInterface
		{
			get { return typeof(IOutputMatrix); }
		}

		#endregion

		#region -- Implementation of IOutputMatrix --

		/// <summary>
		/// Takes channel before index, but reads the table as [frequency, index, channel].
		/// </summary>
		public double this[int frequency, int channel, int index] => OutputMatrix[frequency, index, channel];
		public double DotProduct(int frequency, int index, double[] values)
		{
			double sum = 0;
			// Walks all 16 channels, so values needs at least 16 entries or the loop throws.
			for (int channel = 0; channel < CHANNEL_NUMBER; channel++)
			{
				sum += OutputMatrix[frequency, index, channel] * values[channel];
			}
			return sum;
		}

		#endregion
	}
}
