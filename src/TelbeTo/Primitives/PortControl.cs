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
			new MultiChannelPortSetup(context).Stabilize();
		}

		private ISetupContext context;
	}
}
