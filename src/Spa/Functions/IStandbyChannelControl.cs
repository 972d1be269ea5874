using System.Threading;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>
	/// Switches the standby SMUs of a definition on and off.
	/// </summary>
	public interface IStandbyChannelControl
	{
		void SetCalibration(Calibration calibration);

		AutoResetEvent StateChanged { get; }

		StandbyStates State { get; }

		bool InOperation { get; }

		StandbyChannelDefinition Definition { get; }

		void StandbyOn();

		void StandbyOff();
	}
}
