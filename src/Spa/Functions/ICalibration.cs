namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>
	/// The self-calibration of the modules of a system.
	/// </summary>
	public interface ICalibration
	{
		/// <summary>The automatic calibration.</summary>
		IRegularCalibration Automation { get; }
	}
}
