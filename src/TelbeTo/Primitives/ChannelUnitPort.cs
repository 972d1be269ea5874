using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// How a channel's output is switched: Activate turns it on, Idle leaves it at rest between
	/// measurements and Damp brings it down.
	/// </summary>
	public class ChannelUnitPort
	{
		public ChannelUnitPort(Channel channel)
		{
			this.channel = channel;
		}

		public Channel Channel
		{
			get { return channel; }
		}

		public virtual bool IsHighVoltage
		{
			get { return false; }
		}

		public virtual void Activate(IControlUnitIO cuio)
		{
			cuio.Write(new ChannelCommand(":OUTP", "ON", channel));
		}

		public virtual void Idle(IControlUnitIO cuio)
		{
			cuio.Write(new ChannelCommand(":OUTP", "OFF", channel));
		}

		/// <summary>Sets the source to 0 V, then switches the output off.</summary>
		public virtual void Damp(IControlUnitIO cuio)
		{
			cuio.Write(new ChannelCommand(":SOUR:FUNC:MODE", "VOLT", channel));
			cuio.Write(new ChannelCommand(":SOUR:VOLT", "0", channel));
			cuio.Write(new ChannelCommand(":OUTP", "OFF", channel));
		}

		private Channel channel;
	}
}
