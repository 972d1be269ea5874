using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.ObjectModels
{
	/// <summary>
	/// The pulse of one SMU: its width (Duration) and its delay from the start of the period, in s.
	/// Effective names the kind of pulse the SMU puts out: V a voltage pulse, I a current pulse.
	/// </summary>
	public class SmuIvPulseChannelSetup : Setup
	{
		/// <summary>
		/// The source mode of the pulse, named after the current source: Compound (switched on) is I,
		/// Disabled is V.
		/// </summary>
		public enum SetupSwitch { V, I, Disabled = V, Compound = I }

		public SmuIvPulseChannelSetup(ISetupContext context, SmuDescriptor unit) : base(context)
		{
			this.unit = unit;
			effective = SetupSwitch.V;
			pulse = new PulseTiming();
		}

		public SmuDescriptor Unit
		{
			get { return unit; }
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		public PulseTiming Pulse
		{
			get { return pulse; }
		}

		public object Clone()
		{
			SmuIvPulseChannelSetup copy = (SmuIvPulseChannelSetup)MemberwiseClone();
			copy.unit = new SmuDescriptor(unit.Name);
			copy.pulse = new PulseTiming();
			copy.pulse.Duration.Value = pulse.Duration.Value;
			copy.pulse.Delay.Value = pulse.Delay.Value;
			return copy;
		}

		/// <summary>Writes the width and the delay to the SMU.</summary>
		public override void SetUp()
		{
			Channel channel = Channel;
			WriteTo(channel, ":SOUR:PULS:WIDT", ScpiCommand.Format(pulse.Duration.Value));
			WriteTo(channel, ":SOUR:PULS:DEL", ScpiCommand.Format(pulse.Delay.Value));
		}

		/// <summary>By default a 1 ms pulse without delay.</summary>
		public class PulseTiming
		{
			public PulseTiming()
			{
				duration = new QualifiedDouble(1e-3);
				delay = new QualifiedDouble(0.0);
			}

			public QualifiedDouble Duration
			{
				get { return duration; }
			}

			public QualifiedDouble Delay
			{
				get { return delay; }
			}

			private QualifiedDouble duration;
			private QualifiedDouble delay;
		}

		/// <summary>The unit's channel; SetupException when the context has no such SMU.</summary>
		private Channel Channel
		{
			get
			{
				Smu smu = MapInCtxt(unit);
				if (smu == null) throw new SetupException(unit + " is not configured");
				return smu.Channel;
			}
		}

		private SmuDescriptor unit;
		private SetupSwitch effective;
		private PulseTiming pulse;
	}
}
