namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
	/// <summary>
	/// A measurement that the caller invokes, aborts and takes data from.
	/// </summary>
	public interface IMeasurementFunction
	{
	}
}
