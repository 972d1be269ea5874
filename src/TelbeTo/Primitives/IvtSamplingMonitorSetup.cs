using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The monitor of an I/V-t sampling: the SMUs whose data are selected run with the sampling's
	/// count and interval; it reads "Time" and the "V{n}" and "I{n}" of the SMUs that are not biased.
	/// </summary>
	public class IvtSamplingMonitorSetup : IvMonitorSetup, IIvtSamplingMonitorSetup
	{
		public IvtSamplingMonitorSetup(ISetupContext context) : base(context, true)
		{
		}

		/// <summary>The sampling whose timing the monitored channels follow.</summary>
		public void Associate(SmuSamplingSetup sampling)
		{
			if (sampling == null) throw new System.ArgumentNullException("sampling");
			this.sampling = sampling;
		}

		public void ApplyTriggerForSampling()
		{
			sampling.ApplyTriggerTo(Sequence.GetMonitoredChannels());
		}

		/// <summary>Adds the V and I columns of the monitored SMUs that the bias setup does not read.</summary>
		public override IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			ChannelDataReader reader = (ChannelDataReader)base.SelectData(selection);
			ChannelCollection biased = sampling.Bias.CollectChannels();
			foreach (Channel channel in Sequence.GetMonitoredChannels())
			{
				if (biased.Contains(channel)) continue;
				string n = (channel.FrameIndex * 100 + channel.Number).ToString();
				reader.Offer("V" + n, channel, 'V');
				reader.Offer("I" + n, channel, 'I');
			}
			return reader;
		}

		/// <summary>
		/// Throws IvtSamplingMonitoringException when no SMU is monitored: no run would be armed
		/// or triggered.
		/// </summary>
		public override void SetUp()
		{
			if (Sequence.GetMonitoredChannels().Count == 0) throw new IvtSamplingMonitoringException();
			base.SetUp();
		}

		private SmuSamplingSetup sampling;
	}
}
