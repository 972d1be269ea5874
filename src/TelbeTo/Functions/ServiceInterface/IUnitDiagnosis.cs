namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// The self-test of the modules of a system.
	/// </summary>
	public interface IUnitDiagnosis
	{
	}
}
