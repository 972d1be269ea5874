using Agilent.B1500.DataModels;
using Agilent.B1500.Details;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The SMUs that step through their lists, one value per point (Sequence), and what becomes of
	/// their outputs after the sweep.
	/// </summary>
	public class PrimaryIvListSweepSetup : Setup
	{
		public PrimaryIvListSweepSetup(ISetupContext context) : base(context)
		{
			sequence = new SmuIvListSweepSetupSequence();
			postOutput = PostSweepOutput.StartValue;
		}

		public SmuIvListSweepSetupSequence Sequence
		{
			get { return sequence; }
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

		/// <summary>Points per sweep: the longest list of the SMUs in use.</summary>
		public int Count
		{
			get
			{
				int count = 0;
				foreach (SmuIvListSweepSetup sweep in sequence)
				{
					if (sweep.Used && sweep.Sweep.Sources.Depth > count) count = sweep.Sweep.Sources.Depth;
				}
				return count;
			}
		}

		/// <summary>True when an SMU in use puts out pulses.</summary>
		public bool InPulseSourced
		{
			get
			{
				foreach (SmuIvListSweepSetup sweep in sequence)
				{
					if (sweep.Used && sweep.Sweep.PulseSourced) return true;
				}
				return false;
			}
		}

		/// <summary>The columns of the SMUs in use.</summary>
		public void CollectFirstSweepData(DatumDescriptorSet data)
		{
			foreach (SmuIvListSweepSetup sweep in sequence) sweep.CollectData(data);
		}

		public object Clone()
		{
			PrimaryIvListSweepSetup copy = (PrimaryIvListSweepSetup)MemberwiseClone();
			copy.sequence = sequence.Clone();
			return copy;
		}

		/// <summary>Sets the SMUs up at their first values; SetupException when none is in use.</summary>
		public override void SetUp()
		{
			if (Count < 1) throw new SetupException("The list sweep has no source");
			foreach (SmuIvListSweepSetup sweep in sequence) sweep.SetUp();
		}

		private SmuIvListSweepSetupSequence sequence;
		private bool biasRetentive;
		private PostSweepOutput postOutput;
	}
}
