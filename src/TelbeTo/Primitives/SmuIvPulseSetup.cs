/*
 * Holds one pulse timing for the pulsed SMU outputs and sends it to the units. SetUp writes the
 * width and delay to the channel of each configured SMU; the period is kept and copied but never
 * written in this file. Preset and Clone each build a fresh PulseTiming, so a preset or copied
 * setup shares no QualifiedDouble with another.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The pulse of the pulsed SMU outputs: period, width (Duration) and delay, in s.
	/// </summary>
	public class SmuIvPulseSetup : Setup, ISmuIvPulseSetup
	{
		public SmuIvPulseSetup(ISetupContext context) : base(context)
		{
			pulse = new PulseTiming();
		}

		public PulseTiming Pulse
		{
			get { return pulse; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			pulse = new PulseTiming();
		}

		public object Clone()
		{
			SmuIvPulseSetup copy = (SmuIvPulseSetup)MemberwiseClone();
			// MemberwiseClone alone would leave the copy and this setup sharing one PulseTiming,
			// so setting a value on either would change both; the new timing takes over the three
			// values instead.
			copy.pulse = new PulseTiming();
			copy.pulse.Period.Value = pulse.Period.Value;
			copy.pulse.Duration.Value = pulse.Duration.Value;
			copy.pulse.Delay.Value = pulse.Delay.Value;
			return copy;
		}

		/// <summary>Writes the width and delay to every configured SMU.</summary>
		public override void SetUp()
		{
			foreach (ChannelUnit unit in Context.Configuration.GetChannelUnits())
			{
				// Units that are not SMUs get no pulse commands.
				if (!(unit is Smu)) continue;
				WriteTo(unit.Channel, ":SOUR:PULS:WIDT", ScpiCommand.Format(pulse.Duration.Value));
				WriteTo(unit.Channel, ":SOUR:PULS:DEL", ScpiCommand.Format(pulse.Delay.Value));
			}
		}

		/// <summary>By default a 1 ms pulse every 10 ms, without delay.</summary>
		public class PulseTiming
		{
			public PulseTiming()
			{
				period = new QualifiedDouble(10e-3);
				duration = new QualifiedDouble(1e-3);
				delay = new QualifiedDouble(0.0);
			}

			public QualifiedDouble Period
			{
				get { return period; }
			}

			public QualifiedDouble Duration
			{
				get { return duration; }
			}

			public QualifiedDouble Delay
			{
				get { return delay; }
			}

			private QualifiedDouble period;
			private QualifiedDouble duration;
			private QualifiedDouble delay;
		}

		private PulseTiming pulse;
	}
}
