using System;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// One SMU of a multi-channel sweep: it sweeps from Start to Stop in the primary sweep's
	/// SampleCount points, together with the other ranges of the primary sweep.
	/// </summary>
	public class SmuIvSweepRangeSetup : SmuIvSourceSetup
	{
		/// <summary>The source mode; Enabled means the current source.</summary>
		public enum SetupSwitch { Disabled, V, I, Enabled = I }

		public SmuIvSweepRangeSetup(ISetupContext context, SmuDescriptor unit) : base(context, unit)
		{
			effective = SetupSwitch.V;
			sweep = new SweepValues();
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		public SweepValues Sweep
		{
			get { return sweep; }
		}

		/// <summary>Sets the sweep up; the source then stands at its start value.</summary>
		public override void SetUp()
		{
			if (!Used) return;
			if (primary == null) throw new InvalidOperationException(Unit + " belongs to no primary sweep");
			WriteSweep(sweep.Start.Value, sweep.Stop.Value, primary.SampleCount, sweep.MultiChannelPulsed);
		}

		public override void ConfineSourceRange()
		{
			Confine(sweep.Start, Volt);
			Confine(sweep.Stop, Volt);
			Confine(sweep.Compliance, !Volt);
		}

		/// <summary>The primary sweep whose sequence holds this range.</summary>
		internal MultiChannelPrimaryIvSweepSetup Primary
		{
			set { primary = value; }
		}

		protected override int Switch
		{
			get { return (int)effective; }
		}

		protected override QualifiedDouble Limit
		{
			get { return sweep.Compliance; }
		}

		protected override void Detach()
		{
			sweep = sweep.Copy();
			primary = null;
		}

		/// <summary>The sweep values (V or A), the compliance, and whether the multi-channel pulse pulses the output.</summary>
		public class SweepValues
		{
			public SweepValues()
			{
				start = new QualifiedDouble(0.0);
				stop = new QualifiedDouble(1.0);
				compliance = new QualifiedDouble(0.1);
			}

			public QualifiedDouble Start
			{
				get { return start; }
			}

			public QualifiedDouble Stop
			{
				get { return stop; }
			}

			public QualifiedDouble Compliance
			{
				get { return compliance; }
			}

			public bool MultiChannelPulsed
			{
				get { return multiChannelPulsed; }
				set { multiChannelPulsed = value; }
			}

			internal SweepValues Copy()
			{
				SweepValues copy = (SweepValues)MemberwiseClone();
				copy.start = new QualifiedDouble(start.Value);
				copy.stop = new QualifiedDouble(stop.Value);
				copy.compliance = new QualifiedDouble(compliance.Value);
				return copy;
			}

			private QualifiedDouble start;
			private QualifiedDouble stop;
			private QualifiedDouble compliance;
			private bool multiChannelPulsed;
		}

		private SetupSwitch effective;
		private SweepValues sweep;
		private MultiChannelPrimaryIvSweepSetup primary;
	}
}
