using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics
{
	/// <summary>
	/// Checks that the ADC measures within a pulse: its aperture may not exceed the pulse width.
	/// </summary>
	public static class SmuPulseApertureTimingInspector
	{
		public static void Inspect(ISetupContext context, AdcSetup.HighSpeedAdc adc, SmuIvPulseSetup pulse)
		{
			Inspect(adc, pulse.Pulse.Duration.Value);
		}

		/// <summary>Checks the aperture against the width of every pulsed SMU.</summary>
		public static void Inspect(ISetupContext context, AdcSetup.HighSpeedAdc adc, MultiChannelIvPulseSetup pulse)
		{
			foreach (SmuIvPulseChannelSetup channel in pulse.Sequence)
			{
				Inspect(adc, channel.Pulse.Duration.Value);
			}
		}

		/// <summary>Throws SetupException when the aperture is longer than the width (s).</summary>
		public static void Inspect(AdcSetup.HighSpeedAdc adc, double width)
		{
			if (adc.Aperture.Value > width)
			{
				throw new SetupException("ADC aperture " + adc.Aperture.Value + " s exceeds the pulse width " + width + " s");
			}
		}
	}
}
