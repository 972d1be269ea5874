using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The time between the points of a sweep: Step seconds, or the pulse period when pulsed.
	/// </summary>
	public class IvSweepTimingSetup : Setup, IIvSweepTimingSetup
	{
		/// <summary>The shortest time between points, in s.</summary>
		public const double MinStep = 1e-4;

		public IvSweepTimingSetup(ISetupContext context) : base(context)
		{
			step = new QualifiedDouble(1e-3);
		}

		public QualifiedDouble Step
		{
			get { return step; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			step = new QualifiedDouble(1e-3);
		}

		public object Clone()
		{
			IvSweepTimingSetup copy = (IvSweepTimingSetup)MemberwiseClone();
			copy.step = new QualifiedDouble(step.Value);
			return copy;
		}

		/// <summary>Checks the step before any channel is armed.</summary>
		public override void SetUp()
		{
			if (!(step.Value >= MinStep)) throw new SetupException("Sweep step " + step.Value + " s is shorter than " + MinStep + " s");
		}

		/// <summary>Arms the bias and monitored channels internally with the point period of the monitor's mode.</summary>
		public void ApplyTo(MultiChannelBiasSetup bias, IvSweepMonitorSetup monitor, SmuIvPulseSetup pulse, AdcSetup adc)
		{
			ChannelCollection channels = bias.CollectChannels();
			foreach (Channel channel in monitor.Sequence.GetMonitoredChannels()) channels.Add(channel);
			double period = monitor.Mode == IvSweepMonitorSetup.Modes.Monitor ? step.Value : pulse.Pulse.Period.Value;
			InternalTrigger.Arm(Context, channels, period);
		}

		/// <summary>Arms the bias and monitored channels of a multi-channel sweep: the step apart in Sampling, the pulse period in ADC.</summary>
		public void ApplyTo(MultiChannelBiasSetup bias, MultiChannelIvSweepMonitorSetup monitor, MultiChannelIvPulseSetup pulse, AdcSetup adc)
		{
			ChannelCollection channels = bias.CollectChannels();
			foreach (Channel channel in monitor.Sequence.GetMonitoredChannels()) channels.Add(channel);
			double period = monitor.Mode == MultiChannelIvSweepMonitorSetup.Modes.Sampling ? step.Value : pulse.Period.Value;
			InternalTrigger.Arm(Context, channels, period);
		}

		private QualifiedDouble step;
	}
}
