namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface
{
	/// <summary>
	/// A module slot of the system.
	/// </summary>
	public interface ISlot
	{
	}
}
