using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The SMU that sweeps from Start to Stop in Points steps, one point per trigger; optionally with
	/// a synchronous SMU sweeping alongside.
	/// </summary>
	public class PrimaryIvSweepSetup : SmuIvSourceSetup
	{
		public enum SetupSwitch { Disabled, V, I }

		public PrimaryIvSweepSetup(ISetupContext context, SmuDescriptor unit) : base(context, unit)
		{
			effective = SetupSwitch.V;
			postOutput = PostSweepOutput.StartValue;
			sweep = new SweepValues(this);
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		/// <summary>True: the outputs stay on after the measurement.</summary>
		public bool BiasRetentive
		{
			get { return biasRetentive; }
			set { biasRetentive = value; }
		}

		public PostSweepOutput PostOutput
		{
			get { return postOutput; }
			set { postOutput = value; }
		}

		public SweepValues Sweep
		{
			get { return sweep; }
		}

		/// <summary>Triggers per sweep: one per point.</summary>
		public int TriggerCount
		{
			get { return sweep.Points; }
		}

		/// <summary>Sets the sweep up; the sources then stand at their start values.</summary>
		public override void SetUp()
		{
			if (Used) WriteSweep(sweep.Start.Value, sweep.Stop.Value, sweep.Points, sweep.PrimaryPulsed);
			sweep.Synchronous.SetUp();
		}

		public override void ConfineSourceRange()
		{
			Confine(sweep.Start, Volt);
			Confine(sweep.Stop, Volt);
			Confine(sweep.Compliance, !Volt);
			sweep.Synchronous.ConfineSourceRange();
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
			sweep = sweep.Copy(this);
		}

		/// <summary>The sweep values (V or A) and whether the primary and synchronous outputs are pulsed.</summary>
		public class SweepValues
		{
			internal SweepValues(PrimaryIvSweepSetup owner)
			{
				this.owner = owner;
				start = new QualifiedDouble(0.0);
				stop = new QualifiedDouble(1.0);
				compliance = new QualifiedDouble(0.1);
				points = 11;
				synchronous = new SynchronousIvSweepSetup(owner);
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

			public int Points
			{
				get { return points; }
				set { points = value; }
			}

			public bool PrimaryPulsed
			{
				get { return primaryPulsed; }
				set { primaryPulsed = value; }
			}

			public SynchronousIvSweepSetup Synchronous
			{
				get { return synchronous; }
			}

			public bool SynchronousPulsed
			{
				get { return synchronousPulsed; }
				set { synchronousPulsed = value; }
			}

			/// <summary>The columns of the primary and the synchronous SMU.</summary>
			public void CollectData(DatumDescriptorSet data)
			{
				owner.CollectData(data);
				synchronous.CollectData(data);
			}

			internal SweepValues Copy(PrimaryIvSweepSetup owner)
			{
				SweepValues copy = (SweepValues)MemberwiseClone();
				copy.owner = owner;
				copy.start = new QualifiedDouble(start.Value);
				copy.stop = new QualifiedDouble(stop.Value);
				copy.compliance = new QualifiedDouble(compliance.Value);
				copy.synchronous = (SynchronousIvSweepSetup)synchronous.Clone();
				copy.synchronous.Primary = owner;
				return copy;
			}

			private PrimaryIvSweepSetup owner;
			private QualifiedDouble start;
			private QualifiedDouble stop;
			private QualifiedDouble compliance;
			private int points;
			private bool primaryPulsed;
			private SynchronousIvSweepSetup synchronous;
			private bool synchronousPulsed;
		}

		private SetupSwitch effective;
		private bool biasRetentive;
		private PostSweepOutput postOutput;
		private SweepValues sweep;
	}
}
