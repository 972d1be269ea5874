using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The SMUs held at a bias during a measurement (Sequence; empty by default).
	/// </summary>
	public class MultiChannelBiasSetup : Setup, IMultiChannelBiasSetup
	{
		public MultiChannelBiasSetup(ISetupContext context) : base(context)
		{
			sequence = new BiasSetupSequence();
		}

		public BiasSetupSequence Sequence
		{
			get { return sequence; }
		}

		/// <summary>Back to no bias.</summary>
		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			sequence = new BiasSetupSequence();
		}

		public object Clone()
		{
			MultiChannelBiasSetup copy = (MultiChannelBiasSetup)MemberwiseClone();
			copy.sequence = sequence.Clone();
			copy.reader = null;
			return copy;
		}

		/// <summary>Throws SetupException for an SMU that is not configured or is biased twice.</summary>
		public void Inspect()
		{
			ChannelCollection channels = new ChannelCollection();
			foreach (SmuIvBiasSetup bias in sequence)
			{
				if (!bias.Used) continue;
				if (channels.Contains(bias.Channel)) throw new SetupException(bias.Unit + " is biased twice");
				channels.Add(bias.Channel);
			}
		}

		public void CollectData(DatumDescriptorSet data)
		{
			foreach (SmuIvBiasSetup bias in sequence) bias.CollectData(data);
		}

		public void CollectCurrentCompliance(CurrentComplianceTable table)
		{
			foreach (SmuIvBiasSetup bias in sequence) bias.CollectCurrentCompliance(table);
		}

		public void ConfineSourceRange()
		{
			foreach (SmuIvBiasSetup bias in sequence) bias.ConfineSourceRange();
		}

		/// <summary>The channels of the entries in use.</summary>
		public ChannelCollection CollectChannels()
		{
			ChannelCollection channels = new ChannelCollection();
			foreach (SmuIvBiasSetup bias in sequence)
			{
				if (bias.Used) channels.Add(bias.Channel);
			}
			return channels;
		}

		public void ApplyTriggerCount(int count)
		{
			foreach (SmuIvBiasSetup bias in sequence)
			{
				if (bias.Used) bias.ApplyTriggerCount(count);
			}
		}

		/// <summary>
		/// Pulses terminal 1 of the first frame: where it is a DIO terminal, the rising edge on its
		/// line starts the runs that wait for a trigger.
		/// </summary>
		public void AssertDioTrigger()
		{
			IControlUnitIO cuio = Context.Cuios[0];
			SourDigData data = new SourDigData();
			data.Data = 1;
			cuio.Write(data);
			data.Data = 0;
			cuio.Write(data);
			cuio.FlushQueue();
		}

		/// <summary>Gives the runs of the entries in use the sampling's count and interval.</summary>
		public void ApplyTriggerForSampling(SmuSamplingSetup sampling)
		{
			sampling.ApplyTriggerTo(CollectChannels());
		}

		public IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			reader = new ChannelDataReader(Context, selection, true);
			foreach (SmuIvBiasSetup bias in sequence) bias.SelectData(reader);
			return reader;
		}

		public override void SetUp()
		{
			foreach (SmuIvBiasSetup bias in sequence) bias.SetUp();
			if (reader != null) reader.ClearDataEnded();
		}

		private BiasSetupSequence sequence;
		private ChannelDataReader reader;
	}
}
