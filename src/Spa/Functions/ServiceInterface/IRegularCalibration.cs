namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// A calibration that runs by itself at an interval, as a service.
	/// </summary>
	public interface IRegularCalibration
	{
	}
}
