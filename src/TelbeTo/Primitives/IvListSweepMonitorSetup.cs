using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The monitor of an I/V list sweep; Mode says which timing the points follow (the pulse period
	/// in IVPulsed, the timing's step in IVDc).
	/// </summary>
	public class IvListSweepMonitorSetup : IvMonitorSetup, IIvListSweepMonitorSetup
	{
		public enum Modes { IVPulsed, IVDc }

		public IvListSweepMonitorSetup(ISetupContext context) : base(context, true)
		{
			mode = Modes.IVDc;
		}

		public Modes Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			mode = Modes.IVDc;
		}

		private Modes mode;
	}
}
