using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The monitor of a multi-channel I/V sweep; Mode says which timing the points follow (the
	/// multi-channel pulse period in ADC, the sweep step in Sampling). Its reader returns -1 when
	/// the data ended and -2 while a point is still to come.
	/// </summary>
	public class MultiChannelIvSweepMonitorSetup : IvMonitorSetup, IMultiChannelIvSweepMonitorSetup
	{
		public enum Modes { ADC, Sampling }

		public MultiChannelIvSweepMonitorSetup(ISetupContext context) : base(context, false)
		{
			mode = Modes.Sampling;
		}

		public Modes Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		private Modes mode;
	}
}
