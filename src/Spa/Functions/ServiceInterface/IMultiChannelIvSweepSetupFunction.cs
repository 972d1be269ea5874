/*
 * Exposes each setup part of a multi-channel I/V sweep as a service, where the SMUs of the primary
 * sweep sweep together; MultiChannelIvSweepSetupFunction builds every part from one shared
 * context.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The setups of a multi-channel I/V sweep measurement.
	/// </summary>
	public interface IMultiChannelIvSweepSetupFunction
	{
		IMultiChannelPortSetup Port { get; }

		IMultiChannelIvSweepSourceSetup Sweep { get; }

		IMultiChannelBiasSetup Bias { get; }

		IMultiChannelIvPulseSetup Pulse { get; }

		IMultiChannelIvSweepMonitorSetup Monitor { get; }

		/// <summary>
		/// The timing type is the same one the plain I/V sweep uses.
		/// </summary>
		IIvSweepTimingSetup Timing { get; }

		IAdcSetup Adc { get; }

		IWaitTimeSetup Wait { get; }

		IMultiChannelSpguSetup Spgu { get; }

		ISelectorSemiconductorRelaySetup SelectorRelay { get; }
	}
}
