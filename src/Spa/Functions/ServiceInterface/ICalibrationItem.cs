namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The self-calibration of the module in one slot, as a service.
	/// </summary>
	public interface ICalibrationItem
	{
	}
}
