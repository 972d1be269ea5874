namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// The test of the trigger lines that link the frames.
	/// </summary>
	public interface IMainFrameDiagnosisTriggerIO : IMainFrameDiagnosisItem
	{
		void Diagnose();
	}
}
