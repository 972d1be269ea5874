namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Where a sweep source stays after the sweep: back at its start value or at the last point.
	/// </summary>
	public enum PostSweepOutput
	{
		StartValue,
		StopValue
	}
}
