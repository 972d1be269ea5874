namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
	/// <summary>
	/// Standby cannot be switched on while a calibration runs or is about to run.
	/// </summary>
	public class CalibratingException : SetupException
	{
		public CalibratingException()
			: base("A calibration is running.")
		{
		}
	}
}
