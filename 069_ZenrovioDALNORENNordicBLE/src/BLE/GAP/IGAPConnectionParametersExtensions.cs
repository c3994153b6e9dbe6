using System;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
	public static class IGAPConnectionParametersExtensions
	{
		public static void Validate( this IGAPConnectionParameters parameters )
		{
			if ( parameters == null )
				throw new ArgumentNullException( nameof( parameters ) );

			// Intervals are counted in raw units and must lie in 6..3200 with min not above max.
			if ( parameters.itvl_min < 6 || parameters.itvl_min > 3200 )
				throw new ArgumentOutOfRangeException(nameof(parameters.itvl_min));

			if (parameters.itvl_max < 6 || parameters.itvl_max > 3200)
				throw new ArgumentOutOfRangeException(nameof(parameters.itvl_max));

			if (parameters.itvl_min > parameters.itvl_max)
				throw new ArgumentOutOfRangeException(nameof(parameters.itvl_min));

			// Latency is capped at 500 and must leave room in the timeout; for example timeout
			// 100, itvl_max 8 gives 399/8-1 = 48.
			if ( parameters.latency < 0 || parameters.latency > System.Math.Min((parameters.supervision_timeout*4 - 1) / parameters.itvl_max - 1, 500) )
				throw new ArgumentOutOfRangeException(nameof(parameters.latency));

			// Timeout times ten must exceed both (1+latency)*itvl_max*2.5 and 100, and stay at or
			// below 32000; with latency 48 and itvl_max 8 that floor is 980.
			if ( parameters.supervision_timeout*10 <= System.Math.Max( ( 1 + parameters.latency )*parameters.itvl_max*5/2, 100 ) || parameters.supervision_timeout*10 > 32000 )
				throw new ArgumentOutOfRangeException( nameof(parameters.supervision_timeout) );
		}
	}
}
