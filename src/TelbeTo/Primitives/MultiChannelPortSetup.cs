using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The output ports of every configured channel around a measurement.
	/// </summary>
	public class MultiChannelPortSetup : Setup, IMultiChannelPortSetup
	{
		public MultiChannelPortSetup(ISetupContext context) : base(context)
		{
		}

		public object Clone()
		{
			return new MultiChannelPortSetup(Context);
		}

		/// <summary>Brings every port down: 0 V, output off.</summary>
		public override void SetUp()
		{
			foreach (ChannelUnitPort port in Context.Configuration.Ports) port.Damp(Context.Cuios[port.Channel.FrameIndex]);
		}

		/// <summary>Switches every port on, so that the outputs stay on after the measurement.</summary>
		public void Retain()
		{
			foreach (ChannelUnitPort port in Context.Configuration.Ports) port.Activate(Context.Cuios[port.Channel.FrameIndex]);
		}

		/// <summary>Brings every port to rest (a standby port back to its bias).</summary>
		public void Stabilize()
		{
			foreach (ChannelUnitPort port in Context.Configuration.Ports) port.Idle(Context.Cuios[port.Channel.FrameIndex]);
			Context.Cuios.FlushAllQueues();
		}
	}
}
