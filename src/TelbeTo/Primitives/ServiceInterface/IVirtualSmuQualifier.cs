namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface
{
	/// <summary>
	/// Marks the qualifier of an SMU that no module of the configuration stands for.
	/// </summary>
	public interface IVirtualSmuQualifier
	{
	}
}
