using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// The self-test of the module in one slot.
	/// </summary>
	public interface IUnitDiagnosisItem
	{
		ISlot Slot { get; }
	}
}
