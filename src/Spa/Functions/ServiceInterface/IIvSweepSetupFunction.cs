/*
 * Exposes each setup part of an I/V sweep as a service; IvSweepSetupFunction builds every part
 * from one shared setup context.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The setups of an I/V sweep measurement.
	/// </summary>
	public interface IIvSweepSetupFunction
	{
		IMultiChannelPortSetup Port { get; }

		IIvSweepSourceSetup Sweep { get; }

		IMultiChannelBiasSetup Bias { get; }

		/// <summary>
		/// This is a single-SMU pulse, where the list and multi-channel sweeps take a multi-channel
		/// one.
		/// </summary>
		ISmuIvPulseSetup Pulse { get; }

		IIvSweepMonitorSetup Monitor { get; }

		IIvSweepTimingSetup Timing { get; }

		IAdcSetup Adc { get; }

		IWaitTimeSetup Wait { get; }

		IMultiChannelSpguSetup Spgu { get; }

		ISelectorSemiconductorRelaySetup SelectorRelay { get; }
	}
}
