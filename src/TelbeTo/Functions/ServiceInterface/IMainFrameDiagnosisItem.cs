using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// One frame diagnosis: its last result.
	/// </summary>
	public interface IMainFrameDiagnosisItem
	{
		IDescriptor Result { get; }
	}
}
