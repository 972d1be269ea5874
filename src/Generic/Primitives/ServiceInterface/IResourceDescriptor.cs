using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
	/// <summary>
	/// Names one resource of the configuration, such as an SMU.
	/// </summary>
	public interface IResourceDescriptor : IDescriptor
	{
	}
}
