using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics
{
	/// <summary>
	/// Checks that the pulsed SMUs of a multi-channel measurement are measured at their peaks: every
	/// pulse must still be on when the last of them has come on, since all are measured together.
	/// </summary>
	public static class SmuPulsePeakTimingInspector
	{
		/// <summary>Throws SetupException for a pulsed SMU that the context lacks, or for pulses that are never on together.</summary>
		public static void Inspect(ISetupContext context, MultiChannelIvPulseSetup pulse)
		{
			double lastRise = double.NegativeInfinity;
			double firstFall = double.PositiveInfinity;
			string riser = null;
			string faller = null;
			foreach (SmuIvPulseChannelSetup channel in pulse.Sequence)
			{
				if (!(context.Configuration.Map[channel.Unit] is Smu)) throw new SetupException(channel.Unit + " is not configured");
				double rise = channel.Pulse.Delay.Value;
				double fall = rise + channel.Pulse.Duration.Value;
				if (rise > lastRise)
				{
					lastRise = rise;
					riser = channel.Unit.Name;
				}
				if (fall < firstFall)
				{
					firstFall = fall;
					faller = channel.Unit.Name;
				}
			}
			if (riser != null && lastRise >= firstFall)
			{
				throw new SetupException("The pulse of " + faller + " ends at " + firstFall + " s, before the pulse of " + riser + " begins at " + lastRise + " s");
			}
		}
	}
}
