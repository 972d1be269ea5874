namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The self-calibration of the modules of a system, as a service.
	/// </summary>
	public interface ICalibration
	{
		/// <summary>The automatic calibration.</summary>
		IRegularCalibration Automation { get; }
	}
}
