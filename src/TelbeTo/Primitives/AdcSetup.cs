/*
 * Keeps the high-speed ADC aperture and, on SetUp, writes it as :SENS:CURR:APER to the channels
 * given by SetMonitorChannels, which start empty. Preset swaps in a fresh HighSpeedAdc, so the
 * aperture goes back to its 0.1 ms default.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The ADC of the measuring channels: its aperture (HsAdc) goes to the monitored channels.
	/// </summary>
	public class AdcSetup : Setup, IAdcSetup
	{
		public AdcSetup(ISetupContext context) : base(context)
		{
			hsAdc = new HighSpeedAdc();
			channels = new ChannelCollection();
		}

		public HighSpeedAdc HsAdc
		{
			get { return hsAdc; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			hsAdc = new HighSpeedAdc();
		}

		public object Clone()
		{
			// MemberwiseClone alone would share hsAdc with the original; a new one with the
			// aperture value copied lets the copy change it on its own, while the channel
			// collection stays shared.
			AdcSetup copy = (AdcSetup)MemberwiseClone();
			copy.hsAdc = new HighSpeedAdc();
			copy.hsAdc.Aperture.Value = hsAdc.Aperture.Value;
			return copy;
		}

		public void SetMonitorChannels(ChannelCollection channels)
		{
			this.channels = channels;
		}

		public override void SetUp()
		{
			WriteTo(channels, ":SENS:CURR:APER", ScpiCommand.Format(hsAdc.Aperture.Value));
		}

		/// <summary>The high-speed ADC; Aperture in s, by default 0.1 ms.</summary>
		public class HighSpeedAdc
		{
			public HighSpeedAdc()
			{
				aperture = new QualifiedDouble(1e-4);
			}

			public QualifiedDouble Aperture
			{
				get { return aperture; }
			}

			private QualifiedDouble aperture;
		}

		private HighSpeedAdc hsAdc;
		private ChannelCollection channels;
	}
}
