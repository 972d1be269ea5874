namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Brings every configured channel to rest through its port.
	/// </summary>
	public class PortControl
	{
		public PortControl(ISetupContext context)
		{
			if (context == null) throw new System.ArgumentNullException("context");
			this.context = context;
		}

		public void Idle()
		{
			foreach (ChannelUnitPort port in context.Configuration.Ports)
			{
				port.Idle(context.Cuios[port.Channel.FrameIndex]);
			}
			context.Cuios.FlushAllQueues();
		}

		private ISetupContext context;
	}
}
