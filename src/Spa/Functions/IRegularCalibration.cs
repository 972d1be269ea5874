namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>
	/// A calibration that runs by itself at an interval.
	/// </summary>
	public interface IRegularCalibration
	{
	}
}
