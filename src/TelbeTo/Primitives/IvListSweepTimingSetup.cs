using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The time between the points of a list sweep: Step seconds, or the period of the associated
	/// pulse when Pulsed.
	/// </summary>
	public class IvListSweepTimingSetup : Setup, IIvListSweepTimingSetup
	{
		/// <summary>The shortest time between points, in s.</summary>
		public const double MinStep = 1e-4;

		public IvListSweepTimingSetup(ISetupContext context) : base(context)
		{
			step = new QualifiedDouble(1e-3);
		}

		public QualifiedDouble Step
		{
			get { return step; }
		}

		public bool Pulsed
		{
			get { return pulsed; }
			set { pulsed = value; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			step = new QualifiedDouble(1e-3);
			pulsed = false;
			pulse = null;
		}

		/// <summary>A copy with its own step and without the pulse, which each measurement associates anew.</summary>
		public object Clone()
		{
			IvListSweepTimingSetup copy = (IvListSweepTimingSetup)MemberwiseClone();
			copy.step = new QualifiedDouble(step.Value);
			copy.pulse = null;
			return copy;
		}

		/// <summary>The pulse whose period times the points when Pulsed.</summary>
		public void Associate(MultiChannelIvPulseSetup pulse)
		{
			if (pulse == null) throw new System.ArgumentNullException("pulse");
			this.pulse = pulse;
		}

		/// <summary>Throws SetupException for a step shorter than MinStep.</summary>
		public void Inspect()
		{
			if (!(step.Value >= MinStep)) throw new SetupException("Sweep step " + step.Value + " s is shorter than " + MinStep + " s");
		}

		/// <summary>Checks the point period (the pulse period when Pulsed) before any channel is armed.</summary>
		public override void SetUp()
		{
			if (!pulsed)
			{
				Inspect();
				return;
			}
			if (pulse == null) throw new SetupException("A pulsed list sweep has no pulse associated");
			if (!(pulse.Period.Value >= MinStep)) throw new SetupException("Pulse period " + pulse.Period.Value + " s is shorter than " + MinStep + " s");
		}

		/// <summary>Arms the bias and monitored channels internally with the point period.</summary>
		public void ApplyTo(MultiChannelBiasSetup bias, IvListSweepMonitorSetup monitor, MultiChannelIvPulseSetup pulse, AdcSetup adc)
		{
			ChannelCollection channels = bias.CollectChannels();
			foreach (Channel channel in monitor.Sequence.GetMonitoredChannels()) channels.Add(channel);
			InternalTrigger.Arm(Context, channels, pulsed ? pulse.Period.Value : step.Value);
		}

		private QualifiedDouble step;
		private bool pulsed;
		private MultiChannelIvPulseSetup pulse;
	}
}
