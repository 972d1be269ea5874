using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The timing of an I/V-t sampling: SampleCount samples Interval seconds apart (by default 100
	/// samples, 1 ms apart), taken while the SMUs of the associated bias setup hold their bias. Its
	/// "Index" column numbers the samples from 1; BiasRetentive leaves the outputs on afterwards.
	/// </summary>
	public class SmuSamplingSetup : Setup, ISmuSamplingSetup
	{
		/// <summary>The shortest time between samples, in s.</summary>
		public const double MinInterval = 1e-4;

		public SmuSamplingSetup(ISetupContext context) : base(context)
		{
			sampleCount = 100;
			interval = new QualifiedDouble(1e-3);
		}

		public int SampleCount
		{
			get { return sampleCount; }
			set { sampleCount = value; }
		}

		/// <summary>The time between samples, in s.</summary>
		public QualifiedDouble Interval
		{
			get { return interval; }
		}

		public bool BiasRetentive
		{
			get { return biasRetentive; }
			set { biasRetentive = value; }
		}

		/// <summary>The bias setup whose SMUs are sampled.</summary>
		public void Associate(MultiChannelBiasSetup bias)
		{
			if (bias == null) throw new ArgumentNullException("bias");
			this.bias = bias;
		}

		/// <summary>Back to the defaults; the association stays.</summary>
		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			sampleCount = 100;
			interval = new QualifiedDouble(1e-3);
			biasRetentive = false;
		}

		public object Clone()
		{
			SmuSamplingSetup copy = (SmuSamplingSetup)MemberwiseClone();
			copy.interval = new QualifiedDouble(interval.Value);
			copy.reader = null;
			return copy;
		}

		/// <summary>
		/// Checks the count and the interval, and that a bias entry is in use; makes the reader
		/// start at the first sample of the next run.
		/// </summary>
		public override void SetUp()
		{
			if (sampleCount < 1) throw new SetupException("Sample count " + sampleCount + " is less than 1");
			if (!(interval.Value >= MinInterval)) throw new SetupException("Sampling interval " + interval.Value + " s is shorter than " + MinInterval + " s");
			if (bias.CollectChannels().Count == 0) throw new IvtSamplingMonitoringException();
			if (reader != null) reader.ClearDataEnded();
		}

		public void CollectData(DatumDescriptorSet data)
		{
			data.Add(new DatumDescriptor("Index"));
		}

		/// <summary>A reader of "Index", counted on the first biased channel, if the selection holds it.</summary>
		public IChannelDataReader SelectData(DatumDescriptorSet selection)
		{
			reader = new ChannelDataReader(Context, selection, true);
			ChannelCollection channels = bias.CollectChannels();
			if (channels.Count > 0) reader.Offer("Index", channels[0], 'N');
			return reader;
		}

		internal MultiChannelBiasSetup Bias
		{
			get { return bias; }
		}

		/// <summary>Gives the channels' runs SampleCount points, Interval apart.</summary>
		internal void ApplyTriggerTo(ChannelCollection channels)
		{
			WriteTo(channels, ":TRIG:COUN", sampleCount.ToString());
			WriteTo(channels, ":TRIG:TIM", ScpiCommand.Format(interval.Value));
		}

		private int sampleCount;
		private QualifiedDouble interval;
		private bool biasRetentive;
		private MultiChannelBiasSetup bias;
		private ChannelDataReader reader;
	}
}
