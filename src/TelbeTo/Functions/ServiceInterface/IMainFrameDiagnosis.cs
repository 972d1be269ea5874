namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// The diagnoses of the frames of a system.
	/// </summary>
	public interface IMainFrameDiagnosis
	{
	}
}
