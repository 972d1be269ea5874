using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.ObjectModels
{
	/// <summary>
	/// The pulses of a multi-channel measurement: one Period (s, by default 10 ms) for all of
	/// them, and in Sequence the width and delay of each pulsed SMU (empty by default).
	/// </summary>
	public class MultiChannelIvPulseSetup : Setup, IMultiChannelIvPulseSetup
	{
		public MultiChannelIvPulseSetup(ISetupContext context) : base(context)
		{
			Defaults();
		}

		public QualifiedDouble Period
		{
			get { return period; }
		}

		public SmuIvPulseChannelSetupSequence Sequence
		{
			get { return sequence; }
		}

		/// <summary>Back to the default period and no pulsed SMU.</summary>
		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			Defaults();
		}

		public object Clone()
		{
			MultiChannelIvPulseSetup copy = (MultiChannelIvPulseSetup)MemberwiseClone();
			copy.period = new QualifiedDouble(period.Value);
			copy.sequence = sequence.Clone();
			return copy;
		}

		/// <summary>Writes each pulsed SMU's width and delay; the period goes with the point timing.</summary>
		public override void SetUp()
		{
			foreach (SmuIvPulseChannelSetup pulse in sequence) pulse.SetUp();
		}

		private void Defaults()
		{
			period = new QualifiedDouble(10e-3);
			sequence = new SmuIvPulseChannelSetupSequence();
		}

		private QualifiedDouble period;
		private SmuIvPulseChannelSetupSequence sequence;
	}
}
