/*
 * Immutable outcome of a ping: its result type and an optional average roundtrip time, with a rule
 * tying the two together.
 */
using System;

namespace ELDERIA
{
	public class PingResult
	{
		private readonly long? _averageRoundtripTime;
		private readonly PingResultType _pingResultType;

		public PingResult(PingResultType pingResultType, long? averageRoundtripTime)
		{
			// Success with a null time throws ArgumentException. Any other result type accepts
			// either a value or null.
			if (pingResultType == PingResultType.Success && !averageRoundtripTime.HasValue)
			{
				throw new ArgumentException("If ping test is successful then average roundtrip time value should be provided.");
			}

			this._pingResultType = pingResultType;
			this._averageRoundtripTime = averageRoundtripTime;
		}

		public long? AverageRoundtripTime
		{
			get
			{
				return this._averageRoundtripTime;
			}
		}

		public PingResultType PingResultType
		{
			get
			{
				return this._pingResultType;
			}
		}
	}
}
