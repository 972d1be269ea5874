using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The monitor of an I/V sweep; Mode says which timing the points follow (the pulse period in
	/// the pulsed modes, the sweep step in Monitor).
	/// </summary>
	public class IvSweepMonitorSetup : IvMonitorSetup, IIvSweepMonitorSetup
	{
		public enum Modes { Pulsed, PulsedSecondarySweep, Monitor }

		public IvSweepMonitorSetup(ISetupContext context) : base(context, false)
		{
			mode = Modes.Monitor;
		}

		public Modes Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		/// <summary>Fixes the current range of each monitored voltage source to its compliance.</summary>
		public void FixUpImRanging(CurrentComplianceTable table)
		{
			foreach (Channel channel in Sequence.GetMonitoredChannels())
			{
				double compliance = table[channel];
				if (!double.IsNaN(compliance)) WriteTo(channel, ":SENS:CURR:RANG", ScpiCommand.Format(compliance));
			}
		}

		private Modes mode;
	}
}
