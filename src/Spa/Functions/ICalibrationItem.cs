namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>
	/// The self-calibration of the module in one slot.
	/// </summary>
	public interface ICalibrationItem
	{
	}
}
