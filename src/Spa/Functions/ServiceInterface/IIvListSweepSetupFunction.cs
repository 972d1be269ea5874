/*
 * Exposes each setup part of an I/V list sweep as a service; IvListSweepSetupFunction builds every
 * part from one shared setup context.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The setups of an I/V list sweep measurement.
	/// </summary>
	public interface IIvListSweepSetupFunction
	{
		IMultiChannelPortSetup Port { get; }

		IIvListSweepSourceSetup Sweep { get; }

		IMultiChannelBiasSetup Bias { get; }

		/// <summary>
		/// This is a multi-channel pulse setup, not the single-SMU pulse of the plain I/V sweep.
		/// </summary>
		IMultiChannelIvPulseSetup Pulse { get; }

		IIvListSweepMonitorSetup Monitor { get; }

		IIvListSweepTimingSetup Timing { get; }

		IAdcSetup Adc { get; }

		IWaitTimeSetup Wait { get; }

		IMultiChannelSpguSetup Spgu { get; }

		ISelectorSemiconductorRelaySetup SelectorRelay { get; }
	}
}
