/*
 * Exposes each setup part of an I/V-t sampling as a service; a sampling setup takes the place of
 * the sweep, pulse and timing parts.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The setups of an I/V-t sampling measurement.
	/// </summary>
	public interface IIvtSamplingSetupFunction
	{
		IMultiChannelPortSetup Port { get; }

		ISmuSamplingSetup Sampling { get; }

		/// <summary>
		/// The sampling cannot run until this holds an entry in use.
		/// </summary>
		IMultiChannelBiasSetup Bias { get; }

		IIvtSamplingMonitorSetup Monitor { get; }

		IAdcSetup Adc { get; }

		IWaitTimeSetup Wait { get; }

		IMultiChannelSpguSetup Spgu { get; }

		ISelectorSemiconductorRelaySetup SelectorRelay { get; }
	}
}
