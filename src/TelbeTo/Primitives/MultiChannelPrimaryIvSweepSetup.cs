using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The primary sweep of a multi-channel sweep: every range of Sequence sweeps at once, in
	/// SampleCount points (by default SMU1 from 0 to 1 V in 11 points).
	/// </summary>
	public class MultiChannelPrimaryIvSweepSetup : Setup
	{
		public MultiChannelPrimaryIvSweepSetup(ISetupContext context) : base(context)
		{
			sampleCount = 11;
			postOutput = PostSweepOutput.StartValue;
			sequence = new SmuIvSweepRangeSetupSequence(this);
			sequence.Add(new SmuIvSweepRangeSetup(context, new SmuDescriptor("SMU1")));
		}

		public SmuIvSweepRangeSetupSequence Sequence
		{
			get { return sequence; }
		}

		/// <summary>Points per sweep, one per trigger.</summary>
		public int SampleCount
		{
			get { return sampleCount; }
			set { sampleCount = value; }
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

		public object Clone()
		{
			MultiChannelPrimaryIvSweepSetup copy = (MultiChannelPrimaryIvSweepSetup)MemberwiseClone();
			copy.sequence = sequence.Clone(copy);
			return copy;
		}

		/// <summary>The columns of the ranges in use.</summary>
		public void CollectFirstSweepData(DatumDescriptorSet data)
		{
			foreach (SmuIvSweepRangeSetup range in sequence) range.CollectData(data);
		}

		/// <summary>Sets every range up; SetupException when there is nothing to sweep.</summary>
		public override void SetUp()
		{
			if (!Sweeping) throw new SetupException("The primary sweep has no range in use or no points");
			foreach (SmuIvSweepRangeSetup range in sequence) range.SetUp();
		}

		/// <summary>True when a range is in use and there are points to sweep.</summary>
		internal bool Sweeping
		{
			get
			{
				if (sampleCount < 1) return false;
				foreach (SmuIvSweepRangeSetup range in sequence)
				{
					if (range.Used) return true;
				}
				return false;
			}
		}

		private int sampleCount;
		private bool biasRetentive;
		private PostSweepOutput postOutput;
		private SmuIvSweepRangeSetupSequence sequence;
	}
}
