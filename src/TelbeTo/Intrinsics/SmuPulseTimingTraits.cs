using System;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics
{
	/// <summary>
	/// Pulse timing limits of the SMUs.
	/// </summary>
	public static class SmuPulseTimingTraits
	{
		/// <summary>Limits that hold for every SMU model.</summary>
		public static class VirtualSmu
		{
			/// <summary>
			/// Pulse width in seconds: from MinValue to MaxValue, and shorter the more power the pulse
			/// puts out: up to 2 W no limit, up to 10 W 1 ms, up to 20 W 0.5 ms, above 0.1 ms.
			/// </summary>
			public static class Duration
			{
				public const double MinValue = 50e-6;
				public const double MaxValue = 2.0;

				/// <summary>Widest pulse of a current source with that voltage compliance.</summary>
				public static double GetMaxDurationForCurr(double current, double voltage)
				{
					return ForPower(Math.Abs(current) * Math.Abs(voltage));
				}

				/// <summary>Widest pulse of a voltage source with that current compliance.</summary>
				public static double GetMaxDurationForVolt(double voltage, double current)
				{
					return ForPower(Math.Abs(voltage) * Math.Abs(current));
				}

				private static double ForPower(double watts)
				{
					if (watts <= 2.0) return MaxValue;
					if (watts <= 10.0) return 1e-3;
					if (watts <= 20.0) return 5e-4;
					return 1e-4;
				}
			}
		}
	}
}
