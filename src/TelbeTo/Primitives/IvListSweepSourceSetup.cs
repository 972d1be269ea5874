using System.Collections;
using Agilent.B1500.DataModels;
using Agilent.B1500.Details;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The sources of an I/V list sweep: the primary list SMUs (by default SMU1, a voltage list from
	/// 0 to 1 V in steps of 0.1 V) and the secondary steps (by default disabled).
	/// </summary>
	public class IvListSweepSourceSetup : Setup, IIvListSweepSourceSetup
	{
		public IvListSweepSourceSetup(ISetupContext context) : base(context)
		{
			Defaults();
		}

		public PrimaryIvListSweepSetup Primary
		{
			get { return primary; }
		}

		public SecondaryIvListSweepSetup Secondary
		{
			get { return secondary; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			Defaults();
		}

		public object Clone()
		{
			IvListSweepSourceSetup copy = (IvListSweepSourceSetup)MemberwiseClone();
			copy.primary = (PrimaryIvListSweepSetup)primary.Clone();
			copy.secondary = (SecondaryIvListSweepSetup)secondary.Clone();
			copy.reader = null;
			return copy;
		}

		/// <summary>
		/// Throws SetupException without a list SMU, for lists of different lengths or without
		/// values, and for an SMU that is not configured or sources twice.
		/// </summary>
		public void Inspect()
		{
			int count = primary.Count;
			if (count < 1) throw new SetupException("The list sweep has no source");
			foreach (SmuIvListSweepSetup sweep in primary.Sequence)
			{
				if (sweep.Used && sweep.Sweep.Sources.Depth != count) throw new SetupException(sweep.Unit + " lists " + sweep.Sweep.Sources.Depth + " values, not " + count);
			}
			if (secondary.Used && secondary.Sweep.Count < 1) throw new SetupException(secondary.Unit + " has no list values");
			ChannelCollection channels = new ChannelCollection();
			foreach (SmuIvSourceSetup source in Sources)
			{
				if (!source.Used) continue;
				if (channels.Contains(source.Channel)) throw new SetupException(source.Unit + " sources twice");
				channels.Add(source.Channel);
			}
		}

		public void CollectData(DatumDescriptorSet data)
		{
			foreach (SmuIvSourceSetup source in Sources) source.CollectData(data);
		}

		public void ConfineSourceRange()
		{
			foreach (SmuIvSourceSetup source in Sources) source.ConfineSourceRange();
		}

		/// <summary>Points per run for the list SMUs in use.</summary>
		public void ApplyTriggerCount(int count)
		{
			foreach (SmuIvListSweepSetup sweep in primary.Sequence)
			{
				if (sweep.Used) sweep.ApplyTriggerCount(count);
			}
		}

		public IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			reader = new ChannelDataReader(Context, selection, true);
			foreach (SmuIvSourceSetup source in Sources) source.SelectData(reader);
			return reader;
		}

		public override void SetUp()
		{
			primary.SetUp();
			secondary.SetUp();
			if (reader != null) reader.ClearDataEnded();
		}

		/// <summary>The list SMUs, then the secondary.</summary>
		private ArrayList Sources
		{
			get
			{
				ArrayList sources = new ArrayList(primary.Sequence.Count + 1);
				foreach (SmuIvListSweepSetup sweep in primary.Sequence) sources.Add(sweep);
				sources.Add(secondary);
				return sources;
			}
		}

		private void Defaults()
		{
			primary = new PrimaryIvListSweepSetup(Context);
			SmuIvListSweepSetup smu1 = new SmuIvListSweepSetup(Context, new SmuDescriptor("SMU1"));
			smu1.Sweep.Sources.Depth = 11;
			for (int j = 0; j < 11; j++) smu1.Sweep.Sources[0][j] = j / 10.0;
			primary.Sequence.Add(smu1);
			secondary = new SecondaryIvListSweepSetup(Context, new SmuDescriptor("SMU2"));
		}

		private PrimaryIvListSweepSetup primary;
		private SecondaryIvListSweepSetup secondary;
		private ChannelDataReader reader;
	}
}
