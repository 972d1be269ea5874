namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface
{
	/// <summary>
	/// Names one SMU of the configuration.
	/// </summary>
	public interface ISmuDescriptor
	{
	}
}
